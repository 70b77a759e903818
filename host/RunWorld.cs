// Stands in for the run's world in the main scene and for its prefabs (built in code, since scenes and prefabs are
// not written): the track with its world of pooled prefabs, its environments and block set, the player with her
// dress, the puppy, the game camera, and the wardrobe of shop items that the player and the puppy put on.
using System;
using DALTETEC.Neverending;
using TorroVex;
using TorroVex.Shop;
using UnityEngine;
using Evade = StrawberryCharacter.Evade;
using Flags = TorroVex.StrawberryBlockFlags;

/// <summary>
/// Build is the one entry point: it makes the world's root objects through the given make function
/// and wires them to the game, while the private helpers below build prefabs that are never active
/// themselves.
/// </summary>
public static class RunWorld
{
	/// <summary>
	/// Masks elsewhere are built as 1 &lt;&lt; layer: the ground is 1 &lt;&lt; 8 = 256, given to
	/// the ground boxes, the character, the bonuses' shadows and the track's butterflies; the
	/// obstacles are 1 &lt;&lt; 9 = 512, used by the obstacle colliders and the player's
	/// obstaclesMask.
	/// </summary>
	public const int GroundLayer = 8, ObstacleLayer = 9, PlayerLayer = 10;
	/// <summary>
	/// Each block ends here: its only exit is at z = 20 and its ground box is 20 long, centred at z
	/// = 10. The air fruits and the extra boost fruits also stop before this length.
	/// </summary>
	public const float BlockLength = 20f;
	/// <summary>Where the tutorial block's obstacles stand; its prompts come at 9.5 (7.5) and freeze 3.5 later.</summary>
	const float TutorialObstacleZ = 16f;

	/// <summary>
	/// Every value of the enum: one environment object is made per value, and every block is
	/// allowed in all of them.
	/// </summary>
	static readonly StrawberryEnv[] allEnvs = (StrawberryEnv[])Enum.GetValues (typeof (StrawberryEnv));

	public sealed class Objects
	{
		public StrawberryTrack track;
	}

