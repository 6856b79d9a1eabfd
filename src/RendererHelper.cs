/*
 * Base that sets subclass shader values on this object's Renderer through a MaterialPropertyBlock.
 * Awake finds the renderer, lets the subclass cache property ids, then renders unconditionally;
 * later draws render only when IsInvalidated reports a change.
 */
using UnityEngine;

public abstract class RendererHelper : MonoBehaviour
{
	Renderer r_;
	MaterialPropertyBlock propBlock_;

	void Awake()
	{
		// Acquire an instance of Renderer
		r_ = GetComponent<Renderer>();
		propBlock_ = new MaterialPropertyBlock();
		OnInitProperty();
		Render(false);
	}

	void OnWillRenderObject()
	{
		// Required when to render instantiate renderer
		Render(true);
	}

	void Render(bool sameCheck)
	{
		if (sameCheck && !IsInvalidated())
		{
			return;
		}

		// Clear then read back keeps overrides already on the renderer before the subclass adds
		// its own.
		propBlock_.Clear();
		r_.GetPropertyBlock(propBlock_);
		OnRender(propBlock_);
		r_.SetPropertyBlock(propBlock_);
	}

	protected abstract void OnInitProperty();
	protected abstract bool IsInvalidated();
	protected virtual void OnRender(MaterialPropertyBlock prop)
	{
	}
}
