using UnityEngine;

// What a popup is opened with.
public class PopupPropBase {
}

public class DefaultPopupProp : PopupPropBase {
}

// A popup on a PopupSystem's layer stack.
public class PopupBase : LayerComponent {
  [SerializeField] private RectTransform panel;
  [SerializeField] private bool useCustomBackground;
  private PopupPropBase rawProp_;
  private PopupSystem popupSystem_;

  public bool UseCustomBackground {
    get { return useCustomBackground; }
  }

  protected PopupPropBase RawProp {
    get { return rawProp_; }
  }

  // Whether the bar group stays shown over the popup.
  public virtual bool IsSupportBarGroup() {
    return true;
  }

  public override void OnPushed() {
    OnOpen();
  }

  protected virtual void OnOpen() {}

  // Removes the popup; with onlyDismissable, only when it may be dismissed.
  public void Dismiss(bool onlyDismissable) {
    if (onlyDismissable && !IsDismissable()) {
      return;
    }
    popupSystem_.Kill(this);
  }

  public void SetPanelPosition(Vector2 anchoredPosition) {
    if (panel != null) {
      panel.anchoredPosition = anchoredPosition;
    }
  }

  public void _SetRawProp(PopupPropBase prop) {
    rawProp_ = prop;
  }

  public void _SetPopupSystem(PopupSystem popupSystem) {
    popupSystem_ = popupSystem;
  }
}

// A popup of type T opened with props P: Create(popupSystem).Open().Popup.
public class Popup<T, P> : PopupBase where T : Popup<T, P> where P : PopupPropBase, new() {
  public sealed class Opener {
    private readonly PopupSystem popupSystem_;
    public readonly P Prop = new P();
    public T Popup { get; private set; }

    public Opener(PopupSystem popupSystem) {
      popupSystem_ = popupSystem;
    }

    public Opener Open() {
      Popup = (T)popupSystem_.OpenPopup(typeof(T).Name, Prop);
      return this;
    }
  }

  protected P Prop {
    get { return (P)RawProp; }
  }

  public static Opener Create(PopupSystem popupSystem) {
    return new Opener(popupSystem);
  }
}

public static class PopupSystems {
  public static PopupSystem Overlay {
    get { return PopupSystem.Find("Overlay"); }
  }
}
