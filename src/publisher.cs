using System;

public class PublisherBase {
  private Action<string> onChange_;
  private Action onChange2_;

  public void AddChangeListener(Action onChange) {
    onChange2_ += onChange;
  }

  public void RemoveChangeListener(Action onChange) {
    onChange2_ -= onChange;
  }

  public void AddChangeListener(Action<string> onChange) {
    onChange_ += onChange;
  }

  public void RemoveChangeListener(Action<string> onChange) {
    onChange_ -= onChange;
  }

  public void ClearAllListeners() {
    onChange_ = null;
    onChange2_ = null;
  }

  public void NotifyChange(string source= null) {
    if (onChange_ != null) {
      onChange_(source);
    }
    if (onChange2_ != null) {
      onChange2_();
    }
  }
}

public abstract class SingletonPublisher<T> : PublisherBase where T : class, new() {
  private static T instance_= null;

  protected SingletonPublisher() {
  }

  public static T instance {
    get {
      if (instance_ == null) {
        instance_ = new T();
      }
      return instance_;
    }
  }
}
