/*
 * Shows the active daily missions on a panel and plays a reward sequence for each mission that is
 * completed but not yet rewarded. OnShowSaveMeFirstTime prepares everything: FillMissionData fills
 * the panels and the currentPrizes queue, and InitAnimatedObjects clones ten flying icons. Each
 * call to StartPrizeAnim credits one prize and arms timers. Update then advances those timers
 * every frame through UpdatePrizeAnimation, which drives the count-up of the total text, the icons
 * flying from the panel to the counter, and the popup's progress bar. After the last prize, a wait
 * or a touch calls RewardAnimFinished, whose exit clip leads Update to DisableAll.
 */
using UnityEngine;
using TorroVex.Shop;

public class UIIngameMissionsPanel : MonoBehaviour
{
	public Animation panelAnim;
	/// <summary>
	/// One panel per valid mission, in the order GetActiveMissions returns them. FillMissionData
	/// hides the panels past the last valid mission, so this array needs at least as many entries
	/// as there are valid missions.
	/// </summary>
	public UIMissionPanel[] missionsPanels;
	public Animation packsAnchorAnim;
	public UITextField tfPacks;
	public ParticleSystem missionCompletedFX;
	public Sprite CoinsSprite;
	public Sprite PacketSprite;
	public Sprite PackIconSprite;
	
	protected Sprite currentFruitSprite;
	/// <summary>
	/// Queue of prizes, one per valid mission whose count reached its total without being rewarded;
	/// built by FillMissionData and walked by currentPrizeAnimIndex.
	/// </summary>
	protected PrizeDatas[] currentPrizes;
	protected UIIngamePage ingamePage;
	protected UIMissionsPage missionsPage;
	protected StrawberryMissions missionsManager;
	/// <summary>
	/// Set when the panel is first shown and cleared by DisableAll; OnShowSaveMeOrMissions
	/// reactivates the object only while this is true.
	/// </summary>
	protected bool shouldBeActive = false;
	/// <summary>
	/// Next prize to start. UpdatePrizeAnimation advances it when a count-up ends, so it can equal
	/// currentPrizes.Length once every prize is done.
	/// </summary>
	private int currentPrizeAnimIndex;
	/// <summary>
	/// Prize whose animation is running or last ran, or -1 before any has started;
	/// UpdatePrizeAnimation reads it to pick the bar segment and the popup call.
	/// </summary>
	private int lastStartedPrizeIndex = -1;
	
	protected Vector3 startPosition,finalPosition;
	
	/// <summary>
	/// True while a prize count-up is running; isAnimating reports it.
	/// </summary>
	private bool adding;
	
	/// <summary>
	/// Remembers that a sticker pack was shown, so RewardAnimFinished plays the packs anchor exit
	/// clip.
	/// </summary>
	private bool wasPack = false;
	
	/// <summary>
	/// Ten flying icons. The entries stay null until InitAnimatedObjects clones them, and
	/// DisableAll destroys the clones again.
	/// </summary>
	private UIRewardPage.AnimatedObject[] animatedObjects = new UIRewardPage.AnimatedObject[10];
	
	/// <summary>
	/// Static, so the amounts are shared by every instance; they are read when FillMissionData
	/// assigns prizes.
	/// </summary>
	public static int coinsMissionPrize = 100;
	public static int fruitMissionPrize = 50;
	
	//count anim
	protected int localTotal;
	/// <summary>
	/// localCurrent is the prize size and localDelta how much of it has been counted so far.
	/// localTotal is the displayed total, which starts at the stored value and rises by one per
	/// step.
	/// </summary>
	protected int localDelta;
	protected int localCurrent;
	
	protected UITextField tfTotalPrize;
	protected Animation counterAnim;
	
	/// <summary>
	/// Name of the panel clip last started; null means there is nothing to resume in OnEnable.
	/// </summary>
	protected string playedClip = null;
	protected float playedClipTime = 0.0f;
	
	protected int rewardedCount;
	
	/// <summary>
	/// barFill is the 0..1 progress of the running count-up. barValue is what the popup bar shows,
	/// and barValueTo is the value it moves toward.
	/// </summary>
	protected float barFill = 0.0f;
	protected float barValue = 0.0f;
	protected float barValueTo = 0.0f;
	
