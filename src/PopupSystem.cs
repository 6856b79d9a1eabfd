/*
 * Keeps a stack of popups on top of the required LayerStack component. Opening a popup takes a
 * pooled object named by its type, gives it its props and this system, and pushes it onto the
 * stack. The popup's canvas is then placed nearer the camera than the previous top, and it gets a
 * dimming background. Removal is driven by LayerStack's OnLayerRemoved event, which returns the
 * popup and its background to the object pool and raises the static dismiss event. Each instance
 * adds itself to a static list in Awake and removes itself in OnDestroy, and an instance flagged
 * isDefault becomes Default.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

#pragma warning disable 0108

[RequireComponent(typeof(LayerStack))]
public class PopupSystem : MonoBehaviour {
  public string id;
  public bool isDefault;
  public Camera canvasCamera;
  private LayerStack layerStack_;
  /// <summary>
  /// Plane distance for a popup's canvas when no popup is open; each popup opened on top sits
  /// closer by the size of the one below.
  /// </summary>
  public float baseDistance = 70f;

  // since it's okay to open a new popup while some other popup is animating away,
  // we need to look up backgrounds specific to popups rather than popup system itself.
  private readonly Dictionary<PopupBase, GameObject> popupBackgrounds_ = new Dictionary<PopupBase, GameObject>();
  /// <summary>
  /// Last value passed to SetAllPanelsPosition, applied to every popup opened afterwards so new
  /// popups line up with existing ones.
  /// </summary>
  private Vector2 panelAnchoredPosition_ = Vector2.zero;


  // Available popup list
  #region Instance pool
  static List<PopupSystem> instances_ = new List<PopupSystem>();
  static public List<PopupSystem> Instances {
    get { return instances_; }
  }

  /// <summary>
  /// Linear search returning the first system with a matching id, so a duplicate id hides later
  /// systems; returns null when none matches.
  /// </summary>
  static public PopupSystem Find(string id) {
    for (int i = 0; i < instances_.Count; ++i) {
      PopupSystem popupSystem = instances_[i];
      if (popupSystem.id == id) {
        return popupSystem;
      }
    }
    return null;
  }

  /// <summary>
  /// Assigned in Awake by any instance with isDefault set; if several are flagged, the last to wake
  /// is kept.
  /// </summary>
  static public PopupSystem Default { private set; get; }
  #endregion


  // Event handlers
  #region Events
  public static event System.Action OnAnyPopupOpen;
  public static event System.Action OnAnyPopupDismiss;
  #endregion

  public int PopupCount {
    get { return layerStack_._Layers.Count; }
  }

  public PopupBase TopPopup {
    get { return layerStack_.TopLayer as PopupBase; }
  }

  #region MonoBehaviours
  void Awake() {
    if (isDefault) {
      Default= this;
    }

    layerStack_ = GetComponent<LayerStack>();
    // Every push and removal on the stack, including those made through PopPopup, Kill and
    // DismissAll, reaches the two handlers below.
    layerStack_.OnLayerAdded += OnPopupAdded;
    layerStack_.OnLayerRemoved += OnPopupRemoved;
    instances_.Add(this);
  }

  void OnDestroy() {
    if (instances_.Contains(this)) {
      instances_.Remove(this);
    }
    if (layerStack_ != null) {
      layerStack_.OnLayerAdded -= OnPopupAdded;
      layerStack_.OnLayerRemoved -= OnPopupRemoved;
      layerStack_.Clear ();
    }
  }
  #endregion

  // Utility methods
  #region Utilities
  private void InsertBackground(PopupBase popup) {
    // Stretches a pooled "PopupBackground" over the whole popup and fades its image in from fully
    // transparent black, played with PlayUnscaled.
    GameObject background = ObjectPool.Default.GetObjectForType("PopupBackground", false, true);
    // Dictionary.Add throws on a repeated key, so a popup must not be given a second background
    // before DeleteBackground removes the first.
    popupBackgrounds_.Add(popup, background);
    RectTransform backgroundRT = background.GetComponent<RectTransform>();
    RectTransform popupRT = popup.GetComponent<RectTransform>();
    backgroundRT.SetParent(popupRT, false);
    // As the first child it is drawn before the popup's other children, so it sits behind the
    // popup content.
    backgroundRT.SetSiblingIndex(0);
    backgroundRT.anchorMax = Vector2.one;
    backgroundRT.anchorMin = Vector3.zero;
    backgroundRT.anchoredPosition3D = Vector3.zero;
    backgroundRT.offsetMax = Vector2.zero;
    backgroundRT.offsetMin = Vector2.zero;
    backgroundRT.localScale = Vector3.one;
    UnityEngine.UI.Image backgroundImage = background.GetComponent<UnityEngine.UI.Image>();
    backgroundImage.color = new Color(0f, 0f, 0f, 0f);
    ActionEngine.AE.PlayUnscaled(backgroundImage.AEFade(0.75f, 0.25f));
  }

  /// <summary>
  /// Popups that use a custom background never get an entry, so for them this returns without doing
  /// anything.
  /// </summary>
  private void DeleteBackground(PopupBase popup) {
    GameObject background = null;
    popupBackgrounds_.TryGetValue(popup, out background);
    if (background == null) {
      return;
    }

    popupBackgrounds_.Remove(popup);
    ObjectPool.Default.PoolObject(background);
  }

  /// <summary>
  /// Each layer is cast to PopupBase, so the stack is expected to hold only popups here.
  /// </summary>
  public void SetAllPanelsPosition(Vector2 anchoredPosition) {
    for (int i = 0; i < layerStack_._Layers.Count; ++i) {
      PopupBase popup = (PopupBase)layerStack_._Layers[i];
      popup.SetPanelPosition(anchoredPosition);
    }
    panelAnchoredPosition_ = anchoredPosition;
  }
  #endregion

  // External utility methods
  #region External utility methods
  public bool IsOpenPopupExists() {
    return layerStack_.TopLayer != null;
  }

  public T FindPopup<T>() where T : PopupBase {
    // Compares object names with the class name, so it only finds popups whose GameObject is named
    // exactly like their type.
    return FindPopup(typeof(T).Name) as T;
  }

  /// <summary>
  /// Returns the first layer in _Layers order whose name matches; if that layer is not a PopupBase,
  /// the result is null.
  /// </summary>
  public PopupBase FindPopup(string popupType) {
    for (int i = 0; i < layerStack_._Layers.Count; ++i) {
      LayerComponent layer = layerStack_._Layers[i];
      if (layer != null && layer.name == popupType) {
        return layer as PopupBase;
      }
    }
    return null;
  }

  public bool IsPopupOpen<T>() where T : PopupBase {
    return FindPopup <T>() != null;
  }

  public bool IsPopupOpen(string popupType) {
    return FindPopup(popupType) != null;
  }

  public void PopPopup() {
    layerStack_.Pop(true);
  }
  #endregion

  // Event handlers
  #region Event handlers
  void OnPopupAdded(LayerComponent layer) {
    if (OnAnyPopupOpen != null) {
      OnAnyPopupOpen();
    }
    if (layer is PopupBase) {
      LogMediator.LogEvent("ui", "open_popup", layer.name);
    }
  }

  void OnPopupRemoved(LayerComponent layer) {
    if (layer is PopupBase) {
      LogMediator.LogEvent("ui", "close_popup", layer.name);
    }
    GameObject go = layer.gameObject;
    ObjectPool.Default.PoolObject(go);
    // The popup object is pooled before its background is looked up and pooled, so the popup must
    // still be the dictionary key at this point.
    DeleteBackground((PopupBase)layer);
    if (OnAnyPopupDismiss != null) {
      OnAnyPopupDismiss();
    }
  }
  #endregion

  /// <summary>
  /// The pooled object for popupType must carry a PopupBase component; the props and owning system
  /// are set before it is pushed.
  /// </summary>
  private PopupBase PreparePopup(string popupType, PopupPropBase prop) {
    GameObject go = ObjectPool.Default.GetObjectForType(popupType, false, true);
    PopupBase popup = go.GetComponent<PopupBase>();

    // Load from Prefabs
    popup._SetRawProp(prop);
    popup._SetPopupSystem(this);

    return popup;
  }

  /// <summary>
  /// Example: with an old top at planeDistance 70 whose GetSize() is 5, the new canvas gets 65;
  /// with nothing open it gets baseDistance.
  /// </summary>
  private void DecoratePopup(LayerComponent oldTop, PopupBase popup) {
    float planeDistance = baseDistance;
    if (oldTop != null) {
      planeDistance = oldTop.GetComponent<Canvas>().planeDistance - oldTop.GetSize();
    }

    popup.SetPanelPosition(panelAnchoredPosition_);

    Canvas canvas = popup.GetComponent<Canvas>();
    canvas.worldCamera = canvasCamera;
    canvas.planeDistance = planeDistance;

    // Force update
    CanvasScaler scaler = popup.GetComponent<CanvasScaler>();
    // Toggling the scaler off and on makes it run its enable logic again, so it rescales for the
    // camera and distance assigned just above.
    scaler.enabled = false;
    scaler.enabled = true;

    if (!popup.UseCustomBackground) {
      InsertBackground(popup);
    }
  }

  /// <summary>
  /// The old top is read before Push, because afterwards TopLayer is the new popup and the depth
  /// would be computed from itself.
  /// </summary>
  public PopupBase OpenPopup(string popupType, PopupPropBase prop) {
    PopupBase popup = PreparePopup(popupType, prop);
    LayerComponent oldTop = layerStack_.TopLayer;

    layerStack_.Push(popup);

    DecoratePopup(oldTop, popup);

    return popup;
  }

  public void Kill(LayerComponent layerComponent) {
    layerStack_.Kill (layerComponent, false);
  }

  public void DismissAll() {
    layerStack_.Clear();
  }

  /// <summary>
  /// Same steps as OpenPopup, but returns the coroutine from PushAndWait so the caller can yield
  /// until this popup is dismissed.
  /// </summary>
  public Coroutine OpenAndWaitPopup(string popupType, PopupPropBase prop, System.Action onDismiss= null) {
    PopupBase popup = PreparePopup(popupType, prop);
    LayerComponent oldTop = layerStack_.TopLayer;

    Coroutine result = layerStack_.PushAndWait(popup, onDismiss);

    DecoratePopup(oldTop, popup);

    return result;
  }

  public Coroutine WaitForPopups() {
    return StartCoroutine(DoWaitForPopups());
  }

  /// <summary>
  /// Checks once per frame until the stack has no top layer; if nothing is open, it finishes
  /// without waiting a frame.
  /// </summary>
  private IEnumerator DoWaitForPopups() {
    while (IsOpenPopupExists()) {
      yield return null;
    }
  }
}
