using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ActionEngine {

// A step of an animation; Update advances it and tells when it has ended.
public abstract class AEAction {
  public abstract bool Update(float deltaTime);
}

// A handle on a playing action, to stop it.
public sealed class ActionInstance {
  internal AEAction action_;

  public void Kill() {
    action_ = null;
  }
}

public static class AE {
  // Plays the action every frame on unscaled time.
  public static void PlayUnscaled(AEAction action, ActionInstance instance = null) {
    instance = instance ?? new ActionInstance();
    instance.action_ = action;
    ActionRunner.Play(instance);
  }

  public static AEAction Sequence(params AEAction[] actions) {
    return new SequenceAction(actions);
  }

  public static AEAction Delay(float seconds) {
    return new FadeAction(() => 0f, _ => {}, 0f, seconds);
  }

  public static AEAction Script(System.Action callback) {
    return new FadeAction(() => 0f, _ => {
      if (callback != null) {
        callback();
      }
    }, 1f, 0f);
  }
}

internal sealed class SequenceAction : AEAction {
  readonly AEAction[] actions_;
  int index_;

  public SequenceAction(AEAction[] actions) {
    actions_ = actions;
  }

  public override bool Update(float deltaTime) {
    for (; index_ < actions_.Length; ++index_, deltaTime = 0f) {
      if (!actions_[index_].Update(deltaTime)) {
        return false;
      }
    }
    return true;
  }
}

// Moves a value from where it is when the action starts to `to`, linearly over `seconds`.
internal sealed class FadeAction : AEAction {
  readonly System.Func<float> get_;
  readonly System.Action<float> set_;
  readonly float to_;
  readonly float seconds_;
  float from_;
  float elapsed_ = -1f;

  public FadeAction(System.Func<float> get, System.Action<float> set, float to, float seconds) {
    get_ = get;
    set_ = set;
    to_ = to;
    seconds_ = seconds;
  }

  public override bool Update(float deltaTime) {
    if (elapsed_ < 0f) {
      from_ = get_();
      elapsed_ = 0f;
    }
    elapsed_ += deltaTime;
    float p = seconds_ > 0f ? Mathf.Clamp01(elapsed_ / seconds_) : 1f;
    set_(Mathf.Lerp(from_, to_, p));
    return p >= 1f;
  }
}

// The hidden object that advances the playing actions each frame.
internal sealed class ActionRunner : MonoBehaviour {
  static ActionRunner instance_;
  readonly List<KeyValuePair<ActionInstance, AEAction>> playing_ = new List<KeyValuePair<ActionInstance, AEAction>>();

  public static void Play(ActionInstance instance) {
    if (instance_ == null) {
      instance_ = new GameObject("[ActionEngine]").AddComponent<ActionRunner>();
    }
    instance_.playing_.Add(new KeyValuePair<ActionInstance, AEAction>(instance, instance.action_));
  }

  void Update() {
    foreach (var entry in playing_.ToArray()) {
      // A killed instance, or one that plays another action now, stops this one.
      if (entry.Key.action_ != entry.Value || entry.Value.Update(Time.unscaledDeltaTime)) {
        playing_.Remove(entry);
      }
    }
  }
}

} // namespace ActionEngine

// Fades, beside ActionEngine so that code without its using can call them.
public static class ActionEngineExtensions {
  public static ActionEngine.AEAction AEFade(this CanvasGroup canvasGroup, float alpha, float seconds) {
    return new ActionEngine.FadeAction(() => canvasGroup.alpha, a => canvasGroup.alpha = a, alpha, seconds);
  }

  public static ActionEngine.AEAction AEFade(this Image image, float alpha, float seconds) {
    return new ActionEngine.FadeAction(() => image.color.a, a => {
      var color = image.color;
      color.a = a;
      image.color = color;
    }, alpha, seconds);
  }
}
