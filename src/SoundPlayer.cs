/*
 * Plays sound effects on a fixed pool of playerCount AudioSources created in Awake, looking clips
 * up by name in a private copy of a SoundCollection. The static Play and PlayAndGetSource forward
 * to the instance set in Awake. PlayAndGetSource substitutes NullSoundSource when nothing played,
 * so callers always get an object they can query or stop. A sound is dropped when playPredicate
 * returns false, the name is unknown or every pooled source is busy.
 */
using UnityEngine;
using System;

public sealed class NullSoundSource : ISoundSource
{
	public bool IsPlaying { get { return false; } }
	public void Stop() {}
}

public sealed class UnitySoundSource : ISoundSource
{
	/// <summary>
	/// If the AudioSource has been destroyed, Unity's overloaded null check treats it as null, and
	/// IsPlaying and Stop do nothing.
	/// </summary>
	readonly AudioSource source_;

	public UnitySoundSource(AudioSource source)
	{
		this.source_ = source;
	}

	public bool IsPlaying {
		get {
			if (this.source_ != null) {
				return this.source_.isPlaying;
			} else {
				return false;
			}
		}
	}
	public void Stop() {
		if (this.source_ != null) {
			this.source_.Stop();
		}
	}
}

public sealed class SoundPlayer : MonoBehaviour
{
    public static SoundPlayer instance;

    public SoundCollection soundCollection;
    public int playerCount = 10;

    GameObject[] players_;
    int nextAudioSourceIdx_;

    public static void Play(string name, float volume = -1, float pitch = 1.0f, bool loop = false)
    {
        if (SoundPlayer.instance == null) {
            return;
        }

        instance.PlaySound(name, volume, pitch, loop);
    }

    public static ISoundSource PlayAndGetSource(string name, float volume = -1, float pitch = 1.0f, bool loop = false)
    {
        AudioSource source = null;
        if (SoundPlayer.instance != null) {
            source = instance.PlaySound(name, volume, pitch, loop);
        }

        if (source != null) {
            return new UnitySoundSource(source);
        } else {
            return new NullSoundSource();
        }
    }

    public static System.Func<bool> playPredicate = null;

    void Awake()
    {
        SoundPlayer.instance = this;
        this.soundCollection = Instantiate(this.soundCollection);
        this.players_ = new GameObject[this.playerCount];
        for (int idx = 0; idx < this.players_.Length; ++idx) {
            var player = new GameObject();
            player.name = "AudioSource";
            player.AddComponent<AudioSource>();
            this.players_[idx] = player;
        }

        // Each preload leaves behind a stopped AudioSource object that holds the clip.
        for (int idx = 0; idx < this.soundCollection.sounds.Length; ++idx) {
            this.PreloadClip(this.soundCollection.sounds[idx].name);
        }
    }

    public void PreloadClip(string name)
    {
        var clips = this.soundCollection.GetAllClip(name);
        for (int idx = 0; idx < clips.Length; ++idx) {
            var go = new GameObject("preloaded_clip");
            var source = go.AddComponent<AudioSource>();
            source.clip = clips[idx].clip;
            source.Stop();
        }
    }

    AudioSource PlaySound(string name, float volume = -1, float pitch = 1.0f, bool loop = false)
    {
        if (playPredicate != null && !playPredicate()) {
            return null;
        }

        var info = this.soundCollection[name];
        if (info == null) {
            return null;
        }

        var source = this.GetNextAudioSource();
        if (source == null) {
            return null;
        }

        source.clip = info.clip;

        // A negative volume, the default, takes the clip's defaultVolume.
        if (volume < 0) {
            volume = info.defaultVolume;
        }

        source.volume = volume;

        source.pitch = pitch;
        // A looping sound holds its pool slot until it is stopped, e.g. through StopAll or the
        // returned source.
        source.loop = loop;

        source.Play();

        return source;
    }

    public void StopAll()
    {
        for (int idx = 0; idx < this.players_.Length; ++idx) {
            var go = this.players_[idx];
            if (go == null) {
                continue;
            }

            var source = go.GetComponent<AudioSource>();
            if (source != null) {
                source.Stop();
            }
        }
    }

    public AudioSource GetNextAudioSource()
    {
        // Checks each source at most once, starting at nextAudioSourceIdx_, and advances the index
        // only past busy ones. Example with 10 players: if source 3 is busy and 4 is idle, the
        // index moves to 4 and source 4 is returned; if all 10 are busy, it returns null.
        for (int i = 0; i < this.players_.Length; ++i) {
            var source = this.players_[nextAudioSourceIdx_].GetComponent<AudioSource>();
            if (!source.isPlaying) {
                return source;
            }

            this.nextAudioSourceIdx_ = (this.nextAudioSourceIdx_ + 1) % this.players_.Length;
        }

        return null;
    }
}
