using System.Collections.Generic;
using UnityEngine;
using DALTETEC.Core;
using TorroVex.Shop;

/// <summary>
/// The player's coins, fruits per fruit type, best meters and sticker packs per type, kept in
/// EncryptedPlayerPrefs as they change, and in the sync snapshot under the same keys.
/// Packs given with a quantity come from a shop pack and count as bought; they are opened first.
/// </summary>
[AddComponentMenu("TorroVex/Managers/StrawberryPersistentData")]
public class StrawberryPersistentData : Manager<StrawberryPersistentData>
{
	private const string kTotalCoinsKey = "totalCoins";
	private const string kBestMetersKey = "bestMeters";
	private const string kFruitsKey = "fruits_";
	private const string kStickerPacksGivenKey = "stickerPacksGiven_";
	private const string kStickerPacksBoughtKey = "stickerPacksBought_";

	private Dictionary<string, int> values = new Dictionary<string, int> ();

	public static StrawberryPersistentData Instance
	{
		get { return Get (); }
	}

	protected override void Awake ()
	{
		base.Awake ();

		// Every key is read now, so a reload can keep the larger of this run's and the stored value.
		Load (kTotalCoinsKey);
		Load (kBestMetersKey);
		foreach (FruitType fruitType in System.Enum.GetValues (typeof(FruitType)))
		{
			Load (kFruitsKey + (int)fruitType);
		}
		for (int i = 0; i < (int)StrawberryStickersManager.StickerPackType.Count; i++)
		{
			Load (kStickerPacksGivenKey + i);
			Load (kStickerPacksBoughtKey + i);
		}
	}

	private void Load (string key)
	{
		values[key] = EncryptedPlayerPrefs.GetInt (key, 0);
	}

	private void Set (string key, int value)
	{
		values[key] = value;
		EncryptedPlayerPrefs.SetInt (key, value);
	}

	public int GetTotalCoins ()
	{
		return values[kTotalCoinsKey];
	}

	public void SetTotalCoins (int coins)
	{
		Set (kTotalCoinsKey, coins);
	}

	public void IncrementTotalCoins ()
	{
		Set (kTotalCoinsKey, values[kTotalCoinsKey] + 1);
	}

	public int GetFruitQuantity (FruitType fruitType)
	{
		return values[kFruitsKey + (int)fruitType];
	}

	public void SetFruitQuantity (FruitType fruitType, int quantity)
	{
		Set (kFruitsKey + (int)fruitType, quantity);
	}

	public int GetBestMeters ()
	{
		return values[kBestMetersKey];
	}

	/// <summary>Keeps the best: a shorter run leaves it as it is.</summary>
	public void SetBestMeters (int meters)
	{
		if (meters > values[kBestMetersKey])
		{
			Set (kBestMetersKey, meters);
		}
	}

	public int GetStickerPacksCount ()
	{
		int count = 0;
		for (int i = 0; i < (int)StrawberryStickersManager.StickerPackType.Count; i++)
		{
			count += GetStickerPacksCount ((StrawberryStickersManager.StickerPackType)i);
		}
		return count;
	}

	public int GetStickerPacksCount (StrawberryStickersManager.StickerPackType type)
	{
		return values[kStickerPacksGivenKey + (int)type] + values[kStickerPacksBoughtKey + (int)type];
	}

	/// <summary>A free pack (a reward).</summary>
	public void GiveStickerPack (StrawberryStickersManager.StickerPackType type)
	{
		Set (kStickerPacksGivenKey + (int)type, values[kStickerPacksGivenKey + (int)type] + 1);
	}

	/// <summary>Packs from a shop pack (Pack.GiveToPlayer): bought.</summary>
	public void GiveStickerPack (StrawberryStickersManager.StickerPackType type, int quantity)
	{
		Set (kStickerPacksBoughtKey + (int)type, values[kStickerPacksBoughtKey + (int)type] + quantity);
	}

	/// <summary>Whether the next pack of the type to be opened is a bought one.</summary>
	public bool IsStickerPackBought (StrawberryStickersManager.StickerPackType type)
	{
		return values[kStickerPacksBoughtKey + (int)type] > 0;
	}

	public void OnStickerPackOpened (StrawberryStickersManager.StickerPackType type)
	{
		string key = (IsStickerPackBought (type) ? kStickerPacksBoughtKey : kStickerPacksGivenKey) + (int)type;
		if (values[key] > 0)
		{
			Set (key, values[key] - 1);
		}
	}

	/// <summary>Puts every value in the sync snapshot and saves the prefs.</summary>
	public void Save (StreamedPersistentData syncData)
	{
		foreach (KeyValuePair<string, int> entry in values)
		{
			syncData.SetInt (entry.Key, entry.Value);
		}
		EncryptedPlayerPrefs.Save ();
	}

	/// <summary>After a cloud snapshot was written to the prefs: each value keeps the larger of its two.</summary>
	public void ReloadData ()
	{
		foreach (string key in new List<string> (values.Keys))
		{
			Set (key, Mathf.Max (values[key], EncryptedPlayerPrefs.GetInt (key, 0)));
		}
	}
}