	//timers
	protected float countTimer = -1f;
	/// <summary>
	/// Each timer holds a TotalTime stamp, or -1 when it is off; UpdatePrizeAnimation treats only
	/// values above zero as armed.
	/// </summary>
	protected float countDt = -1f;
	protected float addingObjectsTimer = -1f;
	protected float textTimer = -1f;
	protected float timerBetweenAnimations = -1f;
	protected float timerAfterReward = -1f;
	/// <summary>
	/// Duration passed to UIRewardPage.UpdateAnimatedObject: 1 for fruits and coins, 2 for a
	/// sticker pack.
	/// </summary>
	protected float floatingObjectAnimTime = 1f;
	
	protected float prizeDownLimit = 10f;
	protected float prizeUpperLimit = 200f;
	
	protected bool isIngamePage = true;
	
	public struct PrizeDatas
	{
		public UIDailyBonusPopup.DailyPrizesTypes type;
		public UIMissionPanel panel;
		public int quantity;
		public StrawberryMissions.Mission mission;
	}
	
	public bool ShouldBeActive()
	{
		return shouldBeActive;
	}
	
	public void PlayExitAnim()
	{
		// Rewinds and samples so the exit clip starts from its first frame even if it was played
		// before. Update watches this clip and calls DisableAll when it reaches the end.
		panelAnim.Rewind("GameMissionPanelAnimExit");
		panelAnim.Play("GameMissionPanelAnimExit");
		panelAnim.Sample();
		
		playedClip = "GameMissionPanelAnimExit";
		playedClipTime = 0.0f;
	}
	
	public void OnShowSaveMeFirstTime()
	{
		// Must run before StartPrizeAnim or UpdatePrizeAnimation, because it finds the pages,
		// clones the flying icons and builds the currentPrizes array they use.
		if (!gameObject.activeInHierarchy)
		{
			gameObject.SetActive(true);
		}
		panelAnim.Rewind("GameMissionPanelAnimEnter");
		panelAnim.Play("GameMissionPanelAnimEnter");
		panelAnim.Sample();
		
		playedClip = "GameMissionPanelAnimEnter";
		playedClipTime = 0.0f;
		
		ingamePage = UIRoot.Instance.transform.FindChild("IngamePage").GetComponent<UIIngamePage>();
		missionsPage = UIRoot.Instance.transform.FindChild("MissionsPage").GetComponent<UIMissionsPage>();
		
		currentFruitSprite = Manager<UIDatas>.Get().GetFruitSprite(StrawberryShopItemsManager.Instance.GetSelectedCharacterFruit());
		
		// Selects every later target. When true, prizes go to the player's in-run values and the
		// in-game text fields; when false, they go to persistent data and the missions page
		// counter.
		isIngamePage = ingamePage.gameObject.activeInHierarchy;
		
		localCurrent = 0;
		localDelta = 0;
		
		InitAnimatedObjects();
		FillMissionData();
		
		// Hides the packs anchor and resets its enter clip to the first frame, so a later sticker
		// pack prize plays it from the start.
		packsAnchorAnim.gameObject.SetActive(false);
		packsAnchorAnim.Stop();
		packsAnchorAnim["stickerPackFruitsPanelEnter"].time = 0.0f;
		packsAnchorAnim.Sample();
		
		
		missionCompletedFX.gameObject.SetActive(false);

		shouldBeActive = true;
	}
	
	public void OnShowSaveMeOrMissions()
	{
		
		if (shouldBeActive && !gameObject.activeInHierarchy)
		{
			gameObject.SetActive(true);
		}
	}
	
	public void OnHideSaveMeOrMissions()
	{
		gameObject.SetActive(false);
	}
	
	public void DisableAll()
	{
		// Destroys the flying icon clones, so OnShowSaveMeFirstTime must run again to rebuild them
		// before another reward sequence.
		shouldBeActive = false;
		
		if(animatedObjects != null)
		{
			for(int i=0;i<animatedObjects.Length;i++)
			{
				if(animatedObjects[i] != null && null!=animatedObjects[i].obj)
				{
					DestroyImmediate(animatedObjects[i].obj);
					animatedObjects[i].obj = null;
					animatedObjects[i].rndr = null;
				}
			}
		}
		
		timerAfterReward = -1f;
		
		panelAnim.Stop();
		playedClip = null;
		missionCompletedFX.gameObject.SetActive(false);
		gameObject.SetActive(false);
	}
	