	/// <summary>The world's root objects, made (inactive) by make; the track, player and camera take the game's start, the track and player its quit.</summary>
	public static Objects Build (StrawberryGame game, Func<string, Type[], GameObject> make)
	{
		// The wardrobe root is made first, so the shop items exist under "ShopItems" before the
		// player gets her own dress copy below.
		Wardrobe (make ("ShopItems", new Type[0]).transform);
		make ("BonusesGfxManager", new Type[] { typeof (BonusesGfxManager) });

		GameObject p = make ("Player", new Type[] { typeof (Rigidbody), typeof (CapsuleCollider), typeof (StrawberryPlayer), typeof (StrawberryInputDetector) });
		p.tag = "Player";
		p.layer = PlayerLayer;
		// She starts 5 m along the track; the puppy stands 1 m behind her and 0.6 m to the side.
		p.transform.position = new Vector3 (0f, 0f, 5f);
		p.GetComponent<Rigidbody> ().useGravity = false;
		CapsuleCollider capsule = p.GetComponent<CapsuleCollider> ();
		// A 1.6 m capsule centred 0.8 m up runs from y = 0 to 1.6, so her feet are at the object's
		// origin on top of the ground boxes.
		capsule.height = 1.6f;
		capsule.radius = 0.35f;
		capsule.center = new Vector3 (0f, 0.8f, 0f);
		StrawberryPlayer player = p.GetComponent<StrawberryPlayer> ();
		player.obstaclesMask = 1 << ObstacleLayer;
		player.shadow = SceneKit.Make (p.transform, "Shadow", Vector3.zero).transform;
		// The ground mask is set on the StrawberryCharacter found on the player object, the same
		// component whose linearVelocity later gives the spring flower its speed.
		p.GetComponent<StrawberryCharacter> ().groundMask = 1 << GroundLayer;
		// The player wears her own copy of dress_strawberry; Wardrobe makes another under
		// ShopItems.
		Dress (p.transform, "dress_strawberry", FruitType.Strawberry);

		GameObject pup = make ("Puppy", new Type[] { typeof (Rigidbody), typeof (SphereCollider), typeof (StrawberryPuppy) });
		pup.tag = "Puppy";
		pup.transform.position = new Vector3 (0.6f, 0f, 4f);
		// The puppy is moved by code, not by physics: its rigidbody is kinematic and its sphere is
		// a trigger, so it never blocks the player.
		pup.GetComponent<Rigidbody> ().isKinematic = true;
		SphereCollider pupCollider = pup.GetComponent<SphereCollider> ();
		pupCollider.isTrigger = true;
		pupCollider.radius = 0.5f;
		// A sphere of radius 0.5 centred 0.5 m up rests on the puppy's origin, like the player's
		// capsule.
		pupCollider.center = new Vector3 (0f, 0.5f, 0f);
		pup.GetComponent<AudioSource> ().clip = SceneKit.BlankClip ("bark");
		player.puppy = pup.GetComponent<StrawberryPuppy> ();

		GameObject cam = make ("GameCamera", new Type[] { typeof (Camera), typeof (StrawberryCamera), typeof (CameraDustEffect) });
		StrawberryCamera playerCamera = cam.GetComponent<StrawberryCamera> ();
		playerCamera.player = player;
		// The dusts are kept in this order, Pollen then Snow; Environment gives SnowyPlains
		// dustType 1 and every other environment dustType 0.
		cam.GetComponent<CameraDustEffect> ().dusts = new ParticleSystem[] { SceneKit.Particles (cam.transform, "Pollen"), SceneKit.Particles (cam.transform, "Snow") };
		game.player = player;
		game.playerCamera = playerCamera;

		GameObject t = make ("Track", new Type[] { typeof (StrawberryTrack) });
		StrawberryTrack track = t.GetComponent<StrawberryTrack> ();
		track.player = player;
		// With 20 m blocks, 60 m ahead of the player is three whole blocks plus at most one partly
		// built, matching Set's four blocks.
		track.trackLenght = 60f;
		track.butterfliesGround = 1 << GroundLayer;
		// linearVelocity is read once, at build time, so the spring flower's coins are laid out
		// for the starting speed.
		track.worlds = new StrawberryWorldData[] { World (t.transform, p.GetComponent<StrawberryCharacter> ().linearVelocity) };
		track.environments = Array.ConvertAll (allEnvs, env => Environment (t.transform, env));
		track.blocks = new StrawberryBlocksSet[] { Set (t.transform) };
		// A single timed bonus: one of the three boost flags, never in FromTree, with showTimeMin
		// 20, showTimeMax 30 and maxCount 6.
		track.timedBonuses = new StrawberryTrack.TimedBonus[] { new StrawberryTrack.TimedBonus {
			bonusFlags = new Flags[] { Flags.BonusButterfly, Flags.BonusRainbow, Flags.BonusWateringCan },
			invalidEnvironments = new StrawberryEnv[] { StrawberryEnv.FromTree }, showTimeMin = 20f, showTimeMax = 30f, maxCount = 6 } };
		GameObject best = SceneKit.Make (t.transform, "BestMeters", Vector3.zero, typeof (StrawberryBestMeters), typeof (BoxCollider));
		// The best-meters trigger is 6 wide, like the ground, and 4 high, spanning y 0 to 4 around
		// its centre 2 m up.
		Box (best, new Vector3 (0f, 2f, 0f), new Vector3 (6f, 4f, 0.5f), true);
		track.bestMetersGraphics = best.transform;
		track.bestMetersFx = SceneKit.Particles (t.transform, "BestMetersFx");
		track.bestMetersFx.transform.localPosition = new Vector3 (0f, 2f, 0f);
		track.onEnvChanged.AddTarget (game.gameObject, "Track_OnEnvChanged");

		// All three objects get StartGame, but only the track and the player get QuitGame; the
		// camera has no quit handler.
		foreach (GameObject target in new GameObject[] { t, p, cam })
		{
			game.onStartGame.AddTarget (target, "StartGame");
		}
		game.onQuitGame.AddTarget (t, "QuitGame");
		game.onQuitGame.AddTarget (p, "QuitGame");
		return new Objects { track = track };
	}

	// --------------------------------------------------------------------
	// the world's pooled prefabs and the environments
	// --------------------------------------------------------------------

