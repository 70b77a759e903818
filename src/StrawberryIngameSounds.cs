/*
 * Plays the in-game audio on this object: a looping music track, a one-shot jingle and two
 * ambience sources that cross-fade when the track environment changes. Awake creates all four
 * AudioSources, so the other methods rely on it having run. Update drives both fades from
 * TimeManager's master clock and, once the jingle has ended and no popup is open, switches back to
 * the off-game music of StrawberryInterfaceSounds. SoundsManager.musicClip records which music is
 * current, and the switch back is skipped when that is already the off-game clip.
 */
using UnityEngine;
using DALTETEC.Core;
using DALTETEC.Math;

using TorroVex;

public class StrawberryIngameSounds : MonoBehaviour
{
	public AudioClip ingameMusic;
	public AudioClip jingle;

	protected AudioSource ingameMusicSource;
	protected AudioSource envMusicSource0;
	protected AudioSource envMusicSource1;
	protected AudioSource jingleSource;

	/// <summary>
	/// Set by PlayJingle and cleared by Update on handing back, or by PlayIngameMusic so an
	/// interrupted jingle does not bring back the off-game music.
	/// </summary>
	protected bool jingleWasPlayed;

	protected bool crossFading;
	protected float crossFadeStartTime;
	/// <summary>
	/// Volume the outgoing ambience had when the environment changed; the fade-out starts from it.
	/// </summary>
	protected float envMusicVolStart;

	protected bool ingameMusicFading;
	protected float ingameMusicFadeTime;
	protected float ingameMusicFadeDuration;
	protected float ingameMusicVolStart;
	protected float ingameMusicVolEnd;

	/// <summary>
	/// Stops whatever music and jingle are playing, then restarts the in-game music at full volume
	/// and cancels any running fade.
	/// </summary>
	public void PlayIngameMusic ()
	{
		SoundsManager.Instance.StopMusicSource ();
		SoundsManager.Instance.musicClip = null;
		jingleWasPlayed = false;

		SoundsManager.Instance.StopSource (jingleSource);

		// play new sounds
		ingameMusicSource.clip = ingameMusic;
		SoundsManager.Instance.musicClip = ingameMusic;

		SoundsManager.Instance.PlayMusicSource (ingameMusicSource);
		ingameMusicFading = false;
		ingameMusicSource.volume = 1.0f;
	}

	/// <summary>
	/// Fades linearly from the current volume to the target. Example: from 1.0 to 0.2 over 2 s, the
	/// volume is 0.6 after 1 s.
	/// </summary>
	public void FadeIngameMusic (float volume, float duration)
	{
		ingameMusicFading = true;
		ingameMusicFadeTime = TimeManager.Instance.MasterSource.TotalTime;
		ingameMusicFadeDuration = duration;
		ingameMusicVolStart = ingameMusicSource.volume;
		ingameMusicVolEnd = volume;
	}

	public void PlayJingle ()
	{
		// Music and ambience stop first, so the jingle plays alone.
		StopIngameMusic ();

		jingleSource.clip = jingle;

		if (SoundsManager.Instance.MusicActive)
		{
			SoundsManager.Instance.PlaySource(jingleSource);
			jingleSource.mute = false;
		}
		// Set even when music is inactive and nothing plays, so Update switches to off-game music
		// on the first frame without a popup.
		jingleWasPlayed = true;
	}

	public void StopIngameMusic ()
	{
		// Also cancels a running cross-fade and clears both ambience clips; the jingle source is
		// left alone.
		crossFading = false;

		SoundsManager.Instance.StopSource (envMusicSource0);
		envMusicSource0.clip = null;

		SoundsManager.Instance.StopSource (envMusicSource1);
		envMusicSource1.clip = null;

		SoundsManager.Instance.StopMusicSource ();
	}

