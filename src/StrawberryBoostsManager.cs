/*
 * Holds the player's boost upgrade levels and decides when to offer a boost upgrade after a
 * reward. Each BoostData pairs a boost type with its loaded price and value tables and a
 * zero-based level kept in encrypted prefs, and optionally in sync data. At each game start,
 * OnStartGame counts sessions since the boosts category was last entered. Past a threshold, it
 * loads the last affordable upgradable boost into boostToShowAfterReward, whose counters limit how
 * often the offer is shown.
 */
using UnityEngine;

using DALTETEC.Core;
using SimpleJSON;

[AddComponentMenu("TorroVex/Managers/StrawberryBoostsManager")]
public class StrawberryBoostsManager : Manager<StrawberryBoostsManager>
{
	[System.Serializable]
	public class BoostData
	{
		public StrawberryBonus.Type type;
		protected StrawberryDataLoader.Boost data;
		/// <summary>
		/// Zero-based index into the price and value tables that equals upgradePrices.Length once
		/// fully upgraded, so GetCurrentPrice is valid only while IsUpgradable is true.
		/// GetCurrentValue reads values at that index too, so values needs one entry more than
		/// upgradePrices for the maxed level.
		/// </summary>
		protected int level;

		public string GetName()	
		{
			return data.name;
		}
		
		public string GetLocaleName()
		{
			return StrawberryDataLoader.Instance.GetLocaleString(data.name);
		}
		
		public string GetDescription()	
		{
			return StrawberryDataLoader.Instance.GetLocaleString(data.desc);
		}
		
		public int GetLevel()			
		{
			return level + 1;
		}

		public int GetCurrentPrice()	
		{
			return data.upgradePrices[level];
		}

		public float GetCurrentValue()	
		{
			return data.values[level];
		}
		
		public bool IsUpgradable()
		{
			return level < data.upgradePrices.Length;
		}
		
		/// <summary>
		/// The price is read before the level rises and is subtracted without checking funds, so
		/// callers check affordability first; MaxOutBoost fires on the upgrade that reaches the
		/// last level.
		/// </summary>
		public void Upgrade(ref int currency)
		{
			currency = currency - GetCurrentPrice();
			level++;

			Save();

            StrawberryFeats.Instance.TrackEvent(StrawberryFeats.Event.UpgradeBoost, (int) type);

            if (level == data.upgradePrices.Length)
                StrawberryFeats.Instance.TrackEvent(StrawberryFeats.Event.MaxOutBoost, (int)type);
		}


		public void Load()
		{
			data 	= StrawberryDataLoader.Instance.GetBoost(type);
			level 	= EncryptedPlayerPrefs.GetInt("boost_" + (int)type, 0);
		}

		/// <summary>
		/// Keeps the higher of the in-memory and stored levels. A lower stored level is
		/// overwritten, while a higher one raises this boost and tracks a single UpgradeBoost
		/// event, so going from 1 to 3 counts once.
		/// </summary>
		public void ReloadData()
		{
			int oldLevel = level;
			
			Load();
			if(oldLevel > level)
			{
				level = oldLevel;
				EncryptedPlayerPrefs.SetInt("boost_" + (int)type, level);
			}

            if (level > oldLevel)
            {
                StrawberryFeats.Instance.TrackEvent(StrawberryFeats.Event.UpgradeBoost, (int)type);

                if (level == data.upgradePrices.Length)
                    StrawberryFeats.Instance.TrackEvent(StrawberryFeats.Event.MaxOutBoost, (int)type);
            }
		}

		public void Save(StreamedPersistentData syncData=null)
		{
			EncryptedPlayerPrefs.SetInt("boost_" + (int)type, level);

            if(syncData != null)
                syncData.SetInt("boost_" + (int)type, level);
		}
	}

	/// <summary>
	/// Because this is a struct, its state changes only when methods are called on the field
	/// itself; a copy in a local variable would take the changes instead.
	/// </summary>
	public struct BoostAfterReward
	{
		private StrawberryBoostsManager.BoostData boost;
		private string title;
		private string description;
		private int counter;
		private int shownCounter;
		private int lastShownCounter;

		internal void Reset()
		{
			boost = null;
			title = null;
			description = null;
			counter = 0;
			shownCounter = 0;
			lastShownCounter = 0;
		}
		