	public bool WillPlayMissionsReward()
	{
		// True when FillMissionData found at least one completed, unrewarded mission;
		// currentPrizes must already have been built.
		return (currentPrizes.Length > 0);
	}
	
	public bool isAnimating()
	{
		return adding;
	}
	
	public void StartPrizeAnim()
	{
		
		
		// Each call starts one prize. Once currentPrizeAnimIndex has passed the last prize, the
		// else branch ends the sequence instead.
		if(currentPrizeAnimIndex < currentPrizes.Length)
		{
			Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayReward();
			
			// Clamped so it never points past the last prize, even if this runs again before the
			// index advances.
			lastStartedPrizeIndex++;
			if(lastStartedPrizeIndex >= currentPrizes.Length)
			{
				lastStartedPrizeIndex = currentPrizes.Length-1;
			}
			
			// Both timers start now, so the count-up and the first flying icon begin on the next
			// UpdatePrizeAnimation.
			addingObjectsTimer = TimeManager.Instance.MasterSource.TotalTime;
			countTimer = addingObjectsTimer;
			
			adding = true;
			
			float startScale = 1.0f;
			float startRotationZ = 0.0f;
			
			Sprite animatedObjectSprite = CoinsSprite;
			
			// The mission is marked rewarded in missions and feats as soon as its animation
			// starts, before any counting is shown.
			StrawberryFeats.Instance.OnMissionRewarded(currentPrizes[currentPrizeAnimIndex].mission.id);
			StrawberryMissions.Instance.OnMissionRewarded(currentPrizes[currentPrizeAnimIndex].mission.index);
			missionCompletedFX.gameObject.SetActive(true);
			
			missionCompletedFX.transform.position = currentPrizes[currentPrizeAnimIndex].panel.transform.position;
			
			if(currentPrizes[currentPrizeAnimIndex].type == UIDailyBonusPopup.DailyPrizesTypes.Fruits)
			{
				FruitType selectedFruit = StrawberryShopItemsManager.Instance.GetSelectedCharacterFruit();
				
				// The stored value becomes old total plus prize straight away; localTotal keeps
				// the old value only for the count-up. Example: with 200 fruits and a 50 prize,
				// 250 is stored now while the text counts from 200 to 250.
				localCurrent = currentPrizes[currentPrizeAnimIndex].quantity;
				localTotal = isIngamePage ? StrawberryGame.Instance.player.GetFruits() : StrawberryPersistentData.Instance.GetFruitQuantity(selectedFruit);
				localDelta = 0;
				
				tfTotalPrize = isIngamePage ? ingamePage.tfScore : missionsPage.tfCounter;
				
				tfTotalPrize.text = localTotal.ToString();
				
				if(isIngamePage)
				{
					StrawberryGame.Instance.player.SetFruits(localTotal + localCurrent);
				}
				else
				{
					StrawberryPersistentData.Instance.SetFruitQuantity(selectedFruit, localTotal + localCurrent);
				}
				
				startPosition = currentPrizes[currentPrizeAnimIndex].panel.prizeIcon.transform.position;
				finalPosition = tfTotalPrize.transform.parent.FindChild(isIngamePage ? "ScoreIcon" : "CounterIcon").position;
				
				counterAnim = tfTotalPrize.transform.parent.animation;
				
				animatedObjectSprite = Manager<UIDatas>.Get().GetFruitSprite(StrawberryShopItemsManager.Instance.GetSelectedCharacterFruit());
				
				floatingObjectAnimTime = 1f;
				
				// Off the in-game page, every prize type shares the missions page counter, so its
				// icon is swapped to match the prize.
				if(!isIngamePage)
				{
					missionsPage.counterAnim.gameObject.SetActive(true);
					missionsPage.counterAnim["stickerPackFruitsPanelEnter"].speed = 1.6f;
					missionsPage.counterAnim.Play("stickerPackFruitsPanelEnter");
					tfTotalPrize.transform.parent.FindChild("CounterIcon").GetComponent<SpriteRenderer>().sprite = animatedObjectSprite;
				}
			}
			else if(currentPrizes[currentPrizeAnimIndex].type == UIDailyBonusPopup.DailyPrizesTypes.Coins)
			{
				localCurrent = currentPrizes[currentPrizeAnimIndex].quantity;
				localTotal = isIngamePage ? StrawberryGame.Instance.player.GetCoins() : StrawberryPersistentData.Instance.GetTotalCoins();
				localDelta = 0;
				
				tfTotalPrize = isIngamePage ? ingamePage.tfCoins : missionsPage.tfCounter;
				
				tfTotalPrize.text = localTotal.ToString();
				
				if(isIngamePage)
				{
					StrawberryGame.Instance.player.SetCoins(localTotal + localCurrent);
				}
				else
				{
					StrawberryPersistentData.Instance.SetTotalCoins(localTotal + localCurrent);
				}
				
				startPosition = currentPrizes[currentPrizeAnimIndex].panel.prizeIcon.transform.position;
				finalPosition = tfTotalPrize.transform.parent.FindChild(isIngamePage ? "CoinsIcon" : "CounterIcon").position;
				
				counterAnim = tfTotalPrize.transform.parent.animation;
				
				animatedObjectSprite = CoinsSprite;
				
				floatingObjectAnimTime = 1f;
				
				if(!isIngamePage)
				{
					missionsPage.counterAnim.gameObject.SetActive(true);
					missionsPage.counterAnim["stickerPackFruitsPanelEnter"].speed = 1.6f;
					missionsPage.counterAnim.Play("stickerPackFruitsPanelEnter");
					tfTotalPrize.transform.parent.FindChild("CounterIcon").GetComponent<SpriteRenderer>().sprite = animatedObjectSprite;
				}
			}
			else
			{
				wasPack = true;
				packsAnchorAnim.gameObject.SetActive(true);
				packsAnchorAnim["stickerPackFruitsPanelEnter"].speed = 2.0f;
				packsAnchorAnim.Play("stickerPackFruitsPanelEnter");
				
				localCurrent = currentPrizes[currentPrizeAnimIndex].quantity;
				// Adds one to the starting count on the in-game page when HasTakenStickerLastRun
				// is true. GiveStickerPack below grants one Medium pack per call, while quantity
				// only sets how far the text counts.
				localTotal = StrawberryPersistentData.Instance.GetStickerPacksCount() + ((isIngamePage && StrawberryStickersManager.Instance.HasTakenStickerLastRun()) ? 1 : 0);
				localDelta = 0;
				
				StrawberryPersistentData.Instance.GiveStickerPack(StrawberryStickersManager.StickerPackType.Medium);
				
				tfTotalPrize = isIngamePage ? tfPacks : missionsPage.tfCounter;
				
				tfTotalPrize.text = localTotal.ToString();
				
				startPosition = currentPrizes[currentPrizeAnimIndex].panel.prizeIcon.transform.position;
				finalPosition = tfTotalPrize.transform.parent.FindChild(isIngamePage ? "PacksIcon" : "CounterIcon").position;
				
				counterAnim = tfTotalPrize.transform.parent.animation;
				
				animatedObjectSprite = PacketSprite;
				startScale = 0.5f;
				startRotationZ = 0.0f;
				floatingObjectAnimTime = 2f;
				
				if(!isIngamePage)
				{
					missionsPage.counterAnim.gameObject.SetActive(true);
					missionsPage.counterAnim["stickerPackFruitsPanelEnter"].speed = 1.6f;
					missionsPage.counterAnim.Play("stickerPackFruitsPanelEnter");
					tfTotalPrize.transform.parent.FindChild("CounterIcon").GetComponent<SpriteRenderer>().sprite = PackIconSprite;
				}
			}
			
			// Resets all ten icons to the prize sprite and the start point; UpdatePrizeAnimation
			// then activates them one by one.
			for(int i = 0; i < animatedObjects.Length;i++)
			{
				animatedObjects[i].rndr.sprite = animatedObjectSprite;
				animatedObjects[i].rndr.sortingOrder = 35;
				animatedObjects[i].obj.transform.position = startPosition;
				animatedObjects[i].obj.transform.localScale = Vector3.one * startScale;
				animatedObjects[i].obj.transform.localEulerAngles = Vector3.one * startRotationZ;
			}
		}
		else
		{
			// No prizes left. In-game, timerAfterReward starts the 2.5 second wait before
			// RewardAnimFinished; on the missions page, the counter panel exits and the timers
			// stop without calling RewardAnimFinished.
			adding = false;
			if(isIngamePage)
			{
				timerAfterReward = TimeManager.Instance.MasterSource.TotalTime;
			}
			else
			{
				if(missionsPage.counterAnim.gameObject.activeInHierarchy)
				{
				 	missionsPage.counterAnim.Play("stickerPackFruitsPanelExit");
				}
				countTimer = -1f;
    			addingObjectsTimer = -1f;
			}
		}
		
		// Saves on every call, both after each prize is credited and at the end.
		StrawberryDataLoader.Instance.SaveData();	
	}
	
