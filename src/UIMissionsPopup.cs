/*
 * Drives the daily missions popup: when enabled it fills the title, prize amounts and a countdown
 * to the day's end, plays an enter or exit clip on the panel's Animation, and plays prize effects.
 * Every LateUpdate saves the clip name and normalized time, and OnEnable replays them, so a
 * disable/enable resumes where it stopped; removal from the popup stack clears that state. When
 * the enter clip ends, Update starts the in-game panel's prize animation; when the exit clip ends,
 * it pops the popup. Prize 3 waits until the progress bar reaches full width.
 */
using UnityEngine;
using System;
using DALTETEC.Core;

public class UIMissionsPopup : MonoBehaviour {
    
    public UITextField tfTitle;
    public UITextField tfHours;
    public UITextField tfMinutes;
    public UITextField tfSeconds;

    public UITextField tfTimeLabel;
    public UITextField tfDescription;
    public UITextField tfMissionsProgress;
    
    public UINineSlice bar;
    /// <summary>
    /// Full bar width, taken from the bar's authored width on the first OnEnable that gets past the
    /// page check; -1 means it has not been taken yet.
    /// </summary>
    protected float fullBarWidth = -1;
    
    public SpriteRenderer fruitBarIco;
    
    public static bool missionShow = false;

    public GameObject prizeFx1;
    public Animation prizeAnim1;
    public GameObject prizeFx2;
    public Animation prizeAnim2;
    public GameObject prizeFx3;
    public Animation prizeAnim3;
    
    protected UIManager uiMan;
    protected UIPopup popup;
    protected Animation anim;
    /// <summary>
    /// The clip to resume on re-enable and its normalized time, refreshed each LateUpdate; null
    /// means nothing is resumed.
    /// </summary>
    protected string playedClip;
    protected float playedClipTime;

    /// <summary>
    /// Starts the enter clip at its first frame and samples it at once, then refreshes every
    /// nine-slice and text field below this object, inactive ones included, so their layout matches
    /// the sampled pose right away.
    /// </summary>
    public void PlayEnteringAnimation() {
        playedClip = "MissionPanelEnterAnim";
        playedClipTime = 0.0f;
        this.anim.Play(this.playedClip, PlayMode.StopAll);
        this.anim[playedClip].normalizedTime = this.playedClipTime;
        this.anim.Sample();

        UINineSlice[] children = base.gameObject.GetComponentsInChildren<UINineSlice>(true);
        for (int i = 0; i < children.Length; ++i) {
            children[i].LateUpdateSlices();
        }

        UITextField[] fields = base.gameObject.GetComponentsInChildren<UITextField>(true);
        for (int i = 0; i < fields.Length; ++i) {
            fields[i].UpdateText();
        }
    }

    public void PlayExitAnimation() {
        playedClip = "MissionPanelExitAnim";
        playedClipTime = 0.0f;
        this.anim.Play(this.playedClip, PlayMode.StopAll);
        this.anim[playedClip].normalizedTime = this.playedClipTime;
        this.anim.Sample();
    }

    /// <summary>
    /// The value is a fraction of the full bar: 0.5 shows "50%" and half of fullBarWidth. The cast
    /// truncates, so 0.999 shows "99%".
    /// </summary>
    public void UpdateBar(float value) {
        tfMissionsProgress.text = "" + (int)(value*100) + "%";
        bar.width = value * fullBarWidth;
    }
    