	static StrawberryWorldData World (Transform track, float runSpeed)
	{
		StrawberryWorldData world = SceneKit.Make (track, "World", Vector3.zero, typeof (StrawberryWorldData)).GetComponent<StrawberryWorldData> ();
		// Coins get the largest pool (32), fruits 16, every other bonus look and the two obstacle
		// looks 1 to 4; Fx gives each effect 4.
		world.pools = new StrawberryWorldData.PoolEntry[] {
			BonusGfx (StrawberryObjects.BonusFruit, 16), BonusGfx (StrawberryObjects.BonusCoin, 32),
			BonusGfx (StrawberryObjects.BonusDoubleFruits, 1), BonusGfx (StrawberryObjects.BonusButterfly, 1),
			BonusGfx (StrawberryObjects.BonusRainbow, 1), BonusGfx (StrawberryObjects.BonusWateringCan, 1),
			BonusGfx (StrawberryObjects.BonusStickerPack, 1),
			Pool (StrawberryObjects.ObstacleFlowerAnim, 4, SceneKit.Prefab ("ObstacleFlowerAnim", typeof (MeshRenderer))),
			Pool (StrawberryObjects.ObstacleJumpOn, 2, SceneKit.Prefab ("ObstacleJumpOn", typeof (MeshRenderer))),
			Fx (StrawberryObjects.FxBonusTaken), Fx (StrawberryObjects.FxDoubleBonus), Fx (StrawberryObjects.FxBonusPackTaken),
			Pool (StrawberryObjects.Butterflies, 2, SceneKit.Prefab ("Butterflies", typeof (StrawberryButterflies), typeof (MeshRenderer))),
			Pool (StrawberryObjects.BigButterfly, 1, BigButterfly ()),
			Pool (StrawberryObjects.RainbowBridge, 1, SceneKit.Prefab ("RainbowBridge", typeof (StrawberryRainbowBridge), typeof (MeshRenderer))),
			Pool (StrawberryObjects.SpringFlower, 1, SpringFlower (runSpeed)) };
		return world;
	}

	static StrawberryWorldData.PoolEntry Pool (StrawberryObjects id, int count, GameObject prefab)
	{
		// The pool object is added only when the prefab lacks one, so each prototype carries a
		// single StrawberryPoolObject.
		StrawberryPoolObject po = prefab.GetComponent<StrawberryPoolObject> () ?? prefab.AddComponent<StrawberryPoolObject> ();
		return new StrawberryWorldData.PoolEntry { id = id, prototype = po, count = count };
	}

	/// <summary>The visible part of a bonus: it floats, doubles, pops and flies up (with its sounds and doubling burst).</summary>
	static StrawberryWorldData.PoolEntry BonusGfx (StrawberryObjects id, int count)
	{
		// The prefab is named after the id, e.g. "BonusCoin"; Bonus names its placeholder's type
		// the same way, "Bonus" + type, so placed bonuses find these pools.
		GameObject prefab = SceneKit.Prefab (id.ToString (), typeof (StrawberryBonusGfx), typeof (StrawberryBonusSounds), typeof (StrawberryBonusFx), typeof (MeshRenderer));
		prefab.GetComponent<StrawberryBonusGfx> ().fxColor = Color.white;
		// Each sound field left empty gets a blank clip named after the field.
		SceneKit.BlankClips (prefab.GetComponent<StrawberryBonusSounds> ());
		return Pool (id, count, prefab);
	}

	static StrawberryWorldData.PoolEntry Fx (StrawberryObjects id)
	{
		GameObject prefab = SceneKit.Prefab (id.ToString (), typeof (ParticleSystem), typeof (ParticleSystemRenderer), typeof (StrawberryPooledFx));
		return Pool (id, 4, prefab);
	}

	/// <summary>The butterfly the player rides: Start (shows itself, takes her on), Loop, and End once she jumps off.</summary>
	static GameObject BigButterfly ()
	{
		GameObject prefab = SceneKit.Prefab ("BigButterfly", typeof (Animator), typeof (StrawberryBigButterfly));
		prefab.GetComponent<AudioSource> ().clip = SceneKit.BlankClip ("bigButterfly");
		SceneKit.Make (prefab.transform, "Model", Vector3.zero, typeof (MeshRenderer));
		Animator animator = prefab.GetComponent<Animator> ();
		// The 1 s Start clip shows the butterfly at 0.2 s and takes the player on at 0.6 s, then
		// passes to Loop.
		AnimationClip start = SceneKit.Clip ("Start", 1f, WrapMode.Once);
		start.AddEvent (new AnimationEvent { time = 0.2f, functionName = "ShowGraphicsEvent" });
		start.AddEvent (new AnimationEvent { time = 0.6f, functionName = "PlayerJumpsOnButterflyEvent" });
		animator.AddState ("Base Layer.Start", start, "Base Layer.Loop");
		animator.AddState ("Base Layer.Loop", SceneKit.Clip ("Loop", 1f, WrapMode.Loop));
		animator.AddState ("Base Layer.End", SceneKit.Clip ("End", 1f, WrapMode.ClampForever));
		// PlayerJumpsOffTrigger leads to End from Start as well as from Loop, so jumping off
		// during the take-off still ends the ride; End clamps on its last frame.
		animator.AddTransition ("Base Layer.Start", "PlayerJumpsOffTrigger", "Base Layer.End");
		animator.AddTransition ("Base Layer.Loop", "PlayerJumpsOffTrigger", "Base Layer.End");
		return prefab;
	}

