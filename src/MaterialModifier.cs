/*
 * Base for components that set per-renderer shader values through a MaterialPropertyBlock on this
 * object's Renderer. The EditingComponent hooks run the subclass setup, update and teardown, then
 * render once with dirtyCheck false. OnWillRenderObject renders again with true whenever the
 * object is about to be drawn. OnRender returns whether the block changed.
 */
using UnityEngine;

[ExecuteInEditMode]
public abstract class MaterialModifier : EditingComponent
{
	private Renderer cRenderer_;
	private MaterialPropertyBlock propBlock_;

	protected Renderer CRenderer
	{
		get
		{
			if (cRenderer_ == null)
			{
				cRenderer_ = GetComponent<Renderer>();
			}
			return cRenderer_;
		}
	}

	private MaterialPropertyBlock PropBlock
	{
		get
		{
			if (propBlock_ == null)
			{
				propBlock_ = new MaterialPropertyBlock();
			}
			return propBlock_;
		}
	}

	protected override void OnInitResources()
	{
		OnInitModifier();
		Render(false);
	}

	protected override void OnUnloadResources()
	{
		OnUnloadModifier();
			
		if (CRenderer != null)
		{
			// Clears every per-renderer override on this renderer, not only the ones this modifier
			// set.
			CRenderer.SetPropertyBlock(null);
		}
	}

	protected override bool OnSetupResources()
	{
		return false;
	}

	protected override void OnUpdateResources()
	{
		OnUpdateModifier();
		Render(false);
	}

	private void OnWillRenderObject()
	{
		Render(true);
	}

	private void Render(bool dirtyCheck)
	{
		if (!IsRenderable() || CRenderer == null)
		{
			return;
		}
		
		// Reads the renderer's current block into the cleared one, so overrides already on the
		// renderer are kept alongside the subclass's changes.
		PropBlock.Clear();
		CRenderer.GetPropertyBlock(PropBlock);
		
		var modified = OnRender(dirtyCheck, PropBlock);
		// Nothing is written back when the subclass reports no change.
		if (!modified)
		{
			return;
		}

		CRenderer.SetPropertyBlock(PropBlock);
	}

	protected abstract bool OnRender(bool dirtyCheck, MaterialPropertyBlock propBlock);
	
	protected virtual void OnInitModifier()
	{
	}

	protected virtual void OnUnloadModifier()
	{
	}
	protected virtual void OnUpdateModifier()
	{
	}

	protected virtual bool IsRenderable()
	{
		return true;
	}
}