    /// <summary>
    /// Prizes 1 and 2 rewind and play their effects at once with the mission sound. Prize 3 only
    /// sets a flag, and Update acts on it once the bar is full. Any other id does nothing.
    /// </summary>
    public void OnPrize(int prizeId) {
        switch (prizeId) {
        case 1:
            prizeFx1.GetComponent<ParticleSystem>().Play();
            prizeAnim1[prizeAnim1.clip.name].normalizedTime = 0;
            prizeAnim1.Sample();
            prizeAnim1.Play();
            UIRoot.Get().GetComponent<StrawberryInterfaceSounds>().PlayDailyMissionCompleted();
            break;
        case 2:
            prizeFx2.GetComponent<ParticleSystem>().Play();
            prizeAnim2[prizeAnim2.clip.name].normalizedTime = 0;
            prizeAnim2.Sample();
            prizeAnim2.Play();
            UIRoot.Get().GetComponent<StrawberryInterfaceSounds>().PlayDailyMissionCompleted();
            break;
        case 3:
            thirdPrizeGiven = true;
            break;
        default:
            break;
        }
    }
    
    /// <summary>
    /// Set by prize 3 and cleared by Update when the final effects fire, so they play once per
    /// prize.
    /// </summary>
    private bool thirdPrizeGiven = false;
    
    /// <summary>
    /// Unity's callback for object's initialization.
    /// </summary>
    void Awake () {        
        this.popup = base.gameObject.GetComponent<UIPopup>();
     
        // The handler rewinds the enter clip and clears the resume state whenever the popup leaves
        // the stack.
        this.popup.onRemoveFromStack.AddTarget(base.gameObject, "UIMissionsPopup_OnRemoveFromStack");
        this.anim = base.gameObject.GetComponent<Animation>();
        // Play, sample at time 0 and stop leave the panel posed at the enter clip's first frame
        // before it is first shown.
        this.anim.Play("MissionPanelEnterAnim");
        this.anim["MissionPanelEnterAnim"].normalizedTime = 0.0f;
        this.anim.Sample();
        this.anim.Stop();
        
    }

    /// <summary> 
    /// Unity's callback for Component's activation
    /// </summary>
    private void OnEnable() {

        string activePageName = Manager<UIManager>.Get().ActivePageName;
        // Only on the in-game and missions pages does the rest of the setup run.
        if (activePageName != "IngamePage" &&
            activePageName != "MissionsPage")
        return;

        // Runs once: the authored width becomes the full width, and the bar starts empty for
        // UpdateBar to grow.
        if(fullBarWidth<0) {
            fullBarWidth = bar.width;
            bar.width = 0;
        }

        fruitBarIco.sprite = Manager<UIDatas>.Get().GetFruitSprite(Manager<StrawberryShopItemsManager>.Get().GetSelectedUnlockFruit().fruitType);

        uiMan = Manager<UIManager>.Get();

        StrawberryMissions.Mission[] missions = null;

        StrawberryMissions strawberryMissions = Manager<StrawberryMissions>.Get();
        strawberryMissions.GetActiveMissions(ref missions);
		

		//list amount of rewarded missions
		int numRewardedMissions = 0;
	    // When every mission is rewarded (for example 3 of 3, or an empty list), the title uses
	    // the completed text and the description is hidden.
	    for( int i=0; i<missions.Length; ++i )
	        if(missions[i].rewarded) numRewardedMissions++;
		
		
        tfTitle.text = StrawberryDataLoader.Instance.GetLocaleString((numRewardedMissions >= missions.Length) ? "daily_missions_completed" : "mission_page_title");
        tfDescription.text = StrawberryDataLoader.Instance.GetLocaleString("mission_page_description");
        tfTimeLabel.text = StrawberryDataLoader.Instance.GetLocaleString("day_ends_in");

        tfDescription.gameObject.SetActive(numRewardedMissions < missions.Length);

        // Split into components, so 2:05:09 shows "2h ", "5m ", "9s"; LateUpdate refreshes these
        // every frame.
        TimeSpan nextDayTime = StrawberryDailyEventsManager.Instance.GetRemainingDailyTime();

        tfHours.text = "" + nextDayTime.Hours+"h ";
        tfMinutes.text = "" + nextDayTime.Minutes+"m ";
        tfSeconds.text = "" + nextDayTime.Seconds+"s";


        transform.FindChild("TopPanel/tfPrizeQuantity1").gameObject.GetComponent<UITextField>().text = UIIngameMissionsPanel.fruitMissionPrize.ToString();
        transform.FindChild("TopPanel/tfPrizeQuantity2").gameObject.GetComponent<UITextField>().text = UIIngameMissionsPanel.coinsMissionPrize.ToString();
        
        
        
        // The in-game missions panel is told about the show only while this popup is on the stack;
        // OnDisable sends the matching hide under the same check.
        if(UIManager.Instance.IsPopupInStack("MissionsPopup")) {
            UIRoot.Instance.ingameMissionPanels.OnShowSaveMeOrMissions();
        }
        
        // Resumes an interrupted clip at its saved normalized time.
        if(playedClip != null) {
            anim.Play(playedClip);
            anim[playedClip].normalizedTime = playedClipTime;
            anim.Sample();
        }
        
    }