	/// <summary>
	/// The watering can's spring flower: a coin every 2 m of its throw, each where the player passes on the
	/// throw's height curve at the run's starting speed; it pops up while she is still 2 m away.
	/// </summary>
	static GameObject SpringFlower (float speed)
	{
		GameObject prefab = SceneKit.Prefab ("SpringFlower", typeof (StrawberrySpringFlower), typeof (MeshRenderer));
		StrawberrySpringFlower flower = prefab.GetComponent<StrawberrySpringFlower> ();
		// Coins run from 3 m to 1 m short of the throw's length, every 2 m. If speed were 10 and
		// duration 1.5, the throw is 15 m and coins sit at 3, 5, 7, 9, 11 and 13; a throw of 4 m
		// or less gets none.
		for (float z = 3f; z < speed * flower.duration - 1f; z += 2f)
		{
			// u is the share of the throw done on reaching z, from 0 at the start to 1 at its end:
			// with the numbers above, z = 3 gives u = 0.2.
			float u = z / speed / flower.duration;
			// The height 4·h·u(1−u) is 0 at both ends and peaks at h mid-throw, lifted 0.5 to the
			// ground coins' height. At u = 0.2 that is 0.64·h + 0.5.
			GameObject coin = SceneKit.Make (prefab.transform, "Coin", new Vector3 (0f, 4f * flower.height * u * (1f - u) + 0.5f, z), typeof (SpringFlowerCoin));
			coin.GetComponent<SphereCollider> ().isTrigger = true;
			// A coin at z shows (z − 2) / speed seconds in, when she is 2 m short of it: z = 3 at
			// speed 10 gives 0.1 s.
			coin.GetComponent<SpringFlowerCoin> ().timeOffset = (z - 2f) / speed;
		}
		return prefab;
	}

	static StrawberryEnvData Environment (Transform track, StrawberryEnv env)
	{
		// Each environment object is named after its enum value, as are its ambience clip and its
		// two junction prefabs.
		StrawberryEnvData data = SceneKit.Make (track, env.ToString (), Vector3.zero, typeof (StrawberryEnvData)).GetComponent<StrawberryEnvData> ();
		data.id = env;
		data.ambience = SceneKit.BlankClip ("ambience" + env);
		data.dustType = StrawberryEnv.SnowyPlains == env ? 1 : 0;
		data.junctionBegin = SceneKit.Prefab ("JunctionBegin" + env, typeof (MeshRenderer));
		data.junctionEnd = SceneKit.Prefab ("JunctionEnd" + env, typeof (MeshRenderer));
		return data;
	}

	// --------------------------------------------------------------------
	// the blocks
	// --------------------------------------------------------------------

