using System;
using UnityEngine;

// Base of tests that build a scene: each case starts from an empty world.
public abstract class SceneTest : IDisposable
{
	// A GameObject that wakes when Load is called, after its fields are set, as Unity loads a scene.
	protected static GameObject Create(string name, Transform parent = null)
	{
		// Starting inactive defers Awake until Load, so fields set between Create and Load are
		// seen on wake.
		var go = new GameObject(name);
		go.SetActive(false);
		go.transform.SetParent(parent, false);
		return go;
	}

	protected static T Load<T>(T component) where T : Component
	{
		component.gameObject.SetActive(true);
		return component;
	}

	// Sets a private serialized field, as Unity does when it loads the scene.
	protected static void Set(object target, string field, object value)
	{
		target.GetType().GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(target, value);
	}

	/// <summary>
	/// Each frame advances time by a fixed step, e.g. Frames(5) at 0.1 s moves the world on by 0.5
	/// s.
	/// </summary>
	protected static void Frames(int count, float seconds = 0.1f)
	{
		for (var i = 0; i < count; i++)
		{
			Engine.Step(seconds);
		}
	}

	/// <summary>
	/// Runs after every case, so no objects or time carry into the next test.
	/// </summary>
	public void Dispose()
	{
		Engine.Clear();
	}
}