	private void RewardAnimFinished()
	{
		// Ends the sequence: hides the icons, tells the front popup's UIMissionsPopup to exit, and
		// plays the panel exit clip that later leads Update to DisableAll.
		timerAfterReward = -1f;
		if(wasPack)
		{
			packsAnchorAnim.Play("stickerPackFruitsPanelExit");
		}
		wasPack = false;
		
		for(int i=0;i<animatedObjects.Length;i++)
		{
			animatedObjects[i].obj.SetActive(false);
		}
		
		countTimer = -1f;
		addingObjectsTimer = -1f;
		
		Manager<UIManager>.Get().FrontPopup.GetComponent<UIMissionsPopup>().PlayExitAnimation();
		
		PlayExitAnim();
		
		lastStartedPrizeIndex = -1;
	}
	
	private void FillMissionData()
	{
		lastStartedPrizeIndex = -1;
		currentPrizeAnimIndex = 0;
		missionsManager = StrawberryMissions.Instance;
		StrawberryMissions.Mission[] missions = null;
		missionsManager.GetActiveMissions(ref missions);
		
		rewardedCount = 0;
		int panelIndex = 0;
		int missionToCompleteCount = 0;
		
		// The first pass counts only valid missions: those already rewarded, and completed ones
		// still waiting for a reward, which set the size of currentPrizes.
		for(int i = 0 ; i < missions.Length ; i++)
		{
			if(!missions[i].isValid)
			{
				continue;
			}
			
			if(missions[i].rewarded)
			{
				rewardedCount++;
			}
			else if(missions[i].count >= missions[i].total)
			{
				missionToCompleteCount++;
			}
		}
		
		// The bar starts at the segment reached by earlier rewards: 0, 0.33, 0.66 or 1 for zero,
		// one, two, or three or more.
		if(rewardedCount == 0)
		{
			barValue = 0.0f;
		}
		else if(rewardedCount == 1)
		{
			barValue = 0.33f;
		}
		else if(rewardedCount == 2)
		{
			barValue = 0.66f;
		}
		else
		{
			barValue = 1f;
		}
		
		barValueTo = barValue;
		
		currentPrizes = new PrizeDatas[missionToCompleteCount];
		
		int currentAddedPrizeIndex = 0;
		StrawberryMissions.Mission currentMission;
		// The second pass fills one panel per valid mission. panelIndex counts only valid
		// missions, so panels line up with valid missions in order.
		foreach(StrawberryMissions.Mission mission in missions)
		{
			currentMission = mission;
			
			if(!currentMission.isValid)
			{
				continue;
			}
			
			missionsPanels[panelIndex].gameObject.SetActive(true);
			missionsPanels[panelIndex].tfPartial.gameObject.SetActive(false);
			
			missionsPanels[panelIndex].Icon.sprite = Manager<UIDatas>.Get().GetMissionIcon(mission.clazz);
			
			missionsPanels[panelIndex].tfLeft.text = currentMission.count.ToString();
			// tfLeft and tfTotal hide while the missions page is active and the mission is
			// single-run. tfPartial shows when not on the in-game page for a single-run mission,
			// and then receives n.
			missionsPanels[panelIndex].tfTotal.text = (currentMission.singleRun && missionsPage.gameObject.activeInHierarchy) ? (currentMission.total.ToString()) : ( "/" + currentMission.total.ToString());
			missionsPanels[panelIndex].tfLeft.gameObject.SetActive(!(missionsPage.gameObject.activeInHierarchy && currentMission.singleRun));
			missionsPanels[panelIndex].tfTotal.gameObject.SetActive(!(missionsPage.gameObject.activeInHierarchy && currentMission.singleRun));
			missionsPanels[panelIndex].tfPartial.gameObject.SetActive(!isIngamePage && currentMission.singleRun);
			missionsPanels[panelIndex].tfDescription.text = StrawberryDataLoader.Instance.GetLocaleString("daily_mission_"+currentMission.clazz.ToString().ToLower()) + (currentMission.singleRun ? ("\n" + StrawberryDataLoader.Instance.GetLocaleString("daily_missions_single_run")) : string.Empty);
			
			StrawberryMissions.MissionStates panelState = StrawberryMissions.MissionStates.InProgress;
			// Reads activeInHierarchy, so n is written only when the panel's parents are active
			// too.
			if(missionsPanels[panelIndex].tfPartial.gameObject.activeInHierarchy)
			{
				missionsPanels[panelIndex].tfPartial.text = currentMission.n.ToString();
			}
			
			bool missionIsCompleted = (currentMission.count >= currentMission.total);
			if(missionIsCompleted)
			{
				if(!currentMission.rewarded)
				{
					panelState = StrawberryMissions.MissionStates.Completed;
					missionsPanels[panelIndex].prizeIcon.transform.localScale = Vector3.one;
					missionsPanels[panelIndex].prizeIcon.transform.localEulerAngles = Vector3.zero;
					missionsPanels[panelIndex].prizeIcon.transform.FindChild("rays").localScale = Vector3.one * 0.2f;
					
					// The prize follows the running rewardedCount, which grows with each prize
					// queued here: first fruits, then coins, then a sticker pack. Example: one
					// mission already rewarded plus two newly completed gives coins, then a pack.
					if(rewardedCount < 1)
					{
						missionsPanels[panelIndex].prizeIcon.sprite = currentFruitSprite;
						currentPrizes[currentAddedPrizeIndex].type = UIDailyBonusPopup.DailyPrizesTypes.Fruits;
						currentPrizes[currentAddedPrizeIndex].quantity = fruitMissionPrize;
					}
					else if(rewardedCount < 2)
					{
						missionsPanels[panelIndex].prizeIcon.sprite = CoinsSprite;
						currentPrizes[currentAddedPrizeIndex].type = UIDailyBonusPopup.DailyPrizesTypes.Coins;
						currentPrizes[currentAddedPrizeIndex].quantity = coinsMissionPrize;
					}
					else if(rewardedCount < 3)
					{
						
						missionsPanels[panelIndex].prizeIcon.transform.localEulerAngles = Vector3.forward * 30f;
						missionsPanels[panelIndex].prizeIcon.transform.localScale = Vector3.one * 0.5f;
						missionsPanels[panelIndex].prizeIcon.sprite = PacketSprite;
						
						missionsPanels[panelIndex].prizeIcon.transform.FindChild("rays").localScale = Vector3.one * 0.4f;
						
						currentPrizes[currentAddedPrizeIndex].type = UIDailyBonusPopup.DailyPrizesTypes.MediumStickerPack;
						currentPrizes[currentAddedPrizeIndex].quantity = 1;
					}
					
					// Keeps the panel and mission so StartPrizeAnim can place the effect at the
					// panel and report the mission id and index.
					currentPrizes[currentAddedPrizeIndex].panel = missionsPanels[panelIndex];
					currentPrizes[currentAddedPrizeIndex].mission = mission;
					currentAddedPrizeIndex++;
					rewardedCount++;
				}
				else
				{
					panelState = StrawberryMissions.MissionStates.Rewarded;
				}
			}
			
			missionsPanels[panelIndex].SetState(panelState);
			
			panelIndex++;
		}
		
		for (int i = panelIndex; i < missionsPanels.Length; i++)
		{
			missionsPanels[i].gameObject.SetActive(false);
		}
	}
	