	/// <summary>
	/// The set's blocks and its tutorial block, built 60 to 80 m ahead of the player (trackLenght), that is at
	/// most four blocks. A block holds at most 2 fruits and 4 coins on the ground, so the queue through which the
	/// track doubles them (the double-fruits boost, the puppy's bark) keeps to its first 32 entries.
	/// </summary>
	static StrawberryBlocksSet Set (Transform track)
	{
		StrawberryBlocksSet set = SceneKit.Make (track, "Blocks", Vector3.zero, typeof (StrawberryBlocksSet)).GetComponent<StrawberryBlocksSet> ();

		// Layer indices here are Base 0, AirBonuses 1, then the given layers from 2. Meadow's
		// configurations both use mask 1 | 4 = 5, Base and Fruits without the air fruits; the
		// second also carries LEVEL_1.
		StrawberryBlock meadow = Block ("Meadow", 0, "Fruits");
		// Coins at z 4, 8, 12 and 16 in the centre lane: the four ground coins a block may hold.
		Coins (meadow, "Base", 1, 4f, 16f, 4f);
		Bonus (meadow, "Fruits", StrawberryBonus.Type.Fruit, new Vector3 (Lane (0), 0.5f, 10f));
		Bonus (meadow, "Fruits", StrawberryBonus.Type.Fruit, new Vector3 (Lane (2), 0.5f, 10f));
		Configure (meadow, Conf (0, 0, 2), Conf ((int)Flags.LEVEL_1, 0, 2));

		StrawberryBlock hurdle = Block ("Hurdle", 0, "Hurdle");
		Coins (hurdle, "Base", 1, 2f, 8f, 2f);
		// Hurdles across all three lanes at z 12, with coins at z 2, 4, 6 and 8 before them.
		Hurdle (hurdle, "Hurdle", 12f, 0, 1, 2);
		Configure (hurdle, Conf ((int)(Flags.ObstacleOnLeft | Flags.ObstacleOnCenter | Flags.ObstacleOnRight), 0, 2));

		StrawberryBlock wall = Block ("Wall", 0, "Wall");
		// Two coins a side lane, at z 4 and 12, around the centre wall at z 12.
		Coins (wall, "Base", 0, 4f, 12f, 8f);
		Coins (wall, "Base", 2, 4f, 12f, 8f);
		Wall (wall, "Wall", 12f, 1);
		Configure (wall, Conf ((int)Flags.ObstacleOnCenter, 0, 2));

		// Bar is the only block with a minDifficulty above 0.
		StrawberryBlock bar = Block ("Bar", 10, "Bar");
		Coins (bar, "Base", 1, 4f, 16f, 4f);
		Bar (bar, "Bar", 12f);
		Configure (bar, Conf ((int)(Flags.ObstacleOnLeft | Flags.ObstacleOnCenter | Flags.ObstacleOnRight), 0, 2));

		StrawberryBlock garden = Block ("Garden", 0, "Garden");
		Coins (garden, "Base", 2, 4f, 16f, 4f);
		GameObject mushroom = Obstacle (garden, "Garden", "Mushroom", new Vector3 (Lane (1), 0f, 10f), new Vector3 (1.2f, 0.6f, 1.2f), Evade.Up, Evade.Left, Evade.Right);
		// Child 0 is the Collider and child 1 the Look, in the order Obstacle makes them: the
		// mushroom script goes on the collider and its look becomes the jump-on obstacle instead
		// of the flower.
		mushroom.transform.GetChild (0).gameObject.AddComponent<StrawberryMushroom> ();
		mushroom.transform.GetChild (1).GetComponent<StrawberryPlaceholder> ().type = StrawberryObjects.ObstacleJumpOn;
		GameObject plant = SceneKit.Make (garden.transform.FindChild ("Garden"), "SlidePlant", new Vector3 (Lane (0), 0f, 6f), typeof (BoxCollider), typeof (StrawberrySlidePlant));
		// The trigger box, centred 4 m ahead of the plant and 8 m long, covers z 6 to 14 of the
		// block in the left lane, 2 m high; the jump point is 7 m in.
		Box (plant, new Vector3 (0f, 1f, 4f), new Vector3 (1.2f, 2f, 8f), true);
		plant.GetComponent<StrawberrySlidePlant> ().jumpPoint = SceneKit.Make (plant.transform, "JumpPoint", new Vector3 (0f, 0f, 7f)).transform;
		Configure (garden, Conf ((int)Flags.ObstacleOnCenter, 0, 2));

		StrawberryBonus.Type[] boostTypes = { StrawberryBonus.Type.Butterfly, StrawberryBonus.Type.Rainbow, StrawberryBonus.Type.WateringCan, StrawberryBonus.Type.DoubleFruits, StrawberryBonus.Type.StickerPack };
		// This array is parallel to boostTypes: boost i lives in the layer named after its type,
		// index 2 + i. For DoubleFruits (i = 3) the mask is 1 | 1 << 5 = 33, with flag BonusX2;
		// the sticker pack also needs LEVEL_6.
		int[] boostFlags = { (int)Flags.BonusButterfly, (int)Flags.BonusRainbow, (int)Flags.BonusWateringCan, (int)Flags.BonusX2, (int)(Flags.LEVEL_6 | Flags.BonusStickerPack) };
		StrawberryBlock boosts = Block ("Boosts", 0, Array.ConvertAll (boostTypes, type => type.ToString ()));
		Coins (boosts, "Base", 0, 4f, 12f, 8f);
		Coins (boosts, "Base", 2, 4f, 12f, 8f);
		NeverendingBlockConfiguration[] boostConfs = new NeverendingBlockConfiguration[boostTypes.Length];
		for (int i = 0; i < boostTypes.Length; i++)
		{
			Bonus (boosts, boostTypes[i].ToString (), boostTypes[i], new Vector3 (Lane (1), 0.5f, 10f));
			boostConfs[i] = Conf (boostFlags[i], 0, 2 + i);
		}
		// Fruits at z 14 and 18, in the DoubleFruits layer only, so just that configuration shows
		// them: two fruits, within the block's ground limit.
		for (float z = 14f; z < BlockLength; z += 4f)
		{
			Bonus (boosts, "DoubleFruits", StrawberryBonus.Type.Fruit, new Vector3 (Lane (1), 0.5f, z));
		}
		Configure (boosts, boostConfs);

		// The tutorial: a plain start, then the obstacle of each of the eight prompted swipes (up, up, down, down,
		// right, left, left, right), each in its own configuration.
		StrawberryBlock tutorial = Block ("Tutorial", 0, "Hurdle", "Bar", "WallLeftCenter", "WallRight", "WallCenterRight", "WallLeft");
		Coins (tutorial, "Base", 1, 4f, 16f, 4f);
		// Every tutorial obstacle stands at the same z, each in its own layer: Hurdle 2, Bar 3,
		// WallLeftCenter 4, WallRight 5, WallCenterRight 6, WallLeft 7.
		Hurdle (tutorial, "Hurdle", TutorialObstacleZ, 0, 1, 2);
		Bar (tutorial, "Bar", TutorialObstacleZ);
		Wall (tutorial, "WallLeftCenter", TutorialObstacleZ, 0, 1);
		Wall (tutorial, "WallRight", TutorialObstacleZ, 2);
		Wall (tutorial, "WallCenterRight", TutorialObstacleZ, 1, 2);
		Wall (tutorial, "WallLeft", TutorialObstacleZ, 0);
		// Configuration 0 is Base alone (mask 1); configuration i adds layer i + 1, so 1 is the
		// hurdle, 2 the bar and 3 to 6 the four walls in the order above.
		NeverendingBlockConfiguration[] tutorialConfs = new NeverendingBlockConfiguration[7];
		tutorialConfs[0] = Conf (0, 0);
		for (int i = 1; i < tutorialConfs.Length; i++)
		{
			tutorialConfs[i] = Conf (0, i + 1);
		}
		Configure (tutorial, tutorialConfs);
		// Ten entries with values 0 to 6, as many as the configurations: plain, hurdle twice, bar
		// twice, the four walls, plain again.
		tutorial.GetComponent<StrawberryBlockData> ().tutorialLayers = new int[] { 0, 1, 1, 2, 2, 3, 4, 5, 6, 0 };

		// The tutorial block is kept out of the regular list and held separately.
		set.blocks = new StrawberryBlock[] { meadow, hurdle, wall, bar, garden, boosts };
		set.tutorialBlock = tutorial;
		return set;
	}

