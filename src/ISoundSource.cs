// A sound that was started, and can be asked about or stopped.
public interface ISoundSource
{
	bool IsPlaying { get; }

	void Stop();
}
