// Stand-in for the Unity engine (the host): the frame loop, coroutines and Time.
// Engine is the one member that is not Unity's: the host steps frames and clears the world with it.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Engine
	{
		static readonly List<GameObject> objects_ = new List<GameObject>();
		static readonly List<Coroutine> coroutines_ = new List<Coroutine>();

		internal static void Add(GameObject go)
		{
			objects_.Add(go);
		}

		internal static void Remove(GameObject go)
		{
			objects_.Remove(go);
		}

		internal static GameObject[] Objects()
		{
			return objects_.ToArray();
		}

		// Advances Time, then runs Start, Update, the coroutines, LateUpdate and OnWillRenderObject.
		public static void Step(float seconds)
		{
			Time.Advance(seconds);
			Input.NextFrame();
			foreach (var b in Behaviours())
			{
				if (!b.started_ && b.isActiveAndEnabled)
				{
					b.started_ = true;
					Messages.Send(b, "Start");
				}
			}
			Send("Update");
			// Any yield except an unfinished Coroutine resumes next frame in this stub, unlike
			// Unity, where WaitForSeconds waits its time.
			foreach (var co in coroutines_.ToArray())
			{
				if (co.owner_ == null || !co.owner_.gameObject.activeInHierarchy)
				{
					Stop(co);
				}
				else if (!co.done_ && co.startFrame_ != Time.frameCount && !(co.waitFor_ is Coroutine inner && !inner.done_))
				{
					Advance(co);
				}
			}
			Send("LateUpdate");
			foreach (var go in Objects())
			{
				var renderer = go.GetComponent<Renderer>();
				// OnWillRenderObject goes once a frame to every object with an enabled renderer,
				// unlike Unity, which sends it for each camera that sees the object.
				if (renderer != null && renderer.enabled && go.activeInHierarchy)
				{
					foreach (var c in go.components_.ToArray())
					{
						if (c is MonoBehaviour b && b.isActiveAndEnabled)
						{
							Messages.Send(b, "OnWillRenderObject");
						}
					}
				}
			}
		}

		// Destroys every object; tests call it between cases.
		public static void Clear()
		{
			foreach (var go in Objects())
			{
				if (go.transform.parent == null)
				{
					Object.DestroyImmediate(go);
				}
			}
			coroutines_.Clear();
			Input.Reset();
		}

		static List<MonoBehaviour> Behaviours()
		{
			var list = new List<MonoBehaviour>();
			foreach (var go in objects_)
			{
				foreach (var c in go.components_)
				{
					if (c is MonoBehaviour b)
					{
						list.Add(b);
					}
				}
			}
			return list;
		}

		static void Send(string message)
		{
			foreach (var b in Behaviours())
			{
				if (b.started_ && b.isActiveAndEnabled)
				{
					Messages.Send(b, message);
				}
			}
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var co = new Coroutine { owner_ = owner, routine_ = routine, startFrame_ = Time.frameCount };
			coroutines_.Add(co);
			Advance(co);
			return co;
		}

		static void Advance(Coroutine co)
		{
			if (co.routine_.MoveNext())
			{
				co.waitFor_ = co.routine_.Current;
			}
			else
			{
				Stop(co);
			}
		}

		internal static void Stop(Coroutine co)
		{
			co.done_ = true;
			coroutines_.Remove(co);
		}
	}

	public static class Time
	{
		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static int frameCount { get; private set; }
		public static int captureFramerate { get; set; }

		internal static void Advance(float seconds)
		{
			// This stub has no timeScale and ignores captureFramerate, unlike Unity, which steps
			// by 1/captureFramerate when that is positive.
			deltaTime = unscaledDeltaTime = seconds;
			time += seconds;
			unscaledTime += seconds;
			frameCount++;
		}
	}
}
