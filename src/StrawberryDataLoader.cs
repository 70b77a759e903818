using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using DALTETEC.Core;
using DALTETEC.XML;
using TorroVex;
using TorroVex.Shop;
using TorroVex.Stickers;

/// <summary>
/// Reads the game's data from Resources/data (shop items and packs, fruit order, missions, boosts,
/// save-me and puppy numbers, the sticker decks list) and the language tables from Resources/languages.
/// Everything is read in Awake, so managers may read it from their own Awake; the packs given at
/// start are given in Start. Saves the local state and uploads the sync snapshot to the cloud save.
/// </summary>
[AddComponentMenu("TorroVex/Managers/StrawberryDataLoader")]
[RequireComponent(typeof(StrawberryPersistentData))]
public class StrawberryDataLoader : Manager<StrawberryDataLoader>
{
	public class Boost
	{
		public string name;
		public string desc;
		public int[] upgradePrices;
		/// <summary>One value per level: one more than the upgrade prices.</summary>
		public float[] values;
	}

	public class SaveMeData
	{
		public int maxCount;
		public float waitTime;
		/// <summary>The price of each save-me of a run, by its counter.</summary>
		public int[] prices;
	}

	public class BoostEnforcingData
	{
		public int maxCount;
		public int sessionsInBetween;
		public int sessionsForInactivity;
	}

	public class PuppyData
	{
		public float activationDistance;
		public float doublingLength;
	}

	private const string kForcedLangKey = "forcedLang";
	private const string kSyncDataKey = "syncData";
	private const string kCloudFileName = "save";

	/// <summary>The tutorial flags that StrawberryTutorialManager.OnReloadData reads back; set (1) means done.</summary>
	private static readonly string[] tutorialKeys = { "firstTimeTutorial", "cooklabTutorialActive", "ingameTutorialActive", "stickerTutorialActive", "canShowDailyAfterTutorial" };

	public static StrawberryDataLoader Instance
	{
		get { return Get (); }
	}

	public static string CurrentLanguage { get; set; }

	/// <summary>The language the player chose (ForceChangeLanguage), kept across runs; null if none.</summary>
	public static string ForcedLang
	{
		get { return EncryptedPlayerPrefs.GetString (kForcedLangKey, null); }
	}

	public SaveMeData saveMeData;
	public BoostEnforcingData boostEnforcingData;
	public PuppyData puppyData;

	/// <summary>The sticker decks list: one node per deck with its @id, for Deck.Create.</summary>
	public List<XMLNode> decks;

	private List<IShopItem> items = new List<IShopItem> ();
	private Dictionary<string, IShopItem> itemsById = new Dictionary<string, IShopItem> ();
	private Dictionary<string, Pack> packs = new Dictionary<string, Pack> ();
	private Dictionary<StrawberryBonus.Type, Boost> boosts = new Dictionary<StrawberryBonus.Type, Boost> ();
	private Dictionary<string, string> texts = new Dictionary<string, string> ();
	private StreamedPersistentData syncData;