    void OnDisable() {            
        anim.Stop();
        if(UIManager.Instance.IsPopupInStack("MissionsPopup")) {
           UIRoot.Instance.ingameMissionPanels.OnHideSaveMeOrMissions();
        }
    }
    
    private void UIMissionsPopup_OnRemoveFromStack(UIPopup _popup) {
        playedClip = null;
        playedClipTime = 0.0f;
        this.anim.Play("MissionPanelEnterAnim");
        this.anim["MissionPanelEnterAnim"].normalizedTime = 0.0f;
        this.anim.Sample();
        this.anim.Stop();
    }
    
    void Update() {
        // Once the bar has grown to full width, the third prize plays its effect and the finished
        // sound, sets the completed title, and sends LastPrizeTaken to the in-game missions panel.
        if (thirdPrizeGiven && bar.width>=fullBarWidth) {
            thirdPrizeGiven = false;
            prizeFx3.GetComponent<ParticleSystem>().Play();
            prizeAnim3[prizeAnim3.clip.name].normalizedTime = 0;
            prizeAnim3.Sample();
            prizeAnim3.Play();
            UIRoot.Get().GetComponent<StrawberryInterfaceSounds>().PlayDailyMissionFinished();
            tfTitle.text = StrawberryDataLoader.Instance.GetLocaleString("daily_missions_completed");
            UIRoot.Instance.transform.FindChild( "IngameMissionsPanel").SendMessage("LastPrizeTaken", SendMessageOptions.DontRequireReceiver);
        }
        
        
        // At the end of the enter clip, the resume state is cleared so a re-enable does not replay
        // it.
        if(playedClip != null && this.anim.IsPlaying("MissionPanelEnterAnim") &&
                this.anim["MissionPanelEnterAnim"].normalizedTime >= 1.0f)
        {
            playedClip = null;
            playedClipTime = 0.0f;
            this.anim.Stop();
            
            UIRoot.Instance.ingameMissionPanels.StartPrizeAnim();
        }

        // The end of the exit clip pops this popup off the stack.
        if(playedClip != null && this.anim.IsPlaying("MissionPanelExitAnim") &&
                this.anim["MissionPanelExitAnim"].normalizedTime >= 1.0f)
        {
            playedClip = null;
            playedClipTime = 0.0f;
            this.anim.Stop();
            
            UIManager.Instance.PopPopup();
        }
    }
    /// <summary>
    /// Unity's late callback to be executed after all updates have been handled.
    /// </summary>
    private void LateUpdate() {
        TimeSpan nextDayTime = StrawberryDailyEventsManager.Instance.GetRemainingDailyTime();

        tfHours.text = "" + nextDayTime.Hours+"h ";
        tfMinutes.text = "" + nextDayTime.Minutes+"m ";
        tfSeconds.text = "" + nextDayTime.Seconds+"s";
        
        // Saved after animation has advanced this frame, for OnEnable to resume from.
        if(playedClip != null)
            playedClipTime = anim[playedClip].normalizedTime;
        
    }
}
