using System;
using DG.Tweening;
using UnityEngine;

public static class TweenEx
{
	// Kills a live tween; a null or ended one is left alone.
	public static void KillIfExists(Tween tween)
	{
		if (tween != null && tween.IsActive())
		{
			tween.Kill();
		}
	}

	// Counts from `from` to `to` at numbersPerSecond, taking between minDuration and maxDuration seconds,
	// and hands on each whole number.
	public static Tweener CountNumber(Action<int> onValue, int from, int to, float numbersPerSecond, float minDuration, float maxDuration)
	{
		var duration = Mathf.Clamp(Math.Abs(to - from) / numbersPerSecond, minDuration, maxDuration);
		return DOTween.To(() => from, x => onValue(x), to, duration).SetEase(Ease.Linear);
	}
}