	protected override void Awake ()
	{
		base.Awake ();

		// The last snapshot keeps the values of models not loaded in this run (e.g. decks not opened).
		syncData = new StreamedPersistentData (EncryptedPlayerPrefs.GetString (kSyncDataKey, string.Empty));

		XMLNode shop = Read ("data/shop");
		foreach (XMLNode node in shop.children)
		{
			// Items first: packs look their items up by id.
			if (node.tagName.Equals ("items"))
			{
				foreach (XMLNode itemNode in node.children)
				{
					IShopItem item = ShopItemsFactory.Create (itemNode);
					item.LoadData ();
					items.Add (item);
					itemsById.Add (item.id, item);
				}
			}
		}
		foreach (XMLNode node in shop.children)
		{
			if (node.tagName.Equals ("packs"))
			{
				foreach (XMLNode packNode in node.children)
				{
					Pack pack = Pack.Create (packNode);
					packs.Add (pack.id, pack);
				}
			}
		}
		ShopUtils.LoadFruitsOrder (shop.GetAttributeAsString ("fruitsOrder"));

		StrawberryMissions missions = StrawberryMissions.Instance;
		missions.ReadMissionsXml (Read ("data/missions"));
		missions.Init ();

		foreach (XMLNode node in Read ("data/game").children)
		{
			switch (node.tagName)
			{
			case "boosts":
				foreach (XMLNode boostNode in node.children)
				{
					Boost boost = new Boost ();
					boost.name = boostNode.GetAttributeAsString ("name");
					boost.desc = boostNode.GetAttributeAsString ("desc");
					boost.upgradePrices = ParseInts (boostNode.GetAttributeAsString ("prices"));
					boost.values = System.Array.ConvertAll (boostNode.GetAttributeAsString ("values").Split (','), ParseFloat);
					boosts.Add (ShopUtils.ParseBonusType (boostNode.GetAttributeAsString ("type")), boost);
				}
				break;
			case "boostEnforcing":
				boostEnforcingData = new BoostEnforcingData ();
				boostEnforcingData.maxCount = node.GetAttributeAsInt ("maxCount");
				boostEnforcingData.sessionsInBetween = node.GetAttributeAsInt ("sessionsInBetween");
				boostEnforcingData.sessionsForInactivity = node.GetAttributeAsInt ("sessionsForInactivity");
				break;
			case "saveMe":
				saveMeData = new SaveMeData ();
				saveMeData.maxCount = node.GetAttributeAsInt ("maxCount");
				saveMeData.waitTime = ParseFloat (node.GetAttributeAsString ("waitTime"));
				saveMeData.prices = ParseInts (node.GetAttributeAsString ("prices"));
				break;
			case "puppy":
				puppyData = new PuppyData ();
				puppyData.activationDistance = ParseFloat (node.GetAttributeAsString ("activationDistance"));
				puppyData.doublingLength = ParseFloat (node.GetAttributeAsString ("doublingLength"));
				break;
			}
		}

		decks = Read ("data/decks").children;

		ChangeLanguage (ForcedLang ?? "en");
	}

	private void Start ()
	{
		// The free items of the packs given at start; written at once, so a restart won't give them again.
		foreach (Pack pack in packs.Values)
		{
			if (pack.giveAtStart && System.Array.Exists (pack.items, item => !item.owned))
			{
				pack.GiveToPlayer ();
				SaveLocalData ();
			}
		}
	}

	/// <summary>The root element of the XML text asset at path.</summary>
	public static XMLNode Read (string path)
	{
		TextAsset asset = (TextAsset)Resources.Load (path, typeof(TextAsset));
		return new XMLReader ().read (asset.text).children[0];
	}

	private static float ParseFloat (string text)
	{
		return float.Parse (text, CultureInfo.InvariantCulture);
	}

	private static int[] ParseInts (string text)
	{
		return System.Array.ConvertAll (text.Split (','), int.Parse);
	}

	public IShopItem GetItemFromId (string id)
	{
		IShopItem item;
		itemsById.TryGetValue (id, out item);
		return item;
	}

	public Dress GetDressFromId (string id)
	{
		return GetItemFromId (id) as Dress;
	}

	public IShopItem GetItemFromFruitype (FruitType fruitType, ItemType type)
	{
		return items.Find (item => item.fruitType == fruitType && item.type == type);
	}

	/// <summary>The fruit's items of the type, in the data's order.</summary>
	public List<IShopItem> GetItemsFromFruitype (FruitType fruitType, ItemType type)
	{
		return items.FindAll (item => item.fruitType == fruitType && item.type == type);
	}

	public Pack GetPack (string id)
	{
		Pack pack;
		packs.TryGetValue (id, out pack);
		return pack;
	}

	/// <summary>True while a dress is not owned yet and its fruit is not coming soon.</summary>
	public bool CanBuyAnyDress ()
	{
		foreach (IShopItem item in items)
		{
			if (item.type == ItemType.Dress && !item.owned)
			{
				UnlockFruit unlockFruit = GetItemFromFruitype (item.fruitType, ItemType.UnlockFruit) as UnlockFruit;
				if (unlockFruit == null || !unlockFruit.comingSoon)
				{
					return true;
				}
			}
		}
		return false;
	}

	public Boost GetBoost (StrawberryBonus.Type type)
	{
		Boost boost;
		boosts.TryGetValue (type, out boost);
		return boost;
	}

