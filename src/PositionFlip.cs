/*
 * Moves the object between its local position at Awake (Show) and that position plus deltaLocalPos
 * (Hide), snapping or tweening with an InOutBack ease; any running tween is killed first.
 */
using UnityEngine;
using DG.Tweening;

public class PositionFlip : MonoBehaviour
{
	public float duration = 0.7f;
	
	public Vector3 deltaLocalPos;

	private Vector3 orgPos_;
	
	Transform cTransform_;
	Tweener tweener_;

	void Awake()
	{
		cTransform_ = transform;
		// Captured once, so every later move is relative to the position at Awake.
		orgPos_ = cTransform_.localPosition;
	}
	
	public void Show(bool useTween = true)
	{
		SetPosition(orgPos_, useTween);
	}

	public void Hide(bool useTween = true)
	{
		SetPosition(orgPos_ + deltaLocalPos, useTween);
	}

	void SetPosition(Vector3 pos, bool useTween)
	{
		TweenEx.KillIfExists(tweener_);

		if (!useTween)
		{
			cTransform_.localPosition = pos;
			return;
		}

		tweener_ = cTransform_.DOLocalMove(pos, duration)
			.SetEase(Ease.InOutBack)
			.OnKill(() =>
			{
				tweener_ = null;
			});
	}
}
