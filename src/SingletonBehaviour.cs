/*
 * Gives each subclass T a lazily found static instance. The getter locates the scene object of
 * type T and runs its OnInit, and Awake does the same for the first object to wake. That object's
 * OnDestroy clears the reference and calls OnFinalize.
 */
using UnityEngine;

public abstract class SingletonBehaviour<T> : MonoBehaviour
	where T : UnityEngine.Object
{
	private static T instance_;
	public static T instance {
		get {
			if (instance_ == null) {
				instance_ = UnityEngine.Object.FindObjectOfType<T>();
				if (instance_ == null) {
					return null;
				}

				var self = instance_ as SingletonBehaviour<T>;
				self.Init();
			}
			return instance_;
		}
	}

	private void Awake()
	{
		if (SingletonBehaviour<T>.instance_ !=null && SingletonBehaviour<T>.instance_ != this) {
			return;
		}

		_ = SingletonBehaviour<T>.instance;
		Init();
	}

	private void OnDestroy()
    {
		if (SingletonBehaviour<T>.instance_ != this) {
			return;
		}
		SingletonBehaviour<T>.instance_ = null;
		OnFinalize();
	}

	private bool init_;

	/// <summary>
	/// init_ keeps OnInit to a single run when both the getter and Awake reach the same object.
	/// </summary>
	private void Init()
    {
		if (init_) {
			return;
		}
		init_ = true;
		OnInit();
	}

	protected virtual void OnInit() {}
	protected virtual void OnFinalize() {}
}
