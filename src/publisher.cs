/*
 * Change notification base: listeners either receive the source string given to NotifyChange or
 * take no argument, and those taking the string run first. SingletonPublisher gives each subclass
 * type one shared instance, created on first access.
 */
using System;

public class PublisherBase {
  private Action<string> onChange_;
  private Action onChangeWithoutSource_;

  public void AddChangeListener(Action onChange) {
    onChangeWithoutSource_ += onChange;
  }

  public void RemoveChangeListener(Action onChange) {
    onChangeWithoutSource_ -= onChange;
  }

  public void AddChangeListener(Action<string> onChange) {
    onChange_ += onChange;
  }

  public void RemoveChangeListener(Action<string> onChange) {
    onChange_ -= onChange;
  }

  public void ClearAllListeners() {
    onChange_ = null;
    onChangeWithoutSource_ = null;
  }

  public void NotifyChange(string source= null) {
    if (onChange_ != null) {
      onChange_(source);
    }
    if (onChangeWithoutSource_ != null) {
      onChangeWithoutSource_();
    }
  }
}

public abstract class SingletonPublisher<T> : PublisherBase where T : class, new() {
  /// <summary>
  /// A static field in a generic class, so each type T has its own instance.
  /// </summary>
  private static T instance_= null;

  protected SingletonPublisher() {
  }

  /// <summary>
  /// Created with new T() the first time it is read; every later read returns that same object.
  /// </summary>
  public static T instance {
    get {
      if (instance_ == null) {
        instance_ = new T();
      }
      return instance_;
    }
  }
}
