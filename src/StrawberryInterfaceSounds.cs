/*
 * Plays interface sounds and the off-game music from a component on the UI root. Awake adds seven
 * pooled AudioSources and a separate looping music source. Each PlayX method takes the first pool
 * source that is not playing, sets its clip with looping off and starts it through SoundsManager,
 * dropping the sound when all seven are busy. The reward sound differs: PlayReward keeps its
 * pooled source in rewardSource so StopReward can end the loop. PlayOffgameMusic records its clip
 * in SoundsManager.musicClip, which the other audio classes compare with offgameMusic before
 * restarting that music.
 */
using UnityEngine;

public class StrawberryInterfaceSounds : MonoBehaviour
{
	public AudioClip popBerry;
	public AudioClip	swishTitle;
	public AudioClip	cakeCompleted;
	public AudioClip	reward;
	public AudioClip	photo;
	public AudioClip	puppyBought;
	public AudioClip	badAction;
	public AudioClip	goodAction;
	/// <summary>
	/// Besides PlayOffgameMusic, this clip is read by the in-game classes to tell whether the
	/// off-game music is already current.
	/// </summary>
	public AudioClip	offgameMusic;
	public AudioClip	click;
	public AudioClip	recipeBranches;
	public AudioClip	shopScrollerChange;
	public AudioClip	shopCash;
	public AudioClip	shopToggleCategory;
	public AudioClip	rewardAccomplished;
	public AudioClip	rewardPanel;
	public AudioClip	notificationPopup;
	public AudioClip	magicBox;
	public AudioClip	ingamePack;
	public AudioClip    packAppears;
	public AudioClip	openPack;
	public AudioClip	cardCollect;
	public AudioClip	changeScreen;
	public AudioClip	pageCompleted;
	public AudioClip	specialCard;
	public AudioClip	flipPacket;
	public AudioClip	cardOut;
	public AudioClip	dailyMissionCompleted;
	public AudioClip	packDailyMission;
	public AudioClip	bestMeters;
	public AudioClip	toStick;
	public AudioClip	pageTurn;
	public AudioClip	dailyCollect;
	public AudioClip	ingameMissionDone;
	public AudioClip	alertDecorations;
	public AudioClip    shrinkDecoration;

	/// <summary>
	/// Kept out of the pool so the music never takes a slot from interface sounds.
	/// </summary>
	protected AudioSource offgameMusicSource;
	/// <summary>
	/// Holds the pool source of the looping reward while it plays; null means no looping reward is
	/// active.
	/// </summary>
	protected AudioSource rewardSource;

	/// <summary>
	/// Seven null slots at construction, filled by Awake; no PlayX method may run before Awake.
	/// </summary>
	protected AudioSource[] offgameSources = new AudioSource[7];
	
	/// <summary>
	/// Looping is reset to false on every call because a pooled source may last have played the
	/// looping reward.
	/// </summary>
	public void PlayMagicBox ()
	{
		AudioSource src = GetFreeAudioSource (offgameSources);
		
		if (src != null)
		{
			src.clip = magicBox;
			src.loop = false;
			SoundsManager.Instance.PlaySource (src);
		}
	}
	
	/// <summary>
	/// Overlapping calls take separate sources, so up to seven copies of one sound can play at
	/// once.
	/// </summary>
	public void PlayNotificationPopup ()
	{
		AudioSource src = GetFreeAudioSource (offgameSources);
		
		if (src != null)
		{
			src.clip = notificationPopup;
			src.loop = false;
			SoundsManager.Instance.PlaySource (src);
		}
	}
	
	public void PlayRewardAccomplished ()
	{
		AudioSource src = GetFreeAudioSource (offgameSources);
		
		if (src != null)
		{
			src.clip = rewardAccomplished;
			src.loop = false;
			SoundsManager.Instance.PlaySource (src);
		}
	}

	public void PlayRewardPanel ()
	{
		AudioSource src = GetFreeAudioSource (offgameSources);
		
		if (src != null)
		{
			src.clip = rewardPanel;
			src.loop = false;
			SoundsManager.Instance.PlaySource (src);
		}
	}