	/// <summary>
	/// A block prefab BlockLength long on a ground box, with the layers "Base", "AirBonuses" (fruits at the
	/// butterfly's height in every lane) and the given ones, from minDifficulty, in every environment.
	/// </summary>
	static StrawberryBlock Block (string name, int minDifficulty, params string[] layers)
	{
		GameObject go = SceneKit.Prefab (name, typeof (StrawberryBlock), typeof (StrawberryBlockData));
		StrawberryBlock block = go.GetComponent<StrawberryBlock> ();
		// One exit at the block's far end, so the next block joins 20 m on.
		block.exits = new Transform[] { SceneKit.Make (go.transform, "Exit", new Vector3 (0f, 0f, BlockLength)).transform };
		GameObject ground = SceneKit.Make (go.transform, "Ground", Vector3.zero, typeof (BoxCollider));
		ground.layer = GroundLayer;
		// The solid ground box is 6 wide and 1 deep with its top at y = 0, spanning z 0 to 20.
		Box (ground, new Vector3 (0f, -0.5f, BlockLength * 0.5f), new Vector3 (6f, 1f, BlockLength), false);

		StrawberryBlockData data = go.GetComponent<StrawberryBlockData> ();
		// The same index is each layer object's blockLayer and its bit in the configurations'
		// masks, so Base is always bit 0 and AirBonuses bit 1.
		data.layers = new string[layers.Length + 2];
		data.layers[0] = "Base";
		data.layers[1] = "AirBonuses";
		layers.CopyTo (data.layers, 2);
		data.environments = allEnvs;
		data.minDifficulty = minDifficulty;
		for (int i = 0; i < data.layers.Length; i++)
		{
			SceneKit.Make (go.transform, data.layers[i], Vector3.zero, typeof (StrawberryBlockObject)).GetComponent<StrawberryBlockObject> ().blockLayer = i;
		}
		// Air fruits at z 3, 7, 11, 15 and 19 in each of the three lanes, 15 in all, 4 m up.
		for (float z = 3f; z < BlockLength; z += 4f)
		{
			for (int lane = 0; lane < 3; lane++)
			{
				Bonus (block, "AirBonuses", StrawberryBonus.Type.Fruit, new Vector3 (Lane (lane), 4f, z));
			}
		}
		return block;
	}

