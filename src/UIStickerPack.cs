/*
 * Drives one pooled on-screen sticker pack through its enter, idle, open and exit animations with
 * a state machine ticked from Update. OnInstantiation registers the per-state handlers and parks
 * the pack in Unused. OnRequested rewinds the animations for reuse, and Setup, which needs the
 * renderers gathered at instantiation, applies the pack texture. The pack moves itself from
 * Entering to IdleClosed and from Opening to IdleOpened when clips end, while other states are
 * reached by assigning state. Exiting ends by returning the pack to its pool, and the rays sprite
 * on the packs page fades and spins along the way.
 */
using UnityEngine;

using DALTETEC.Pool;
using DALTETEC.Core;

public class UIStickerPack : IntrusiveListNode<UIStickerPack>, IPoolObject<UIStickerPack>
{
	public enum State
	{
		Unused,
		Entering,
		IdleClosed,
		Opening,
		IdleOpened,
		Exiting
	}
	

	protected Pool<UIStickerPack> pool;
	protected bool isUsed;
	protected uint instanceID;

	protected UIStickerPacksPage packsPage;

	public Pool<UIStickerPack> Pool
	{
		get { return pool; }
		set { pool = value; }
	}
	public bool IsUsed
	{
		get { return isUsed; }
		set { isUsed = value; }
	}
	public uint InstanceID
	{
		get { return instanceID; }
		set { instanceID = value; }
	}
	
	public State state
	{
		get { return fsm.State; }
		set { fsm.State = value; }
	}
	public State prevState
	{
		get { return fsm.PrevState; }
	}

	// PREFAB VARS /////////////////////////////////////
	
	public Animation enterExitAnimation = null;
	public Animation packAnimation = null;

	public Animation packOpeningAnimation = null;
	public ParticleSystem openPackFx = null;

	// VARS ////////////////////////////////////////////////////

	protected Renderer[] renderers;
	protected FSMObject<UIStickerPack, State> fsm;
	
	protected float raysAnimStartTime = 0;

	public void OnInstantiation()
	{
		// Takes the first UIStickerPacksPage under the UI root, inactive ones included; indexing
		// [0] requires at least one to exist.
		packsPage = UIRoot.Instance.gameObject.GetComponentsInChildren<UIStickerPacksPage>(true)[0];
		
		// Collected once, inactive children included, so Setup can retexture every part of the
		// pack.
		renderers = gameObject.GetComponentsInChildren<Renderer>(true);
		
		fsm.target = this;
		fsm.timeSource = TimeManager.Instance.MasterSource;
		
		// Unused has no behaviour, so a handler that does nothing fills all three of its slots.
		FSMObject<UIStickerPack, State>.Function dummyFunction = (pack, time) => {};
		
		fsm.AddState(State.Unused, dummyFunction, dummyFunction, dummyFunction);
		fsm.AddState(State.Entering, EnteringEnter, EnteringExec, EnteringExit);
		fsm.AddState(State.IdleClosed, IdleClosedEnter, IdleClosedExec, IdleClosedExit);
		fsm.AddState(State.Opening, OpeningEnter, OpeningExec, OpeningExit);
		fsm.AddState(State.IdleOpened, IdleOpenedEnter, IdleOpenedExec, IdleOpenedExit);
		fsm.AddState(State.Exiting, ExitingEnter, ExitingExec, ExitingExit);

		fsm.State = State.Unused;
	}
	
	
	public void OnRequested() {
		// Playing, rewinding to normalizedTime 0, sampling and stopping poses the model at the
		// first frame of its clip without running it, so a reused pack starts from a fresh pose.
		enterExitAnimation.Play("sticker_pack_anim_exit");

		enterExitAnimation["sticker_pack_anim_exit"].normalizedTime = 0;
		enterExitAnimation.Sample();
		enterExitAnimation.Stop();
		
		packAnimation.gameObject.SetActive (true);

		packAnimation.Play("EnteringPack");
		packAnimation["EnteringPack"].normalizedTime = 0;
		packAnimation.Sample();
		packAnimation.Stop();
		
		// Only the looping pack model is visible until OpeningExec swaps in the opening model.
		packOpeningAnimation.gameObject.SetActive (false);
	}
	
