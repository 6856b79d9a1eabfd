/*
 * Each time its renderer is about to draw, sets local x to half the renderer's world-space bounds
 * width, writing only when the position changes.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RendererAligner : MonoBehaviour
{
	Renderer r_;

	void Awake()
	{
		r_ = GetComponent<Renderer>();
	}

	void AlignRenderer()
	{
		var pos = transform.localPosition;
		pos.x = r_.bounds.size.x * 0.5f;

		if (transform.localPosition == pos)
		{
			return;
		}

		transform.localPosition = pos;
	}

	void OnWillRenderObject()
	{
		AlignRenderer();
	}
}
