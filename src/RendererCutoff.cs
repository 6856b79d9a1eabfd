/*
 * Supplies _Cutoff and _CutoffTex through RendererHelper, remembering the values last sent so
 * later draws resend only after cutoff or cutoffTex change.
 */
using UnityEngine;

public class RendererCutoff : RendererHelper
{
	public float cutoff = 1.0f;

	public Texture2D cutoffTex;

	int cutOffId_;
	int cutOffTexId_;
	float oldCutoff_;
	Texture2D oldCutoffTex_;

	protected override void OnInitProperty()
	{
		cutOffId_ = Shader.PropertyToID("_Cutoff");
		cutOffTexId_ = Shader.PropertyToID("_CutoffTex");
	}

	protected override bool IsInvalidated()
	{
		// Cutoff parameters are not changed
		if (oldCutoff_ == cutoff && oldCutoffTex_ == cutoffTex)
		{
			return false;
		}
		return true;
	}

	protected override void OnRender(MaterialPropertyBlock prop)
	{
		prop.SetFloat(cutOffId_, cutoff);
		prop.SetTexture(cutOffTexId_, cutoffTex);
		// IsInvalidated compares the public fields against these.
		oldCutoff_ = cutoff;
		oldCutoffTex_ = cutoffTex;
	}
}