	public void OnFreed()
	{
		if (null == StrawberryStickersManager.Instance)
			return;
		
	}

	static void UpdateRays( UIStickerPack pack, float time, bool fadeIn )
	{
		// dt counts seconds since the current rays phase began. The fade completes once dt reaches
		// 1, and rotation keeps growing at -45 degrees per second (dt 2 gives -90).
		float dt = time - pack.raysAnimStartTime;
		
		float alpha = fadeIn ?
			DALTETEC.Math.DALTETECEasing.EaseInQuad(Mathf.Clamp01(dt), 0, 1, 1) :
			DALTETEC.Math.DALTETECEasing.EaseOutQuad(Mathf.Clamp01(dt), 1, -1, 1);
		
		pack.packsPage.rays.color = new Color(1, 1, 1, alpha);
		pack.packsPage.rays.transform.localRotation = Quaternion.AngleAxis(-dt * 45, Vector3.forward);
		
		// Below alpha 0.2 the rays object is deactivated; the activeInHierarchy checks keep
		// SetActive from being called every frame.
		if (alpha <= 0.2f  && pack.packsPage.rays.gameObject.activeInHierarchy)
			pack.packsPage.rays.gameObject.SetActive(false);

		if (alpha > 0.2f  && !pack.packsPage.rays.gameObject.activeInHierarchy)
			pack.packsPage.rays.gameObject.SetActive(true);
	}

	// / STATES /////////////////////////////////////////////
	protected static float soundsDelayTimer = -1;

	static void EnteringEnter(UIStickerPack pack, float time)
	{
		pack.packAnimation ["EnteringPack"].speed = 1.65f;
		pack.packAnimation.Play("EnteringPack");

		soundsDelayTimer = TimeManager.Instance.MasterSource.TotalTime;
	}
	static void EnteringExec(UIStickerPack pack, float time)
	{
		// Fires once; resetting to -1 disarms the timer until another state arms it.
		if( soundsDelayTimer > 0 && (TimeManager.Instance.MasterSource.TotalTime - soundsDelayTimer > 0.35f))
		{
			soundsDelayTimer = -1;

			Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayPackAppears();
		}

		if(!pack.packAnimation.isPlaying)
		{
			pack.state = State.IdleClosed;
		}
	}
	static void EnteringExit(UIStickerPack pack, float time) {}
	
	
	static void IdleClosedEnter(UIStickerPack pack, float time)
	{
		// Restarts the rays clock so the fade-in begins here. Opening and IdleOpened keep this
		// start time, so the rays continue without restarting.
		pack.raysAnimStartTime = time;
        pack.packAnimation.Play("IdleClosedLoopPack");

		Manager<StrawberryTutorialManager>.Get().ShowStickerTutorial ();
	}
	static void IdleClosedExec(UIStickerPack pack, float time)
	{
		UpdateRays(pack, time, true);
	}
	static void IdleClosedExit(UIStickerPack pack, float time) {}
	