	static NeverendingBlockConfiguration Conf (int flags, params int[] layers)
	{
		int mask = 0;
		foreach (int layer in layers)
		{
			// Each listed layer sets its bit: Conf (0, 0, 2) gives 1 | 4 = 5; with no layers the
			// mask is 0.
			mask |= 1 << layer;
		}
		return new NeverendingBlockConfiguration { flags = flags, layers = mask };
	}

	static void Configure (StrawberryBlock block, params NeverendingBlockConfiguration[] configurations)
	{
		block.GetComponent<StrawberryBlockData> ().configurations = configurations;
	}

	static float Lane (int lane)
	{
		// lane is an index, 0 to 2, into the character's lateral positions.
		return StrawberryCharacter.lainTrasversals[lane];
	}

	static void Coins (StrawberryBlock block, string layer, int lane, float from, float to, float step)
	{
		// The end is inclusive: from 4 to 16 by 4 gives four coins, at 4, 8, 12 and 16.
		for (float z = from; z <= to; z += step)
		{
			Bonus (block, layer, StrawberryBonus.Type.Coin, new Vector3 (Lane (lane), 0.5f, z));
		}
	}

	/// <summary>A bonus placeholder: a trigger sphere with the bonus and its shadow; its pooled look is of its type.</summary>
	static void Bonus (StrawberryBlock block, string layer, StrawberryBonus.Type type, Vector3 position)
	{
		// layer must be one of the names Block gave the block, since the bonus is placed under
		// that child.
		GameObject go = SceneKit.Make (block.transform.FindChild (layer), type.ToString (), position, typeof (StrawberryBonus));
		StrawberryBonus bonus = go.GetComponent<StrawberryBonus> ();
		bonus.type = type;
		bonus.shadowGround = 1 << GroundLayer;
		bonus.shadow = SceneKit.Make (go.transform, "Shadow", Vector3.zero).transform;
		SphereCollider sphere = go.GetComponent<SphereCollider> ();
		sphere.isTrigger = true;
		sphere.radius = 0.5f;
		// The pooled look is parsed from the type's name: Coin gives BonusCoin, StickerPack gives
		// BonusStickerPack, each with a pool in World.
		go.GetComponent<StrawberryPlaceholder> ().type = (StrawberryObjects)Enum.Parse (typeof (StrawberryObjects), "Bonus" + type);
	}

	/// <summary>An obstacle standing on the ground at position: its box collider on the obstacle layer and its pooled look.</summary>
	static GameObject Obstacle (StrawberryBlock block, string layer, string name, Vector3 position, Vector3 size, params Evade[] evades)
	{
		GameObject go = SceneKit.Make (block.transform.FindChild (layer), name, position, typeof (StrawberryObstacle));
		go.GetComponent<StrawberryObstacle> ().validEvadeMoves = evades;
		GameObject box = SceneKit.Make (go.transform, "Collider", Vector3.zero, typeof (BoxCollider));
		box.layer = ObstacleLayer;
		// The box is centred at half its height, so it rests on the obstacle's position.
		Box (box, new Vector3 (0f, size.y * 0.5f, 0f), size, false);
		// Every obstacle's look starts as the flower animation; the garden's mushroom swaps its
		// own afterwards.
		SceneKit.Make (go.transform, "Look", Vector3.zero, typeof (StrawberryPlaceholder)).GetComponent<StrawberryPlaceholder> ().type = StrawberryObjects.ObstacleFlowerAnim;
		return go;
	}

