/*
 * Holds named packs of audio clips set in the inspector. After Awake builds a name lookup, it
 * returns a pack's clips or one clip from a pack, chosen at random unless an index is given.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SoundPack
{
    public string name;
	public SoundInfo[] clips;
}

[Serializable]
public class SoundInfo
{
	public AudioClip clip;
	public float defaultVolume = 1.0f;
}

public class SoundCollection : MonoBehaviour
{
	public SoundPack[] sounds;

	Dictionary<string, SoundInfo[]> soundMap_;

	void Awake()
    {
		this.soundMap_ = new Dictionary<string, SoundInfo[]>();
		foreach (var sound in this.sounds) {
			// Dictionary.Add throws when a pack name repeats.
			this.soundMap_.Add(sound.name, sound.clips);
		}
	}

    public SoundInfo this[string name] {
        get { return GetClip(name); }
    }

	public SoundInfo[] GetAllClip(string name)
	{
		SoundInfo[] clips;
		this.soundMap_.TryGetValue(name, out clips);
		return clips;
	}

	public SoundInfo GetClip(string name, int idx = -1)
	{
		var clips = GetAllClip(name);
		if (clips == null) {
			return null;
		}

		if (idx < 0) {
			// The int overload of Random.Range excludes the upper bound, so any index in the pack
			// can be picked.
			idx = UnityEngine.Random.Range(0, clips.Length);
		}

		return clips[idx];
	}
}