	/// <summary>
	/// Holds the time Opening was entered. It works as a one-shot flag, so the model swap in
	/// OpeningExec runs only on the first tick.
	/// </summary>
	float restoreLoopTime = -1;
	static void OpeningEnter(UIStickerPack pack, float time)
	{
		pack.restoreLoopTime = time;

		pack.packAnimation.Stop ();

		Animation an = pack.openPackFx.gameObject.GetComponent<Animation> ();
		// Rewinds the effect's clip to its start at speed 1.1 and samples that frame before
		// playing.
		an [an.clip.name].time = 0f;
		an [an.clip.name].speed = 1.1f;
		an.Sample ();
		an.Play();
		pack.openPackFx.Play();

		pack.packOpeningAnimation.transform.FindChild ("cardpack_top").gameObject.SetActive (true);

		soundsDelayTimer = TimeManager.Instance.MasterSource.TotalTime;
	}
	static void OpeningExec(UIStickerPack pack, float time)
	{
		if(soundsDelayTimer > 0 && (TimeManager.Instance.MasterSource.TotalTime - soundsDelayTimer > 0.1f))
		{
			soundsDelayTimer = -1;

			Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayOpenPack();
		}

		UpdateRays(pack, time, true);
		
		if (pack.restoreLoopTime > 0)
		{
				pack.restoreLoopTime = -1;

				// THIS IS A HACK TO MAKE THE TRANSITION BETWEEN THE 
				// AUTO-OPENING AND THE STICKER PACK'S OPENING ANIMATION
				// BE SMOOTH MOVEMENT-WISE
				Transform joint = pack.packAnimation.transform.FindChild("joint01/joint02").transform;
				// Places the opening model at a fixed offset from joint02 of the looping model,
				// with a fixed rotation correction, so it appears where the closed pack was when
				// the two are swapped.
				pack.packOpeningAnimation.transform.position = joint.TransformPoint (new Vector3 (-0.7941869f, 9.581179e-05f, -0.005409241f));
				pack.packOpeningAnimation.transform.rotation = joint.rotation * Quaternion.Euler(-90f, -270f, 0);

				pack.packAnimation.gameObject.SetActive(false);
				pack.packOpeningAnimation.gameObject.SetActive (true);

				// setup the animation with the right loading time...
				pack.packOpeningAnimation["Open"].speed = 0;
				pack.packOpeningAnimation["Open"].normalizedTime = 0;
				pack.packOpeningAnimation.Sample();
				
				pack.packOpeningAnimation["Open"].speed = 2.5f;
				pack.packOpeningAnimation.Play("Open");

				if( Manager<StrawberryTutorialManager>.Get().stickerTutorialActive )
					Manager<StrawberryTutorialManager>.Get().RemoveTutorialElements();
		}
		
		else if(!pack.packOpeningAnimation.isPlaying)
		{
			// Because of the else, the end of Open is checked only from the tick after the swap.
			pack.state = State.IdleOpened;
		}
	}
	static void OpeningExit(UIStickerPack pack, float time)
	{
		// Tells the packs page that opening has ended, then hides the lid part shown in
		// OpeningEnter.
		pack.packsPage.OnOpeningEnded ();

		pack.packOpeningAnimation.transform.FindChild ("cardpack_top").gameObject.SetActive (false);
	}
	
	static void IdleOpenedEnter(UIStickerPack pack, float time) {}
	static void IdleOpenedExec(UIStickerPack pack, float time)
	{
		UpdateRays(pack, time, true);
	}
	static void IdleOpenedExit(UIStickerPack pack, float time) {}
	
	static void ExitingEnter(UIStickerPack pack, float time)
	{
		pack.enterExitAnimation ["sticker_pack_anim_exit"].speed = 1.75f;
		pack.enterExitAnimation.Play("sticker_pack_anim_exit");

		// Resets the rays clock so the fade-out starts from full alpha.
		pack.raysAnimStartTime = time;

		if( Manager<StrawberryTutorialManager>.Get().stickerTutorialActive )
			Manager<StrawberryTutorialManager>.Get().StartTutorialAction (StrawberryTutorialManager.TutorialActions.TapSticker);
	}
	static void ExitingExec(UIStickerPack pack, float time)
	{
		UpdateRays(pack, time, false);
		
		if(!pack.enterExitAnimation.isPlaying)
		{
			// The pack returns to the pool only after the exit clip has finished.
			pack.Free();
		}
	}
	static void ExitingExit(UIStickerPack pack, float time) {}
	
	// INITILIAZING / FREEING //////////////////
	
	public void Setup(StrawberryStickersManager.StickerPackType type)
	{
		Debug.Log ("UIStickerPack Setup type=" + type);

		foreach(Renderer rend in renderers)
		{
			// Indexes the texture array by the enum's integer value, so the array needs an entry
			// for each pack type. Renderer.material gives each renderer its own material instance.
			rend.material.mainTexture = StrawberryStickersManager.Instance.stickerPackTextures[(int)type];
		}
	}
	
	public void Free()
	{
		// Parks the state machine in Unused before handing the pack back to the pool.
		fsm.State = State.Unused;
		pool.Free(this);
	}
	
	// MONO ////////////////////////////////////
	
	void Update()
	{
		fsm.Update();
	}
	
	void OnDestroy()
	{
		pool.OnDestroyed(this);
	}
}
