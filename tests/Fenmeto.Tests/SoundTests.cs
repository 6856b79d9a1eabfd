/*
 * Checks SoundPlayer and BGMPlayer with a collection of three blank clips: "hit" is 0.5 s (22050
 * samples at 44100 Hz), while "song" and "theme" are 10 s each. SourceOf reads a private
 * AudioSource field by reflection so volume, pitch, loop and playing state can be checked. Frames
 * steps the engine by the seconds given.
 */
using System.Reflection;
using UnityEngine;
using Xunit;

public class SoundTests : SceneTest
{
	static SoundCollection LoadCollection()
	{
		var collection = Create("sounds").AddComponent<SoundCollection>();
		collection.sounds = new[]
		{
			new SoundPack { name = "hit", clips = new[] { new SoundInfo { clip = AudioClip.Create("hit", 22050, 1, 44100, false), defaultVolume = 0.6f } } },
			new SoundPack { name = "song", clips = new[] { new SoundInfo { clip = AudioClip.Create("song", 441000, 2, 44100, false), defaultVolume = 0.8f } } },
			new SoundPack { name = "theme", clips = new[] { new SoundInfo { clip = AudioClip.Create("theme", 441000, 2, 44100, false) } } }
		};
		return Load(collection);
	}

	static AudioSource SourceOf(object owner, string field)
	{
		return (AudioSource)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
	}

	[Fact]
	public void SoundPlayerPlaysOnPooledSources()
	{
		var player = Create("player").AddComponent<SoundPlayer>();
		var original = LoadCollection();
		player.soundCollection = original;
		player.playerCount = 2;
		Load(player);
		// The player ends up holding a different SoundCollection instance than the one assigned.
		Assert.NotSame(original, player.soundCollection);

		var hit = SoundPlayer.PlayAndGetSource("hit");
		var source = SourceOf(hit, "source_");
		Assert.Equal(new object[] { true, 0.6f, 1f, false }, new object[] { hit.IsPlaying, source.volume, source.pitch, source.loop });
		// Three 0.2 s frames, 0.6 s in all, run past the end of the 0.5 s clip.
		Frames(3, 0.2f);
		Assert.False(hit.IsPlaying);

		var looped = SoundPlayer.PlayAndGetSource("hit", 0.3f, 0.5f, true);
		Assert.Equal(new object[] { 0.3f, 0.5f, true }, new object[] { SourceOf(looped, "source_").volume, SourceOf(looped, "source_").pitch, SourceOf(looped, "source_").loop });
		Assert.IsType<NullSoundSource>(SoundPlayer.PlayAndGetSource("missing"));
		Assert.IsType<UnitySoundSource>(SoundPlayer.PlayAndGetSource("song"));
		// With two sources taken by the looping hit and the song, a further play gets a
		// NullSoundSource.
		Assert.IsType<NullSoundSource>(SoundPlayer.PlayAndGetSource("hit"));
		player.StopAll();
		Assert.False(looped.IsPlaying);
		SoundPlayer.playPredicate = () => false;
		Assert.IsType<NullSoundSource>(SoundPlayer.PlayAndGetSource("hit"));
		// playPredicate is static, so it is reset to keep it from affecting later plays.
		SoundPlayer.playPredicate = null;
		Object.Destroy(player.gameObject);
		// Once the player is destroyed, static plays return a NullSoundSource.
		Assert.IsType<NullSoundSource>(SoundPlayer.PlayAndGetSource("hit"));
	}

	[Fact]
	public void BgmCrossFadesOnUnscaledTime()
	{
		var bgm = Create("bgm").AddComponent<BGMPlayer>();
		bgm.soundCollection = LoadCollection();
		bgm.crossFadeTime = 1f;
		Load(bgm);
		var second = Create("second").AddComponent<BGMPlayer>();
		second.soundCollection = bgm.soundCollection;
		Load(second);
		// The second BGMPlayer does not replace the first as the instance, and it keeps the same
		// collection.
		Assert.Same(bgm, BGMPlayer.instance);
		Assert.Same(bgm.soundCollection, second.soundCollection);
		bgm.Play("song");
		var song = SourceOf(bgm, "playingAudioSource_");
		Frames(5);
		// Halfway through the one-second fade, the song is at 0.5 × its default 0.8, which is 0.4.
		Assert.Equal(0.4f, song.volume, 3);
		bgm.Play("theme", 0.5f);
		var theme = SourceOf(bgm, "playingAudioSource_");
		Frames(5);
		// Halfway through the cross-fade the song has dropped to half of 0.4, and the theme has
		// risen to half of its 0.5.
		Assert.Equal(0.2f, song.volume, 3);
		Assert.Equal(0.25f, theme.volume, 3);
		Frames(6);
		Assert.Equal("theme", bgm.PlayingBGMName);
		Assert.Equal(new object[] { false, 0f, 0.5f }, new object[] { song.isPlaying, song.volume, theme.volume });

		bgm.Stop();
		Assert.Null(bgm.PlayingBGMName);
		bgm.ReplayLast();
		Assert.Equal("theme", bgm.PlayingBGMName);
		// ReplayLast plays the theme on the source the song used before, so the two sources have
		// swapped roles.
		Assert.Same(song, SourceOf(bgm, "playingAudioSource_"));

		bgm.Play("hit", -1, false);
		Frames(12);
		// The 0.5 s hit ends within 1.2 s when not looping, which clears the playing name. Play()
		// with no name then starts it again.
		Assert.Null(bgm.PlayingBGMName);
		bgm.Play();
		Assert.Equal("hit", bgm.PlayingBGMName);

		var hit = SourceOf(bgm, "playingAudioSource_");
		BGMPlayer.playPredicate = () => false;
		bgm.Play("song");
		BGMPlayer.playPredicate = null;
		Assert.Same(hit, SourceOf(bgm, "playingAudioSource_"));
		bgm.ReplayLast();
		// Play was blocked, yet ReplayLast still starts the song, so the blocked name was kept as
		// the last one.
		Assert.NotSame(hit, SourceOf(bgm, "playingAudioSource_"));
		Assert.Equal("song", bgm.PlayingBGMName);
	}
}
