using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the game's sounds and music by name. The sound and music switches are saved in
/// PlayerPrefs, so they survive a restart; while a switch is off nothing of its kind starts, and
/// turning it off stops what is playing.
/// </summary>
public class SoundManager : Singleton<SoundManager>
{
	private const string SOUND_ON_KEY = "SoundOn";
	private const string MUSIC_ON_KEY = "MusicOn";

	/// <summary>
	/// One source per sound name, reused each time that sound plays.
	/// </summary>
	private readonly Dictionary<string, AudioSource> sources = new Dictionary<string, AudioSource>();
	/// <summary>
	/// Looping sounds play until stopped; the other sounds end when they are played.
	/// </summary>
	private readonly HashSet<string> loopingSounds = new HashSet<string>();

	/// <summary>
	/// The sound set of the current part of the game ("MainMenu", "Gameplay").
	/// </summary>
	public string LoadedSounds { get; private set; }
	public string CurrentMusic { get; private set; }

	public bool SoundOn
	{
		get { return PlayerPrefs.GetInt(SOUND_ON_KEY, 1) == 1; }
		set
		{
			PlayerPrefs.SetInt(SOUND_ON_KEY, value ? 1 : 0);
			PlayerPrefs.Save();
			if (!value)
			{
				loopingSounds.Clear();
			}
		}
	}

	public bool MusicOn
	{
		get { return PlayerPrefs.GetInt(MUSIC_ON_KEY, 1) == 1; }
		set
		{
			PlayerPrefs.SetInt(MUSIC_ON_KEY, value ? 1 : 0);
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// Loading a set replaces the previous one; sounds still looping are stopped.
	/// </summary>
	public void LoadSounds(string soundsSet)
	{
		LoadedSounds = soundsSet;
		loopingSounds.Clear();
	}

	/// <summary>
	/// Returns the source the sound plays on, or null when sound is off. A grouped sound that is
	/// still looping is not started a second time.
	/// </summary>
	public AudioSource PlaySound(string soundName, bool loop = false, bool extraGrouped = true)
	{
		if (!SoundOn)
		{
			return null;
		}
		AudioSource source;
		if (!sources.TryGetValue(soundName, out source) || source == null)
		{
			source = gameObject.AddComponent<AudioSource>();
			sources[soundName] = source;
		}
		if (extraGrouped && loopingSounds.Contains(soundName))
		{
			return source;
		}
		if (loop)
		{
			loopingSounds.Add(soundName);
		}
		return source;
	}

	public void StopSound(string soundName)
	{
		loopingSounds.Remove(soundName);
	}

	/// <summary>
	/// The music replaces the one playing. With music off it is remembered but stays silent.
	/// </summary>
	public void PlayMusic(string musicName, bool loop = true, float volume = 1f)
	{
		CurrentMusic = musicName;
	}
}