	/// <summary>A low hurdle over the lanes, jumped over.</summary>
	static void Hurdle (StrawberryBlock block, string layer, float z, params int[] lanes)
	{
		foreach (int lane in lanes)
		{
			// A hurdle is 0.6 high and 0.5 deep, one per listed lane.
			Obstacle (block, layer, "Hurdle", new Vector3 (Lane (lane), 0f, z), new Vector3 (1.2f, 0.6f, 0.5f), Evade.Up, Evade.Left, Evade.Right);
		}
	}

	/// <summary>A wall over the lanes, passed in another lane.</summary>
	static void Wall (StrawberryBlock block, string layer, float z, params int[] lanes)
	{
		foreach (int lane in lanes)
		{
			// A wall is 2.5 high, too high to jump; it allows only a lane change.
			Obstacle (block, layer, "Wall", new Vector3 (Lane (lane), 0f, z), new Vector3 (1.2f, 2.5f, 1f), Evade.Left, Evade.Right);
		}
	}

	/// <summary>A bar over all lanes from 1.1 m up, slid under.</summary>
	static void Bar (StrawberryBlock block, string layer, float z)
	{
		// The bar is centred across the lanes, 4.5 wide; its box runs from 1.1 to 3.1 m up,
		// leaving the space below for a slide.
		Obstacle (block, layer, "Bar", new Vector3 (0f, 1.1f, z), new Vector3 (4.5f, 2f, 1f), Evade.Down);
	}

	// --------------------------------------------------------------------
	// the player's and the puppy's wardrobe
	// --------------------------------------------------------------------

	/// <summary>The scene's shop items: every dress (the player wears a copy), one puppy skin and fruit box per fruit.</summary>
	static void Wardrobe (Transform root)
	{
		// The shop items sit 100 m below the ground at y = 0.
		root.position = new Vector3 (0f, -100f, 0f);
		foreach (FruitType fruitType in new FruitType[] { FruitType.Strawberry, FruitType.Orange, FruitType.Cherry })
		{
			string fruit = fruitType.ToString ().ToLower ();
			// Cherry has one dress and the other fruits two, e.g. dress_orange and dress_orange_2:
			// five dresses in all, plus three puppy skins and three fruit boxes.
			foreach (string id in FruitType.Cherry == fruitType ? new string[] { "dress_cherry" } : new string[] { "dress_" + fruit, "dress_" + fruit + "_2" })
			{
				Dress (root, id, fruitType);
			}
			GameObject skin = SceneKit.Make (root, "puppy_" + fruit, Vector3.zero, typeof (StrawberryShopItem), typeof (StrawberryPuppySkin), typeof (MeshRenderer));
			skin.GetComponent<StrawberryShopItem> ().type = ItemType.PuppySkin;
			skin.GetComponent<StrawberryPuppySkin> ().fruitType = fruitType;
			GameObject box = SceneKit.Make (root, "box_" + fruit, Vector3.zero, typeof (StrawberryShopItem), typeof (StrawberryFruitBox), typeof (MeshRenderer));
			box.GetComponent<StrawberryShopItem> ().type = ItemType.FruitBox;
			box.GetComponent<StrawberryFruitBox> ().fruitType = fruitType;
		}
	}

	static void Dress (Transform parent, string id, FruitType fruitType)
	{
		GameObject dress = SceneKit.Make (parent, id, Vector3.zero, typeof (StrawberryShopItem), typeof (StrawberryDress), typeof (Animator), typeof (MeshRenderer));
		StrawberryShopItem item = dress.GetComponent<StrawberryShopItem> ();
		item.type = ItemType.Dress;
		item.id = id;
		dress.GetComponent<StrawberryDress> ().fruitType = fruitType;
	}

	// --------------------------------------------------------------------
	// objects
	// --------------------------------------------------------------------

	static void Box (GameObject go, Vector3 center, Vector3 size, bool trigger)
	{
		// The object must already carry a BoxCollider; Box only sets it up.
		BoxCollider box = go.GetComponent<BoxCollider> ();
		box.center = center;
		box.size = size;
		box.isTrigger = trigger;
	}
}