	/// <summary>The text of the key in the current language; "" when the language lacks it.</summary>
	public string GetLocaleString (string key)
	{
		string text;
		return key != null && texts.TryGetValue (key, out text) ? text : string.Empty;
	}

	/// <summary>Loads the table of the language (Resources/languages/code); English when there is none.</summary>
	public void ChangeLanguage (string language)
	{
		if (Resources.Load ("languages/" + language, typeof(TextAsset)) == null)
		{
			language = "en";
		}
		texts.Clear ();
		foreach (XMLNode node in Read ("languages/" + language).children)
		{
			texts[node.GetAttributeAsString ("key")] = node.GetAttributeAsString ("value");
		}
		CurrentLanguage = language;
	}

	/// <summary>The player's own choice: kept as ForcedLang for the next runs.</summary>
	public void ForceChangeLanguage (string language)
	{
		EncryptedPlayerPrefs.SetString (kForcedLangKey, language);
		EncryptedPlayerPrefs.Save ();
		ChangeLanguage (language);
	}

	public string GetLocaleCode ()
	{
		return CurrentLanguage;
	}

	public StreamedPersistentData GetSyncData ()
	{
		return syncData;
	}

	/// <summary>Writes the local state and uploads the sync snapshot once the cloud save has been read and any restore of it applied.</summary>
	public void SaveData ()
	{
		SaveLocalData ();

		GooglePlayServicesManager services = GooglePlayServicesManager.Instance;
		if (services.IsLoggedIn && StrawberryCloudManager.Instance.CloudRequestDone && PlayerPrefs.GetString ("__sync__", string.Empty).Length == 0)
		{
			services.SaveOnSavedGames_UseUnmerged (kCloudFileName, Encoding.ASCII.GetBytes (syncData.ToString ()), delegate (bool success) {
				Debug.Log ("Cloud save uploaded: " + success);
			});
		}
	}

	private void SaveLocalData ()
	{
		foreach (IShopItem item in items)
		{
			item.SaveData (syncData);
		}
		foreach (Pack pack in packs.Values)
		{
			if (!pack.giveAtStart && pack.owned)
			{
				syncData.SetInt ("pack_" + pack.id + "_owned", 1);
			}
		}
		StrawberryBoostsManager.Instance.Save (syncData);
		foreach (Deck deck in GetDecks ())
		{
			deck.SaveData (syncData);
		}
		foreach (string key in tutorialKeys)
		{
			if (EncryptedPlayerPrefs.GetInt (key, 0) > 0)
			{
				syncData.SetInt (key, 1);
			}
		}
		StrawberryPersistentData.Instance.Save (syncData);
		StrawberryAchievements.Instance.SaveProgress ();
		EncryptedPlayerPrefs.SetString (kSyncDataKey, syncData.ToString ());
		EncryptedPlayerPrefs.Save ();
	}

	/// <summary>
	/// Going to the background or quitting saves the local state: what changed since the last SaveData (the
	/// sticker book's decorations, achievement progress) would otherwise be lost with the app.
	/// </summary>
	void OnApplicationPause (bool paused)
	{
		if (paused)
		{
			SaveLocalData ();
		}
	}

	void OnApplicationQuit ()
	{
		SaveLocalData ();
	}

	/// <summary>
	/// Applies a cloud snapshot (StreamedPersistentData text): its values are written to the local prefs,
	/// then every model reloads them keeping what it owned (ownership, levels and amounts only grow).
	/// </summary>
	public void ReloadData (string data)
	{
		new StreamedPersistentData (data).WriteTo (new EncryptedPersistentData ());
		syncData = new StreamedPersistentData (syncData.ToString () + data);

		foreach (IShopItem item in items)
		{
			item.ReloadData ();
		}
		StrawberryPersistentData.Instance.ReloadData ();
		StrawberryBoostsManager.Instance.ReloadData ();
		foreach (Deck deck in GetDecks ())
		{
			deck.ReloadData ();
		}
		Manager<StrawberryTutorialManager>.Get ().OnReloadData ();

		SaveLocalData ();
	}

	private List<Deck> GetDecks ()
	{
		List<Deck> allDecks = new List<Deck> ();
		StrawberryStickersManager.Instance.GetAllDecks (allDecks);
		return allDecks;
	}
}
