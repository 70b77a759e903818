// Stands in for the run half of the main scene (built in code, since scenes are not written): the managers,
// the game object with the managers that share it, and the run's world (RunWorld: track, player, puppy, camera).
using System;
using System.Collections.Generic;
using TorroVex;
using UnityEngine;

/// <summary>
/// Static builder for the run half of the scene; Build returns the main game component together
/// with the run world it creates.
/// </summary>
public static class RunScene
{
	/// <summary>
	/// What Build hands back: the StrawberryGame component found on the game object, and the
	/// objects RunWorld.Build made.
	/// </summary>
	public sealed class Objects
	{
		public StrawberryGame game;
		public RunWorld.Objects world;
	}

	/// <summary>Builds the objects inactive, sets what the scene held, then activates them in order (Awake sees the values).</summary>
	public static Objects Build ()
	{
		// Every object that make creates is recorded here in creation order, so the loop at the
		// end can activate them all only after every field below has been set.
		List<GameObject> made = new List<GameObject> ();
		// Creates a named object, switches it off, records it in made and returns SceneKit.With's
		// result; callers read components from that result. RunWorld.Build receives the same
		// delegate, so its objects also wait for the final activation loop.
		Func<string, Type[], GameObject> make = (name, components) =>
		{
			GameObject go = new GameObject (name);
			// Inactive objects do not run Awake on the components added to them, so each script's
			// Awake waits until the loop at the end, when its inspector fields are already filled.
			go.SetActive (false);
			made.Add (go);
			return SceneKit.With (go, components);
		};

		make ("TimeManager", new Type[] { typeof (TimeManager) });
		SceneKit.BlankClips (make ("SoundsManager", new Type[] { typeof (SoundsManager) }).GetComponent<SoundsManager> ());
		make ("SessionsManager", new Type[] { typeof (SessionsManager) });
		make ("Services", new Type[] {
			typeof (StrawberryOmniataManager), typeof (StrawberryAppsFlyerManager), typeof (StrawberryChartboostManager),
			typeof (StrawberryCoinsServiceManager), typeof (StrawberryCloudManager), typeof (GooglePlayServicesManager),
			typeof (StrawberryDailyEventsManager), typeof (RateItManager) });
		// The tag lets other code find this object by tag rather than by reference.
		make ("NorronorAPI", new Type[] { typeof (NorronorAPIManager) }).tag = "NorronorAPI";
		make ("Feats", new Type[] { typeof (StrawberryFeats), typeof (StrawberryMissions), typeof (StrawberryAchievements) });
		make ("DataLoader", new Type[] { typeof (StrawberryDataLoader) });

		GameObject shop = make ("ShopItemsManager", new Type[] { typeof (StrawberryShopItemsManager) });
		StrawberryShopItemsManager shopItems = shop.GetComponent<StrawberryShopItemsManager> ();
		shopItems.allCharsBig = SceneKit.Sprite (shop.transform, "AllCharsBig").transform;
		shopItems.allCharsSmall = SceneKit.Sprite (shop.transform, "AllCharsSmall").transform;

		// The game object, with the managers that hear the OnStartGame it sends to itself.
		GameObject game = make ("StrawberryGame", new Type[] {
			typeof (StrawberryGame), typeof (StrawberryIngameSounds), typeof (BonusesManager), typeof (StrawberryBoostsManager),
			typeof (StrawberryRecipesManager), typeof (StrawberryStickersManager) });
		StrawberryStickersManager stickers = game.GetComponent<StrawberryStickersManager> ();
		stickers.stickerBackground = SceneKit.Prefab ("StickerBackground", typeof (MeshRenderer));
		SceneKit.Child (stickers.stickerBackground.transform, "card_plane_shadow", typeof (MeshRenderer));
		stickers.stickerPlus = SceneKit.Prefab ("StickerPlus");
		SceneKit.Text (stickers.stickerPlus.transform, "card_textfield");
		SceneKit.Sprite (stickers.stickerPlus.transform, "card_rays");
		stickers.stickerMissingMaterial = (Material)Resources.Load ("stickers/missing", typeof (Material));
		stickers.stickerBgBonus = Texture ("stickerBgBonus");
		stickers.stickerBgDecoration = Texture ("stickerBgDecoration");
		stickers.stickerBgSpecial = Texture ("stickerBgSpecial");
		stickers.stickerBgStandard = Texture ("stickerBgStandard");
		// One texture per sticker pack type, sized by the enum's Count member and loaded as
		// stickerPack0 up to stickerPack(Count-1); with a Count of 3 the names are stickerPack0,
		// stickerPack1 and stickerPack2.
		stickers.stickerPackTextures = new Texture[(int)StrawberryStickersManager.StickerPackType.Count];
		for (int i = 0; i < stickers.stickerPackTextures.Length; i++)
		{
			stickers.stickerPackTextures[i] = Texture ("stickerPack" + i);
		}

		StrawberryTutorialManager tutorial = make ("TutorialManager", new Type[] { typeof (StrawberryTutorialManager) }).GetComponent<StrawberryTutorialManager> ();
		tutorial.handPrefab = SceneKit.Prefab ("TutorialHand", typeof (SpriteRenderer));
		tutorial.linePrefab = SceneKit.Prefab ("TutorialLine", typeof (SpriteRenderer));
		tutorial.arrowPrefab = SceneKit.Prefab ("TutorialArrow", typeof (SpriteRenderer));
		tutorial.arrowPrefab.GetComponent<SpriteRenderer> ().sprite = SceneKit.BlankSprite ("TutorialArrow");

		SceneKit.BlankClips (game.GetComponent<StrawberryIngameSounds> ());
		game.GetComponent<BonusesManager> ().butterflyStripesEnd = SceneKit.Prefab ("ButterflyStripes");
		StrawberryBonus.Type[] boostTypes = { StrawberryBonus.Type.DoubleFruits, StrawberryBonus.Type.Butterfly, StrawberryBonus.Type.Rainbow, StrawberryBonus.Type.WateringCan };
		// Four boost entries in the order of boostTypes; each BoostData gets only its type here.
		game.GetComponent<StrawberryBoostsManager> ().boosts = Array.ConvertAll (boostTypes, t => new StrawberryBoostsManager.BoostData { type = t });

		// The shop page turns the light that shines on the items it shows.
		GameObject sceneLight = make ("SceneLight", new Type[0]);
		// The shop page looks up this light by its tag.
		sceneLight.tag = "SceneLight";
		SceneKit.Child (sceneLight.transform, "ShopLight");

		// RunWorld gets the game component and make, so the track, player, puppy and camera stay
		// inactive with everything else until the loop below.
		RunWorld.Objects world = RunWorld.Build (game.GetComponent<StrawberryGame> (), make);

		// Activation follows creation order, so the managers made first run Awake before the game
		// object and the run world.
		foreach (GameObject go in made)
		{
			go.SetActive (true);
		}
		return new Objects { game = game.GetComponent<StrawberryGame> (), world = world };
	}

	/// <summary>
	/// Loads "stickers/" plus name from Resources as a Texture2D; Resources.Load gives null when
	/// nothing is found there.
	/// </summary>
	static Texture Texture (string name)
	{
		return (Texture)Resources.Load ("stickers/" + name, typeof (Texture2D));
	}
}