		internal void Reset(StrawberryBoostsManager.BoostData _boost, string _description)
		{
			// Repeated offers of the same boost type count up; a different type, or the first
			// offer, starts at 1 and clears the show history.
			if(boost != null && _boost.type == boost.type)
			{
				counter++;
			}
			else
			{
				counter = 1;
				shownCounter = 0;
				lastShownCounter = 0;
			}
			
			boost = _boost;
			title = StrawberryDataLoader.Instance.GetLocaleString("popup_cookenforcing_congratulation" + UnityEngine.Random.Range(1,5));
			description = _description;
		}
		
		public StrawberryBoostsManager.BoostData GetBoost()
		{
			return boost;
		}
		
		public string GetTitle()
		{
			return title;
		}
		
		public string GetDescription()
		{
			return description;
		}
		
		public bool IsValid()
		{
			StrawberryDataLoader dataLoader = StrawberryDataLoader.Instance;
			
			// Valid when the boost was shown fewer than maxCount times and either never shown or
			// shown more than sessionsInBetween offers ago. With sessionsInBetween 2 and a show at
			// counter 3, the offer is valid again at counter 6.
			return boost != null
					&& shownCounter < dataLoader.boostEnforcingData.maxCount
					&& (lastShownCounter == 0 || counter - lastShownCounter > dataLoader.boostEnforcingData.sessionsInBetween);			
		}
		
		public bool IsValidAndBuyable()
		{
			return IsValid() && boost.GetCurrentPrice() <= StrawberryPersistentData.Instance.GetTotalCoins();
		}
		
		public void OnShow()
		{
			shownCounter++;
			lastShownCounter = counter;
		}
		
		public bool HasBeenShown()
		{
			return lastShownCounter == counter;
		}
	}

	public BoostData[] boosts;
	

	[System.NonSerialized]
	public BoostAfterReward boostToShowAfterReward;

	protected const string kSessionsWithoutBoostsKey = "swbo";
	
	public static StrawberryBoostsManager Instance
	{
		get { return Manager<StrawberryBoostsManager>.Get(); }
	}

	public bool CanUpgradeAnyBoost()
	{
		foreach(BoostData boost in boosts)
		{
			if(boost.IsUpgradable())
				return true;
		}
		return false;
	}

	public float GetBoostValue(StrawberryBonus.Type type)
	{
		foreach(BoostData boost in boosts)
		{
			if(boost.type == type)
				return boost.GetCurrentValue();
		}
		return 0.0F;
	}

	public void OnEnterBoostsCategory()
	{
		EncryptedPlayerPrefs.SetInt(kSessionsWithoutBoostsKey, 0);
	}

	public void Save(StreamedPersistentData syncData)
	{
		foreach(BoostData boost in boosts)
			boost.Save(syncData);
	}
	
	public void ReloadData()
	{
		foreach(BoostData boost in boosts)
			boost.ReloadData();
	}

	void Awake()
	{
		base.Awake();

		foreach(BoostData boost in boosts)
			boost.Load();
	}
	
	void OnStartGame()
	{
		StrawberryTutorialManager tutorialManager = Manager<StrawberryTutorialManager>.Get();
		
		if(tutorialManager.cooklabTutorialActive || tutorialManager.stickerTutorialActive)
		{
			boostToShowAfterReward.Reset();
			return;
		}
		
		// This count is reset to 0 by OnEnterBoostsCategory; with sessionsForInactivity 3, offers
		// start at the fourth game start after that.
		int sessionsWithoutBoosts = EncryptedPlayerPrefs.GetInt(kSessionsWithoutBoostsKey, 0) + 1;
		
		EncryptedPlayerPrefs.SetInt(kSessionsWithoutBoostsKey, sessionsWithoutBoosts);
		
		StrawberryDataLoader dataLoader = StrawberryDataLoader.Instance;
		
		bool canShowBoost = false;
		if(sessionsWithoutBoosts > dataLoader.boostEnforcingData.sessionsForInactivity)
		{
			int coins = StrawberryPersistentData.Instance.GetTotalCoins();
			StrawberryBoostsManager.BoostData offer = null;
			
			// There is no break, so the last affordable boost in array order becomes the offer.
			// The offer is reset once, so its counters carry over from the session before.
			foreach(StrawberryBoostsManager.BoostData boost in boosts)
			{
				if(boost.IsUpgradable() && boost.GetCurrentPrice() <= coins)
				{
					offer = boost;
					canShowBoost = true;
				}
			}
			
			if(canShowBoost)
				boostToShowAfterReward.Reset(offer, dataLoader.GetLocaleString("popup_boostenforcing_generic"));
		}
		
		if(!canShowBoost)
		{
			boostToShowAfterReward.Reset();
		}
	}
}
