/*
 * Holds one value and notifies listeners only when an assignment changes it, compared with Equals,
 * with null counted as equal to null. Listeners with and without the value are kept apart.
 */
using UnityEngine;
using System;

public class ReactiveValue<T> {
  T value_;
  event Action listener_;
  event Action<T> listenerWithArg_;

  public ReactiveValue()
  {
    value_ = default(T);
  }

  public ReactiveValue(T initialValue)
  {
    value_ = initialValue;
  }

  public T Value {
    get {
      return value_;
    }
    set {
      if (value_ != null &&
          value_.Equals(value))
      {
        return;
      }
      if (value_ == null && value == null)
      {
        return;
      }

      value_ = value;
      Emit();
    }
  }

  /// <summary>
  /// Removing before adding means repeated On calls with the same delegate keep one subscription
  /// and never notify it twice.
  /// </summary>
  public void On(Action listener) {
    listener_ -= listener;
    listener_ += listener;
  }

  public void On(Action<T> listener) {
    listenerWithArg_ -= listener;
    listenerWithArg_ += listener;
  }

  // This function attaches the listener and invokes it instantly once.
  public void Pipe(Action<T> listener) {
    On(listener);
    listener(value_);
  }

  public void Unlisten(Action listener) {
    listener_ -= listener;
  }

  public void Unlisten(Action<T> listener) {
    listenerWithArg_ -= listener;
  }

  /// <summary>
  /// Listeners without an argument run before the ones that take the new value.
  /// </summary>
  void Emit() {
    if (listener_ != null) {
      listener_();
    }

    if (listenerWithArg_ != null) {
      listenerWithArg_(value_);
    }
  }
}
