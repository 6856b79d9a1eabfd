using System.Collections.Generic;
using UnityEngine;

// Base of components that build resources (meshes, property blocks) for what they show,
// both while the scene is edited and while the game plays.
public abstract class EditingComponent : MonoBehaviour
{
	readonly List<Component> acquiredComponents_ = new List<Component>();

	void OnEnable()
	{
		// While editing, only components that answer OnSetupResources build their resources.
		if (Application.isPlaying || OnSetupResources())
		{
			OnInitResources();
		}
	}

	void OnDisable()
	{
		OnUnloadResources();
	}

	// Settings changed (the editor calls it).
	void OnValidate()
	{
		if (isActiveAndEnabled)
		{
			OnUpdateResources();
		}
	}

	protected virtual bool OnSetupResources()
	{
		return true;
	}

	protected abstract void OnInitResources();

	protected abstract void OnUnloadResources();

	protected abstract void OnUpdateResources();

	// The component of type T on this object; added, and owned by this one, when there is none.
	protected T AcquireDependencyComponent<T>() where T : Component
	{
		var component = GetComponent<T>();
		if (component == null)
		{
			component = gameObject.AddComponent<T>();
			acquiredComponents_.Add(component);
		}
		return component;
	}

	protected void ReleaseDependencyComponent(Component component)
	{
		if (acquiredComponents_.Remove(component))
		{
			Destroy(component);
		}
	}
}