	private void InitAnimatedObjects()
	{
		// Clones the in-game score icon as each flying sprite; this needs ingamePage to be set, so
		// it runs after the page lookup.
		GameObject rewardSource = ingamePage.tfScore.transform.parent.FindChild("ScoreIcon").gameObject;
		
		for(int i = 0; i < animatedObjects.Length;i++)
		{
			animatedObjects[i] = new UIRewardPage.AnimatedObject();
			animatedObjects[i].obj = (GameObject) GameObject.Instantiate(rewardSource);
			animatedObjects[i].rndr = animatedObjects[i].obj.GetComponent<SpriteRenderer>();
			animatedObjects[i].obj.SetActive(false);
			animatedObjects[i].obj.name = "AnimObj_"+(i+1);
			animatedObjects[i].startAnimTime = -1f;
		}
	}

    private void UpdatePrizeAnimation()
    {
        float currentTime = TimeManager.Instance.MasterSource.TotalTime;

        // Seconds per counted unit: twice a lerp from 0.024 down to 0.008 as the prize grows from
        // 5 to 50, clamped outside that range. Example: 50 fruits give 0.016 s per unit, about 0.8
        // s in all; 100 coins also give 0.016, about 1.6 s; a pack of 1 gives 0.048.
        countDt = UnityEngine.Mathf.Lerp(0.024f, 0.008f, UnityEngine.Mathf.InverseLerp(5, 50, localCurrent)) * 2.0f;

        UIPopup popup = Manager<UIManager>.Get().FrontPopup;

        UIMissionsPopup missionsPopup = popup == null ? null : popup.GetComponent<UIMissionsPopup>();

        if (adding)
        {
            // Catch-up loop: adds one unit for each countDt elapsed since countTimer, so a slow
            // frame can add several.
            while (localDelta < localCurrent && countTimer < currentTime)
            {
                localTotal++;
                localDelta++;
                countTimer += countDt;
            }

            barFill = (float)localDelta / localCurrent;

            // Count-up done: marks the panel rewarded, moves to the next prize, and starts the
            // 1.25 second gap after which StartPrizeAnim runs again.
            if (localDelta == localCurrent)
            {
                countTimer = -1f;
                addingObjectsTimer = currentTime;
                textTimer = currentTime;
                adding = false;
                currentPrizes[currentPrizeAnimIndex].panel.SetState(StrawberryMissions.MissionStates.Rewarded);
                currentPrizeAnimIndex++;
                timerBetweenAnimations = currentTime;
                barFill = 1f;

                if (!isIngamePage)
                {
                    missionsPage.counterAnim.Play("stickerPackFruitsPanelEnter");
                }

                // Indexed by lastStartedPrizeIndex, not currentPrizeAnimIndex, because the index was
                // already advanced above and may now equal the array length.
                if (currentPrizes[lastStartedPrizeIndex].type == UIDailyBonusPopup.DailyPrizesTypes.Fruits)
                {
                    tfTotalPrize.text = localTotal.ToString();
                    missionsPopup.OnPrize(1);
                }
                else if (currentPrizes[lastStartedPrizeIndex].type == UIDailyBonusPopup.DailyPrizesTypes.Coins)
                {
                    tfTotalPrize.text = localTotal.ToString();
                    missionsPopup.OnPrize(2);
                }
                else
                {
                    missionsPopup.OnPrize(3);
                }

                missionCompletedFX.Play();

                Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().StopReward();
            }

            // Spawns one icon every 0.15 s. When no free icon comes back, that slot is skipped but
            // the timer still advances.
            while (addingObjectsTimer <= currentTime)
            {
                UIRewardPage.AnimatedObject freeObject = UIRewardPage.GetFreeAnimatedObject(animatedObjects);

                if (freeObject != null)
                {
                    freeObject.obj.SetActive(true);
                    freeObject.obj.transform.position = startPosition;
                    freeObject.startAnimTime = addingObjectsTimer;
                }

                addingObjectsTimer += 0.15f;
            }

            // Text refreshes are throttled to 0.066 s steps, and counter_inc is replayed from its
            // start on each one.
            if (textTimer < currentTime)
            {
                while (textTimer <= currentTime)
                {
                    textTimer += 0.066f;
                }

                tfTotalPrize.text = localTotal.ToString();

                counterAnim.Play("counter_inc", PlayMode.StopAll);

                AnimationState anim = counterAnim["counter_inc"];
                anim.speed = 1.25f;
                anim.normalizedTime = 0f;
            }
        }

        float scale1 = 1f;
        float scale2 = 1f;
        float scale3 = 1f;

        // Each prize type owns a bar segment: fruits 0 to 0.33, coins 0.33 to 0.66, pack 0.66 to
        // 1. Fruit and coin segments snap barValue to the target; the pack segment lets
        // MoveTowards ease it and passes different scales to the flying icons.
        if (lastStartedPrizeIndex >= 0)
        {
            if (currentPrizes[lastStartedPrizeIndex].type == UIDailyBonusPopup.DailyPrizesTypes.Fruits)
            {
                barValueTo = 0.33f * barFill;
                barValue = barValueTo;
            }
            else if (currentPrizes[lastStartedPrizeIndex].type == UIDailyBonusPopup.DailyPrizesTypes.Coins)
            {
                barValueTo = 0.33f + 0.33f * barFill;
                barValue = barValueTo;
            }
            else
            {
                barValueTo = 0.66f + 0.34f * barFill;
                scale1 = 0.4f;
                scale2 = 1f;
                scale3 = 0.2f;
            }
        }

        if (missionsPopup != null)
        {
            // Moves at most 0.34 per second of master delta time; without a front UIMissionsPopup,
            // the bar is neither eased nor drawn.
            barValue = UnityEngine.Mathf.MoveTowards(barValue, barValueTo, TimeManager.Instance.MasterSource.DeltaTime * 0.34f);
            missionsPopup.UpdateBar(barValue);
        }

        UIRewardPage.UpdateAnimatedObject(animatedObjects, startPosition, finalPosition, scale1, scale2, scale3, floatingObjectAnimTime);

        // StartPrizeAnim either begins the next prize or, after the last one, arms
        // timerAfterReward.
        if (timerBetweenAnimations > 0f && (currentTime - timerBetweenAnimations) > 1.25f)
        {
            timerBetweenAnimations = -1f;
            StartPrizeAnim();
        }

        if (timerAfterReward > 0f && (currentTime - timerAfterReward) > 2.5f)
        {
            timerAfterReward = -1f;
            RewardAnimFinished();
        }

        bool touchedScreen = false;

        // A touch that begins during the wait after the last prize ends it early; touches have no
        // effect while prizes are still counting.
        for (int touchIndex = 0, touchCount = Input.touchCount; touchIndex < touchCount; touchIndex++)
        {
            if (Input.GetTouch(touchIndex).phase == TouchPhase.Began)
            {
                touchedScreen = true;
            }
        }

        if (touchedScreen && timerAfterReward > 0f)
        {
            timerAfterReward = -1f;
            RewardAnimFinished();
            touchedScreen = false;
        }
    }
	
