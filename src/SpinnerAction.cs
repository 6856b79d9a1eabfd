/*
 * Animates the spinner overlay. Show fades the canvas group in after a delay, Hide fades it out
 * and then runs a callback, and Update turns the spinner transform every frame using unscaled
 * time.
 */
using UnityEngine;

using ActionEngine;

public sealed class SpinnerAction : MonoBehaviour {
  public CanvasGroup canvasGroup;
  public Transform spinner;
  private readonly ActionInstance actionInstance_ = new ActionInstance();

  /// <summary>
  /// Degrees per second passed to Rotate about the forward axis.
  /// </summary>
  const float SPINNER_SPEED = -300f;

  // Public methods
  #region Public methods
  public void Show(float delay= 0f) {
    // Stops any sequence still running so only one fade drives the alpha, and resets the alpha so
    // each Show starts from invisible.
    actionInstance_.Kill();
    canvasGroup.alpha = 0f;
    AE.PlayUnscaled(
      AE.Sequence(
        AE.Delay(delay),
        canvasGroup.AEFade(1f, 0.5f)
      ),
      actionInstance_
    );
  }

  public void Hide(System.Action onComplete= null) {
    actionInstance_.Kill();
    AE.PlayUnscaled(
      AE.Sequence(
        canvasGroup.AEFade(0f, 0.5f),
        AE.Script(onComplete)
      ),
      actionInstance_
    );
  }
  #endregion

  // Internal methods
  #region Internal methods
  void Update() {
    spinner.Rotate (Vector3.forward, SPINNER_SPEED * Time.unscaledDeltaTime);
  }
  #endregion
}
