/*
 * Every frame, in edit mode too, moves this object in world space to a point on the target
 * renderer's bounds: the centre, or the centre pushed to the left, right, top or bottom edge, plus
 * addPosition.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RendererAnchor : MonoBehaviour
{
	public Renderer target;

	Transform cTransform_;

	public RendererAnchorType anchorType;
	public Vector3 addPosition;

	Transform CTransform
	{
		get
		{
			if (cTransform_ == null)
			{
				cTransform_ = transform;
			}
			return cTransform_;
		}
	}

	void Update()
	{
		if (target == null)
		{
			return;
		}
		var bounds = target.bounds;
		var position = bounds.center;
		// Edge choices move only one axis; e.g. TOP keeps the centre's x and z and takes
		// bounds.max.y.
		switch (anchorType)
		{
			case RendererAnchorType.LEFT:
				position.x = bounds.min.x;
				break;
			case RendererAnchorType.RIGHT:
				position.x = bounds.max.x;
				break;
			case RendererAnchorType.TOP:
				position.y = bounds.max.y;
				break;
			case RendererAnchorType.BOTTOM:
				position.y = bounds.min.y;
				break;
			case RendererAnchorType.CENTER:
			default:
				break;
		}

		var newPosition = position + addPosition;

		if (CTransform.position == newPosition)
		{
			return;
		}

		CTransform.position = newPosition;
	}
}
