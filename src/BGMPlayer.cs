/*
 * Plays one background track at a time with a crossfade. Play looks the name up in a private copy
 * of the SoundCollection, starts it at volume zero on a pooled AudioSource and fades it in while
 * the previous source fades out and goes back to the pool. The first BGMPlayer to wake becomes the
 * instance, and the copy and pooled sources it creates survive scene loads. The last name, volume
 * and loop flag are recorded even when playPredicate refuses, so ReplayLast can repeat the request
 * later.
 */
using UnityEngine;
using System.Collections;

public class BGMPlayer : MonoBehaviour
{
    public SoundCollection soundCollection;
    public float crossFadeTime = 1;

    static BGMPlayer instance_;

    string lastBGMName_;
    float lastVolume_;
    AudioSource playingAudioSource_;
    /// <summary>
    /// Stopped by the next Play so the running fade-in stops changing the volume of the source that
    /// is now fading out.
    /// </summary>
    Coroutine fadeIn_;

    public static System.Func<bool> playPredicate = null;

    public static BGMPlayer instance {
        get { return BGMPlayer.instance_; }
    }

    Queue audioPool_ = new Queue();
    bool lastLoop_ = true;

    void Awake()
    {
        if (BGMPlayer.instance != null) {
            return;
        }
        BGMPlayer.instance_ = this;
        this.Init();
    }

    private void Init()
    {
        // Clones the collection so the scene's asset stays untouched, and keeps the clone across
        // scene loads.
        this.soundCollection = UnityEngine.Object.Instantiate(this.soundCollection);
        GameObject.DontDestroyOnLoad(soundCollection.gameObject);
        var nPool = 2;
        for (int i = 0; i < nPool; ++i) {
            var source = CreateAudioSource();
            this.audioPool_.Enqueue(source);
        }
    }

    AudioSource CreateAudioSource()
    {
        var go = new GameObject();
        go.name = "AudioSource (Pool, BGM)";
        var source = go.AddComponent<AudioSource>();
        GameObject.DontDestroyOnLoad(go);
        return source;
    }

    AudioSource GetAudioSource()
    {
        // The pool runs dry when Play is called again before an earlier fade-out has returned its
        // source; a new source is created then.
        if (this.audioPool_.Count == 0) {
            return this.CreateAudioSource();
        }
        return (AudioSource)this.audioPool_.Dequeue();
    }

    void PoolAudioSource(AudioSource audioSource)
    {
        audioSource.Stop();
        this.audioPool_.Enqueue(audioSource);
    }

    public void ReplayLast()
    {
        if (this.lastBGMName_ == null) {
            return;
        }
        this.Play(this.lastBGMName_, this.lastVolume_, this.lastLoop_);
    }

    public string PlayingBGMName {
        get {
            if (this.playingAudioSource_ == null || !this.playingAudioSource_.isPlaying) {
                return null;
            }
            return this.lastBGMName_;
        }
    }

    public void Play(string name, float volume = -1, bool loop = true)
    {
        lastBGMName_ = name;
        lastVolume_ = volume;
        lastLoop_ = loop;

        if (playPredicate != null && !playPredicate()) {
            return;
        }

        var soundInfo               = soundCollection[name];
        if (soundInfo == null ) {
            return;
        }

        AudioSource source = GetAudioSource();
        source.clip                 = soundInfo.clip;
        source.loop                 = loop;

        if (volume < 0) {
            volume                  = soundInfo.defaultVolume;
        }
        source.volume               = 0;

        source.Play();

        if (this.playingAudioSource_ != null) {
            var oldAudioSource = this.playingAudioSource_;
            this.StopCoroutine(this.fadeIn_);
            // The fade starts from the old source's current volume, so a track cut off mid fade-in
            // fades down from its partial level; it is pooled only once the fade ends.
            this.StartCoroutine(this.Fade(oldAudioSource, 0, this.crossFadeTime, () => {
                this.PoolAudioSource(oldAudioSource);
            }));
        }
        this.fadeIn_ = this.StartCoroutine(this.Fade(source, volume, this.crossFadeTime, null));
        this.playingAudioSource_ = source;
    }

    public void Play()
    {
        if (this.playingAudioSource_ == null) {
            return;
        }

        this.playingAudioSource_.Play();
    }

    /// <summary>
    /// Stops at once with no fade and pools the source, so PlayingBGMName returns null afterwards.
    /// </summary>
    public void Stop()
    {
        if (this.playingAudioSource_ == null) {
            return;
        }
        this.playingAudioSource_.Stop();
        this.PoolAudioSource(this.playingAudioSource_);
        this.playingAudioSource_ = null;
    }

    IEnumerator Fade(AudioSource source, float destVolume, float time, EmptyHandler onComplete)
    {
        // Unscaled time keeps fades running when Time.timeScale is 0. Example: a 1 s fade from 0
        // to 0.8 gives volume Lerp(0, 0.8, 0.25) = 0.2 after 0.25 s.
        float start = Time.unscaledTime;
        var startVolume = source.volume;
        while (true) {
            float elapsed = Time.unscaledTime - start;
            float p = elapsed / time;
            if (p >= 1.0f) {
                break;
            }
            source.volume = Mathf.Lerp(startVolume, destVolume, p);
            yield return null;
        }
        // Snaps to the exact target because the last frame usually stops short of p = 1.
        source.volume = destVolume;

        if (onComplete != null) {
            onComplete();
        }
    }
}