	/// <summary>
	/// First-fit scan in array order: with sources 0 and 1 playing, source 2 is returned. Returns
	/// null when every source is playing or the array is empty.
	/// </summary>
	public AudioSource GetFreeAudioSource (AudioSource[] sources)
	{
		foreach (AudioSource source in sources)
		{
			if (!source.isPlaying)
			{
				return source;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// When the pool is full the sound is skipped with no retry.
	/// </summary>
	public void PlayRecipeBranches ()
	{
		AudioSource src = GetFreeAudioSource (offgameSources);

		if (src != null)
		{
			src.clip = recipeBranches;
			src.loop = false;
			SoundsManager.Instance.PlaySource (src);
		}
	}
	
	public void PlayShopScrollerChange ()
	{
		AudioSource src = GetFreeAudioSource (offgameSources);
		
		if (src != null)
		{
			src.clip = shopScrollerChange;
			src.loop = false;
			SoundsManager.Instance.PlaySource (src);
		}
	}
	
	public void PlayShopCash ()
	{
		AudioSource src = GetFreeAudioSource (offgameSources);
		
		if (src != null)
		{
			src.clip = shopCash;
			src.loop = false;
			SoundsManager.Instance.PlaySource (src);
		}
	}
	
	public void PlayShopToggleCategory ()
	{
		AudioSource src = GetFreeAudioSource (offgameSources);
		
		if (src != null)
		{
			src.clip = shopToggleCategory;
			src.loop = false;
			SoundsManager.Instance.PlaySource (src);
		}
	}
	
	public void PlayPuppyBought ()
	{
		AudioSource src = GetFreeAudioSource (offgameSources);
		
		if (src != null)
		{
			src.clip = puppyBought;
			src.loop = false;
			SoundsManager.Instance.PlaySource (src);
		}
	}

	public void PlaySwishTitle ()
	{
		AudioSource src = GetFreeAudioSource (offgameSources);

		if (src != null)
		{
			src.clip = swishTitle;
			src.loop = false;
			SoundsManager.Instance.PlaySource (src);
		}
	}

	public void PlayPopBerry ()
	{
		AudioSource src = GetFreeAudioSource (offgameSources);
		
		if (src != null)
		{
			src.clip = popBerry;
			src.loop = false;
			SoundsManager.Instance.PlaySource (src);
		}
	}
	
	public void PlayCakeCompleted ()
	{
		AudioSource src = GetFreeAudioSource (offgameSources);
		
		if (src != null)
		{
			src.clip = cakeCompleted;
			src.loop = false;
			SoundsManager.Instance.PlaySource (src);
		}
	}

	public void PlayGoodAction ()
	{
		AudioSource src = GetFreeAudioSource (offgameSources);
		
		if (src != null)
		{
			src.clip = goodAction;
			src.loop = false;
			SoundsManager.Instance.PlaySource (src);
		}
	}
	
	public void PlayBadAction ()
	{
		AudioSource src = GetFreeAudioSource (offgameSources);
		
		if (src != null)
		{
			src.clip = badAction;
			src.loop = false;
			SoundsManager.Instance.PlaySource (src);
		}
	}

	/// <summary>
	/// The only pooled sound that passes true as the extra PlaySource argument.
	/// </summary>
	public void PlayClick ()
	{
		AudioSource src = GetFreeAudioSource (offgameSources);
	
		if (src != null)
		{
			src.clip = click;
			src.loop = false;
			SoundsManager.Instance.PlaySource (src, true);
		}
	}

	public void PlayPhoto ()
	{
		AudioSource src = GetFreeAudioSource (offgameSources);
	
		if (src != null)
		{
			src.clip = photo;
			src.loop = false;
			SoundsManager.Instance.PlaySource (src);
		}		
	}

	public void PlayOpenPack ()
	{
		AudioSource src = GetFreeAudioSource (offgameSources);

		if (src != null)
		{
			src.clip = openPack;
			src.loop = false;
			SoundsManager.Instance.PlaySource (src);
		}
	}

	public void PlayPackAppears ()
	{
		AudioSource src = GetFreeAudioSource (offgameSources);
		
		if (src != null)
		{
			src.clip = packAppears;
			src.loop = false;
			SoundsManager.Instance.PlaySource (src);
		}
	}

	public void PlayCardCollect ()
	{
		AudioSource src = GetFreeAudioSource (offgameSources);

		if (src != null)
		{
			src.clip = cardCollect;
			src.loop = false;
			SoundsManager.Instance.PlaySource (src);
		}
	}

	public void PlaySpecialCard ()
	{
		AudioSource src = GetFreeAudioSource (offgameSources);
		
		if (src != null)
		{
			src.clip = specialCard;
			src.loop = false;
			SoundsManager.Instance.PlaySource (src);
		}
	}
	
	public void PlayFlipPacket ()
	{
		AudioSource src = GetFreeAudioSource (offgameSources);
		
		if (src != null)
		{
			src.clip = flipPacket;
			src.loop = false;
			SoundsManager.Instance.PlaySource (src);
		}
	}
		
	public void PlayCardOut ()
	{
		AudioSource src = GetFreeAudioSource (offgameSources);

		if (src != null)
		{
			src.clip = cardOut;
			src.loop = false;
			SoundsManager.Instance.PlaySource (src);
		}
	}
		
	public void PlayDailyMissionCompleted ()
	{
		AudioSource src = GetFreeAudioSource (offgameSources);
		
		if (src != null)
		{
			src.clip = dailyMissionCompleted;
			src.loop = false;
			SoundsManager.Instance.PlaySource (src);
		}	
	}

	/// <summary>
	/// Plays the packDailyMission clip, not dailyMissionCompleted.
	/// </summary>
	public void PlayDailyMissionFinished ()
	{
		AudioSource src = GetFreeAudioSource (offgameSources);
		
		if (src != null)
		{
			src.clip = packDailyMission;
			src.loop = false;
			SoundsManager.Instance.PlaySource (src);
		}	
	}

	public void PlayChangeScreen ()
	{
		AudioSource src = GetFreeAudioSource (offgameSources);

		if (src != null)
		{
			src.clip = changeScreen;
			src.loop = false;
			SoundsManager.Instance.PlaySource (src);
		}
	}

	public void PlayPageCompleted ()
	{
		AudioSource src = GetFreeAudioSource (offgameSources);
		
		if (src != null)
		{
			src.clip = pageCompleted;
			src.loop = false;
			SoundsManager.Instance.PlaySource (src);
		}	
	}

	public void PlayBestMeters ()
	{
		AudioSource src = GetFreeAudioSource (offgameSources);
		
		if (src != null)
		{
			src.clip = bestMeters;
			src.loop = false;
			SoundsManager.Instance.PlaySource (src);
		}		
	}
	
	public void PlayToStick ()
	{
		AudioSource src = GetFreeAudioSource (offgameSources);
		
		if (src != null)
		{
			src.clip = toStick;
			src.loop = false;
			SoundsManager.Instance.PlaySource (src);
		}		
	}
	
	public void PlayIngameMissionDone ()
	{
		AudioSource src = GetFreeAudioSource (offgameSources);
		
		if (src != null)
		{
			src.clip = ingameMissionDone;
			src.loop = false;
			SoundsManager.Instance.PlaySource (src);
		}
	}
	
	public void PlayPageTurn ()
	{
		AudioSource src = GetFreeAudioSource (offgameSources);
		
		if (src != null)
		{
			src.clip = pageTurn;
			src.loop = false;
			SoundsManager.Instance.PlaySource (src);
		}
	}
	
	/// <summary>
	/// Uses the dailyCollect clip.
	/// </summary>
	public void PlayDailyBonusCollect ()
	{
		AudioSource src = GetFreeAudioSource (offgameSources);
		
		if (src != null)
		{
			src.clip = dailyCollect;
			src.loop = false;
			SoundsManager.Instance.PlaySource (src);
		}		
	}
	
	public void PlayAlertDecorations ()
	{
		AudioSource src = GetFreeAudioSource (offgameSources);
		
		if (src != null)
		{
			src.clip = alertDecorations;
			src.loop = false;
			SoundsManager.Instance.PlaySource (src);
		}		
	}

	/// <summary>
	/// Uses the shrinkDecoration clip.
	/// </summary>
	public void PlayShrinkingDecoration ()
	{
		AudioSource src = GetFreeAudioSource (offgameSources);
		
		if (src != null)
		{
			src.clip = shrinkDecoration;
			src.loop = false;
			SoundsManager.Instance.PlaySource (src);
		}
	}

	public void PlayOffgameMusic ()
	{
		// Stops whatever music source SoundsManager holds, in-game music included, before starting
		// the off-game track at full volume.
		SoundsManager.Instance.StopMusicSource ();
		SoundsManager.Instance.musicClip = null;

		offgameMusicSource.clip = offgameMusic;
		SoundsManager.Instance.musicClip = offgameMusic;
		SoundsManager.Instance.PlayMusicSource (offgameMusicSource);
		offgameMusicSource.volume = 1.0f;
	}

	public void StopOffgameMusic ()
	{
		// Stops the current music source without checking its clip and leaves musicClip unchanged.
		SoundsManager.Instance.StopMusicSource ();
	}

	public void PlayReward ()
	{
		// While a looping reward holds its source, further calls do nothing.
		if (rewardSource != null)
		{
			return;
		}

		// If the pool is full, rewardSource stays null and the next call tries again.
		rewardSource = GetFreeAudioSource (offgameSources);

		if (rewardSource != null)
		{
			rewardSource.clip = reward;
			rewardSource.loop = true;
			SoundsManager.Instance.PlaySource (rewardSource);
		}
	}

	public void StopReward ()
	{
		if (null == rewardSource)
		{
			return;
		}

		// Stopping the source returns it to the pool, since a source that is not playing counts as
		// free.
		SoundsManager.Instance.StopSource (rewardSource);
		rewardSource = null;
	}
	
	public void PlayRewardOneShot ()
	{
		// Blocked while a looping reward is active, so the two reward sounds never overlap.
		if (rewardSource != null)
		{
			return;
		}
		
		rewardSource = GetFreeAudioSource (offgameSources);
		
		if (rewardSource != null)
		{
			rewardSource.clip = reward;
			rewardSource.loop = false;
			SoundsManager.Instance.PlaySource (rewardSource);
		}

		// The field is cleared right after starting, so this one-shot is not tracked and
		// StopReward cannot stop it.
		rewardSource = null;
	}

	void Awake ()
	{
		// create several sources to play interface sounds

		for (int i = 0; i < offgameSources.Length; ++i)
		{
			// All pool sources are added to this GameObject with full volume and looping off.
			offgameSources[i] = gameObject.AddComponent<AudioSource> ();
			offgameSources[i].volume = 1.0f;
			offgameSources[i].loop = false;
			offgameSources[i].playOnAwake = false;
		}

		offgameMusicSource = gameObject.AddComponent<AudioSource> ();
		offgameMusicSource.volume = 1.0f;
		offgameMusicSource.loop = true;
		offgameMusicSource.playOnAwake = false;
	}
}
