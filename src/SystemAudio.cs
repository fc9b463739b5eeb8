/*
 * Plays each AudioCue on a new AudioSource added to the object Systems.Audio returns, copying clip
 * and loop flag; PlayMusic keeps its source for IsMusicPlaying.
 */
using UnityEngine;

/// <summary>
/// Plays AudioCues on sources that live on its own GameObject.
/// </summary>
public class SystemAudio : SingletonAuto<SystemAudio>
{
	AudioSource m_musicSource;

	public static AudioSource Play(AudioCue cue)
	{
		// A null cue plays nothing and returns null, which Pause and UnPause accept.
		if (cue == null)
			return null;
		AudioSource source = Systems.Audio.gameObject.AddComponent<AudioSource>();
		source.clip = cue.m_clip;
		source.loop = cue.m_loop;
		source.Play();
		return source;
	}

	public static void PlayMusic(AudioCue cue)
	{
		Systems.Audio.m_musicSource = Play(cue);
	}

	public static bool IsMusicPlaying()
	{
		return Systems.Audio.m_musicSource != null && Systems.Audio.m_musicSource.isPlaying;
	}

	public static void Pause(AudioSource source)
	{
		if (source != null)
			source.Pause();
	}

	public static void UnPause(AudioSource source)
	{
		if (source != null)
			source.UnPause();
	}
}