	private void LastPrizeTaken()
	{
		tfTotalPrize.text = localTotal.ToString();
	}

	// Use this for initialization
	void Start ()
	{
		// Starts hidden; OnShowSaveMeFirstTime activates the object later.
		panelAnim.Stop();
		missionCompletedFX.gameObject.SetActive(false);
		gameObject.SetActive(false);
	}
	
	// Update is called once per frame
	void Update ()
	{
		for (int i = 0; i < missionsPanels.Length; i++)
		{
			missionsPanels[i].UpdateRays();
		}
		
		UpdatePrizeAnimation();
		
		// The only place in this class that turns a finished PlayExitAnim into DisableAll.
		if (panelAnim.IsPlaying("GameMissionPanelAnimExit"))
		{
			if (panelAnim["GameMissionPanelAnimExit"].normalizedTime >= 1.0f)
			{
				DisableAll();
			}
		}
	}
	
	private void LateUpdate ()
	{
		if(playedClip != null)
		{
			// Copies the clip time every frame, so OnEnable can restore it after the object is
			// reactivated.
			playedClipTime = panelAnim[playedClip].time;
		}
	}
	
	private void OnEnable()
	{
		if(playedClip != null)
		{
			// Restores the saved clip and time and samples it, so the panel shows the same pose on
			// its first frame after reactivation.
			panelAnim.Play(playedClip);
			panelAnim[playedClip].time = playedClipTime;
			panelAnim.Sample();
		}
	}
}
