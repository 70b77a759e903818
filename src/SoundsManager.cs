using UnityEngine;

/// <summary>
/// Plays the game's AudioSources: sounds only while SoundsActive, the current music source only while MusicActive.
/// Both switches are kept in PlayerPrefs between runs.
/// </summary>
public class SoundsManager : Manager<SoundsManager>
{
	private const string kMusicActiveKey = "SoundsManager.MusicActive";
	private const string kSoundsActiveKey = "SoundsManager.SoundsActive";

	/// <summary>The clip of the music now wanted, as the callers set it.</summary>
	public AudioClip musicClip;

	private AudioSource musicSource;

	public static SoundsManager Instance
	{
		get { return Get (); }
	}

	/// <summary>Turning music off stops the music source; turning it on plays it again.</summary>
	public bool MusicActive
	{
		get { return PlayerPrefs.GetInt (kMusicActiveKey, 1) != 0; }
		set
		{
			PlayerPrefs.SetInt (kMusicActiveKey, value ? 1 : 0);
			PlayerPrefs.Save ();
			if (musicSource != null)
			{
				if (!value)
				{
					musicSource.Stop ();
				}
				else if (!musicSource.isPlaying)
				{
					musicSource.Play ();
				}
			}
		}
	}

	public bool SoundsActive
	{
		get { return PlayerPrefs.GetInt (kSoundsActiveKey, 1) != 0; }
		set
		{
			PlayerPrefs.SetInt (kSoundsActiveKey, value ? 1 : 0);
			PlayerPrefs.Save ();
		}
	}

	/// <summary>Plays the source if sounds are on. Interface sounds (the click) follow the same rule.</summary>
	public void PlaySource (AudioSource source, bool interfaceSound = false)
	{
		if (SoundsActive)
		{
			source.Play ();
		}
	}

	public void StopSource (AudioSource source)
	{
		source.Stop ();
	}

	/// <summary>Makes the source the music source, playing it if music is on.</summary>
	public void PlayMusicSource (AudioSource source)
	{
		musicSource = source;
		if (MusicActive)
		{
			source.Play ();
		}
	}

	public void StopMusicSource ()
	{
		if (musicSource != null)
		{
			musicSource.Stop ();
			musicSource = null;
		}
	}
}
