/*
 * Reference-counted loading spinner shown as a popup on the overlay popup system. Each
 * Spinner.Open reuses the spinner already on top or opens a new one, raises its count and returns
 * a handle. Dismiss or Dispose on that handle lowers the count only once. At zero the spinner
 * fades out and then dismisses itself.
 */
using UnityEngine;

public sealed class SpinnerInstance : System.IDisposable {
  private Spinner spinner_;
  private bool dismissed_ = false;

  public SpinnerInstance(Spinner spinner) {
    this.spinner_ = spinner;
  }

  public void Dismiss() {
    if (dismissed_) {
      return;
    }

    spinner_.DecreaseRef();
    dismissed_ = true;
  }

  public void Dispose() {
    Dismiss();
  }
}

public sealed class Spinner : Popup<Spinner, DefaultPopupProp> {
  [SerializeField] private SpinnerAction spinnerLayer;
  private int refCount_ = 0;

  // Public methods
  #region Public methods
  public static SpinnerInstance Open(float delay= 0f) {
    PopupSystem ps = PopupSystems.Overlay;
    Spinner spinner = ps.TopPopup as Spinner;
    // Only a spinner that is currently on top is reused; if another popup covers it, a second
    // spinner is opened.
    if (spinner == null) {
      spinner = Create(ps).Open().Popup;
    }
    spinner.IncreaseRef(delay);
    return new SpinnerInstance(spinner);
  }
  #endregion

  public override bool IsDismissable()
  {
    return false;
  }

  public override bool IsSupportBarGroup()
  {
    return false;
  }

  protected override void OnOpen () {
    refCount_ = 0;
  }

  public void IncreaseRef(float delay) {
    if (refCount_ == 0) {
      spinnerLayer.Show(delay);
    }
    ++refCount_;
  }

  public void DecreaseRef() {
    --refCount_;
    if (refCount_ == 0) {
      spinnerLayer.Hide(() => Dismiss(false));
    }
  }
}
