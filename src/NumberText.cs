/*
 * Shows an integer on the sibling PTextMesh, set at once or counted by a tween from the previous
 * value; any running tween is killed first.
 */
using UnityEngine;
using DG.Tweening;

[RequireComponent(typeof(PTextMesh))]
public class NumberText : MonoBehaviour
{
	int number_;
	PTextMesh textMesh_;

	Tween tween_;

	public int Number
	{
		get
		{
			return number_;
		}
		set
		{
			SetNumber(value, false);
		}
	}

	void Awake()
	{
		textMesh_ = GetComponent<PTextMesh>();
		// -1 makes the following SetNumber(0) pass the equality check and write the text.
		number_ = -1;
		SetNumber(0, false);
	}

	void OnDestroy()
	{
		TweenEx.KillIfExists(tween_);
	}

	public void SetNumber(int number, bool useTween = true)
	{
		var prev = number_;
		if (prev == number)
		{
			return;
		}

		number_ = number;
		TweenEx.KillIfExists(tween_);

		if (!useTween)
		{
			textMesh_.Text = number.ToString();
			return;
		}

		tween_ = TweenEx.CountNumber((x) =>
		{
			textMesh_.Text = x.ToString();
		}, prev, number, 100f, 0.1f, 2f)
		.OnKill(() =>
		{
			tween_ = null;
		});
	}
}