	void Awake ()
	{
		ingameMusicSource = gameObject.AddComponent<AudioSource> ();
		ingameMusicSource.volume = 1.0f;
		ingameMusicSource.loop = true;
		ingameMusicSource.playOnAwake = false;

		envMusicSource0 = gameObject.AddComponent<AudioSource> ();
		envMusicSource0.volume = 0.0f;
		envMusicSource0.loop = true;
		envMusicSource0.playOnAwake = false;

		envMusicSource1 = gameObject.AddComponent<AudioSource> ();
		envMusicSource1.volume = 0.0f;
		envMusicSource1.loop = true;
		envMusicSource1.playOnAwake = false;

		jingleSource = gameObject.AddComponent<AudioSource> ();
		jingleSource.volume = 1.0f;
		jingleSource.loop = false;
		jingleSource.playOnAwake = false;
	}

	void Update ()
	{
		if (ingameMusicFading)
		{
			float elapsed = TimeManager.Instance.MasterSource.TotalTime - ingameMusicFadeTime;

			ingameMusicSource.volume = Mathf.Clamp01 (DALTETECEasing.EaseNone (elapsed, ingameMusicVolStart, ingameMusicVolEnd - ingameMusicVolStart, ingameMusicFadeDuration));

			if (elapsed >= ingameMusicFadeDuration)
			{
				ingameMusicFading = false;
			}
		}

		UIPopup frontPopup = Manager<UIManager>.Get ().FrontPopup;

		// Waits for the jingle to end and for every popup to close before handing music back.
		if (jingleWasPlayed && !jingleSource.isPlaying && frontPopup == null)
		{
			jingleWasPlayed = false;

			StrawberryInterfaceSounds sounds = Manager<UIRoot>.Get ().gameObject.GetComponent<StrawberryInterfaceSounds> ();

			if (SoundsManager.Instance.musicClip != sounds.offgameMusic)
			{
				gameObject.GetComponent<StrawberryIngameSounds> ().StopIngameMusic ();	
				sounds.PlayOffgameMusic ();
			}
		}
		
		if (crossFading)
		{
			float elapsed = TimeManager.Instance.MasterSource.TotalTime - crossFadeStartTime;
			
			// Incoming ambience fades in over 5 seconds while the outgoing one fades out in 1
			// second from the volume it had. Example: at 0.5 s, from full volume, they are 0.1 and 0.5.
			envMusicSource0.volume = Mathf.Clamp01 (DALTETECEasing.EaseNone (elapsed, 0.0f, 1.0f, 5.0f));
			envMusicSource1.volume = Mathf.Clamp01 (DALTETECEasing.EaseNone (elapsed, envMusicVolStart, -envMusicVolStart, 1.0f));
			
			// Five seconds is the longer of the two fades; the outgoing source is then stopped and
			// freed.
			if (elapsed >= 5.0f)
			{
				SoundsManager.Instance.StopSource (envMusicSource1);
				envMusicSource1.clip = null;
				
				crossFading = false;
			}
		}
	}

	void Track_OnEnvChanged ()
	{
		// The playing ambience moves to the second source at the same position and volume, so it
		// can fade out while the first source takes the new clip.
		if (envMusicSource0.clip != null)
		{
			// pass the source we're playing to the other one
			envMusicSource1.clip = envMusicSource0.clip;
			envMusicSource1.time = envMusicSource0.time;
			envMusicSource1.volume = envMusicVolStart = envMusicSource0.volume;
			
			SoundsManager.Instance.PlaySource (envMusicSource1);
		}

		crossFading = true;
		crossFadeStartTime = TimeManager.Instance.MasterSource.TotalTime;

		TorroVex.StrawberryEnvData env = StrawberryTrack.Instance.GetRootBranchData().currentEnvData;

		// Without environment data the first source goes silent, but the cross-fade still runs so
		// the old ambience fades out.
		if (null == env)
		{
			SoundsManager.Instance.StopSource (envMusicSource0);
			envMusicSource0.clip = null;
			
			return;
		}
		
		envMusicSource0.clip = env.ambience;
		envMusicSource0.time = 0.0f;
		envMusicSource0.volume = 0.0f;
		
		SoundsManager.Instance.PlaySource (envMusicSource0);
	}	
}
