/*
 * Supplies _Progress through RendererHelper and resends it on a draw only after progress differs
 * from the value last sent.
 */
using UnityEngine;

public class RendererGauge : RendererHelper
{
	// 1.0f - fill
	public float progress = 1.0f;

	int progressId_;
	float oldProgress_;

	protected override void OnInitProperty()
	{
		progressId_ = Shader.PropertyToID("_Progress");
	}

	protected override bool IsInvalidated()
	{
		// Parameters are not change
		if (oldProgress_ == progress)
		{
			return false;
		}
		return true;
	}

	protected override void OnRender(MaterialPropertyBlock prop)
	{
		prop.SetFloat(progressId_, progress);
		oldProgress_ = progress;
	}
}
