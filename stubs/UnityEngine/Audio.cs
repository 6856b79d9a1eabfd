// Stand-in for the Unity engine (the host): audio clips and sources. Nothing is heard;
// a source plays for the clip's length / pitch seconds of game time, unless it loops.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public int samples { get; private set; }
		public int frequency { get; private set; }

		public float length
		{
			get { return (float)samples / frequency; }
		}

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
		}
	}

	public sealed class AudioSource : Behaviour
	{
		[System.NonSerialized] bool playing_;
		[System.NonSerialized] float startTime_;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }

		public bool isPlaying
		{
			get { return playing_ && clip != null && (loop || Time.time - startTime_ < clip.length / pitch); }
		}

		public void Play()
		{
			playing_ = true;
			startTime_ = Time.time;
		}

		public void Stop()
		{
			playing_ = false;
		}
	}
}
