// Stand-in for DOTween (DG.Tweening), which no registry here serves: the members src/ calls, under
// DOTween's names. Tweens advance every frame on game time, through a hidden component on the engine
// stand-in; the easing is computed for real.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	/// <summary>
	/// Only three of the library's eases exist here; DOTween's Ease has many more.
	/// </summary>
	public enum Ease
	{
		Linear,
		OutQuad,
		InOutBack
	}

	public delegate void TweenCallback();

	public delegate T DOGetter<out T>();

	public delegate void DOSetter<in T>(T pNewValue);

	public abstract class Tween
	{
		internal float duration_;
		internal float elapsed_;
		internal Ease ease_ = Ease.OutQuad;
		internal TweenCallback onKill_;
		internal bool active_ = true;

		internal abstract void Apply(float easedProgress);

		internal void Advance(float seconds)
		{
			elapsed_ += seconds;
			var progress = duration_ > 0f ? Math.Min(1f, elapsed_ / duration_) : 1f;
			Apply(Evaluate(ease_, progress));
			if (progress >= 1f)
			{
				this.Kill();
			}
		}

		static float Evaluate(Ease ease, float t)
		{
			switch (ease)
			{
				case Ease.Linear:
					return t;
				case Ease.InOutBack:
					const float s = 1.70158f * 1.525f;
					t *= 2f;
					if (t < 1f)
					{
						return 0.5f * (t * t * ((s + 1f) * t - s));
					}
					t -= 2f;
					return 0.5f * (t * t * ((s + 1f) * t + s) + 2f);
				default:
					return -t * (t - 2f);
			}
		}
	}

	public sealed class Tweener : Tween
	{
		readonly Action<float> apply_;

		internal Tweener(float duration, Action<float> apply)
		{
			duration_ = duration;
			apply_ = apply;
			TweenRunner.Add(this);
		}

		internal override void Apply(float easedProgress)
		{
			apply_(easedProgress);
		}
	}

	public static class DOTween
	{
		/// <summary>
		/// Only the int overload of DOTween.To exists here; the library also tweens floats,
		/// vectors, colours and more.
		/// </summary>
		public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
		{
			var start = getter();
			return new Tweener(duration, p => setter((int)Math.Round(start + (endValue - start) * p)));
		}
	}

	public static class ShortcutExtensions
	{
		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
		{
			var start = target.localPosition;
			return new Tweener(duration, p => target.localPosition = Vector3.LerpUnclamped(start, endValue, p));
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			t.ease_ = ease;
			return t;
		}

		public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
		{
			t.onKill_ = action;
			return t;
		}
	}

	public static class TweenExtensions
	{
		public static bool IsActive(this Tween t)
		{
			return t.active_;
		}

		public static void Kill(this Tween t)
		{
			if (!t.active_)
			{
				return;
			}
			t.active_ = false;
			TweenRunner.Remove(t);
			if (t.onKill_ != null)
			{
				t.onKill_();
			}
		}
	}

	// The hidden object that advances the tweens each frame; the world's end kills them.
	sealed class TweenRunner : MonoBehaviour
	{
		static TweenRunner instance_;
		readonly List<Tween> tweens_ = new List<Tween>();

		internal static void Add(Tween tween)
		{
			if (instance_ == null)
			{
				instance_ = new GameObject("[DOTween]").AddComponent<TweenRunner>();
			}
			instance_.tweens_.Add(tween);
		}

		internal static void Remove(Tween tween)
		{
			if (instance_ != null)
			{
				instance_.tweens_.Remove(tween);
			}
		}

		void Update()
		{
			foreach (var tween in tweens_.ToArray())
			{
				if (tween.active_)
				{
					tween.Advance(Time.deltaTime);
				}
			}
		}

		void OnDestroy()
		{
			tweens_.Clear();
		}
	}
}
