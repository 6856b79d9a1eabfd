using DG.Tweening;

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
}
