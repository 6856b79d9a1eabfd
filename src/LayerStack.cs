using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// What a LayerStack stacks.
public class LayerComponent : MonoBehaviour {
  // The depth the layer takes: the next layer's plane is this much nearer.
  [SerializeField] private int size = 10;

  public int GetSize() {
    return size;
  }

  public virtual bool IsDismissable() {
    return true;
  }

  // The stack has pushed this layer.
  public virtual void OnPushed() {}
}

// Layers on top of each other; the last pushed is on top.
public class LayerStack : MonoBehaviour {
  public readonly List<LayerComponent> _Layers = new List<LayerComponent>();

  public event System.Action<LayerComponent> OnLayerAdded;
  public event System.Action<LayerComponent> OnLayerRemoved;

  public LayerComponent TopLayer {
    get { return _Layers.Count > 0 ? _Layers[_Layers.Count - 1] : null; }
  }

  public void Push(LayerComponent layer) {
    _Layers.Add(layer);
    layer.OnPushed();
    if (OnLayerAdded != null) {
      OnLayerAdded(layer);
    }
  }

  // Pushes the layer; the coroutine ends, and onDismiss runs, when the layer is removed.
  public Coroutine PushAndWait(LayerComponent layer, System.Action onDismiss) {
    Push(layer);
    return StartCoroutine(WaitForRemoval(layer, onDismiss));
  }

  private IEnumerator WaitForRemoval(LayerComponent layer, System.Action onDismiss) {
    while (_Layers.Contains(layer)) {
      yield return null;
    }
    if (onDismiss != null) {
      onDismiss();
    }
  }

  // Removes the top layer; with onlyDismissable, only when it may be dismissed.
  public void Pop(bool onlyDismissable) {
    if (TopLayer != null) {
      Kill(TopLayer, onlyDismissable);
    }
  }

  public void Kill(LayerComponent layer, bool onlyDismissable) {
    if (onlyDismissable && !layer.IsDismissable()) {
      return;
    }
    if (!_Layers.Remove(layer)) {
      return;
    }
    if (OnLayerRemoved != null) {
      OnLayerRemoved(layer);
    }
  }

  public void Clear() {
    while (TopLayer != null) {
      Kill(TopLayer, false);
    }
  }
}
