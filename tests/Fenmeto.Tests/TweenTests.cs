/*
 * Checks that PositionFlip moves between its start position and start plus deltaLocalPos with an
 * in-out-back ease over its duration, and that a new call stops the running tween.
 */
using UnityEngine;
using Xunit;

public class TweenTests : SceneTest
{
	[Fact]
	public void PositionFlipTweensWithInOutBackAndKillsTheRunningTween()
	{
		var flip = Create("panel").AddComponent<PositionFlip>();
		flip.transform.localPosition = new Vector3(1f, 0f, 0f);
		flip.duration = 1f;
		flip.deltaLocalPos = new Vector3(0f, -2f, 0f);
		Load(flip).Hide();
		Frames(1);
		// The back ease first pulls the panel the other way, above its start.
		Assert.True(flip.transform.localPosition.y > 0f);
		Frames(4);
		Assert.Equal(new Vector3(1f, -1f, 0f), flip.transform.localPosition);
		flip.Show();
		Frames(10);
		Assert.Equal(new Vector3(1f, 0f, 0f), flip.transform.localPosition);
		Frames(5);
		Assert.Equal(new Vector3(1f, 0f, 0f), flip.transform.localPosition);

		flip.Hide();
		Frames(3);
		// Hide(false) jumps straight to the end, and the stopped tween moves it no further.
		flip.Hide(false);
		Assert.Equal(new Vector3(1f, -2f, 0f), flip.transform.localPosition);
		Frames(10);
		Assert.Equal(new Vector3(1f, -2f, 0f), flip.transform.localPosition);
	}
}
