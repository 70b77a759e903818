/*
 * Shows one completed mission per display. AddMissionToShow queues missions, and each OnShow fills
 * the panel from the head of the queue, plays the clip and a sound, and pops the popup when the
 * clip ends. A flag blocks further fills until the popup leaves the stack. LateUpdate saves the
 * clip time so OnEnable can resume it.
 */
using UnityEngine;
using System.Collections.Generic;
using DALTETEC.Core;

public class UINotifyMissionCompleted : MonoBehaviour {
	public UIMissionPanel missionPanel;
	public Animation anim;
	
	protected bool firstFrame;
	
	protected string clipName;
	
	protected bool wasPlaying;
	protected float animTime;

	protected List<StrawberryMissions.Mission> missionsToShow = new List<StrawberryMissions.Mission>();

	public void AddMissionToShow(StrawberryMissions.Mission m) {
		missionsToShow.Add(m);
	}

	void Awake() {
		anim = this.transform.GetComponent<Animation>();
		clipName = anim.clip.name;
		// Replaces any inspector value with the first UIMissionPanel child, hidden until the first
		// Update after a show.
		missionPanel = this.transform.GetComponentsInChildren<UIMissionPanel>()[0];
        missionPanel.gameObject.SetActive(false);
		anim.Play();
		anim[clipName].normalizedTime = 0;
		anim.Sample();
		
		this.anim.Stop();
	}

	protected bool shouldFillMissionPanel = true;

	void OnShow(UIPopup popup) {
		if (!shouldFillMissionPanel) return;
		
		this.firstFrame = true;
		
		this.anim.Play();
		anim[clipName].normalizedTime = 0;
		this.anim.Sample();
		
		this.wasPlaying = true;
		this.animTime = 0;

		UIRoot.Get().GetComponent<StrawberryInterfaceSounds>().PlayIngameMissionDone();
		
		FillMissionPanel();
		
		// Registered on each show and removed in the handler, so at most one registration exists
		// at a time.
		popup.onRemoveFromStack.AddTarget(this.gameObject, "UINotifyMissionCompleted_OnRemoveFromStack");
		
		shouldFillMissionPanel = false;
	}

	void UINotifyMissionCompleted_OnRemoveFromStack(UIPopup popup) {
		this.missionPanel.gameObject.SetActive(false);
			
		shouldFillMissionPanel = true;
		popup.onRemoveFromStack.RemoveTarget(this.gameObject, "UINotifyMissionCompleted_OnRemoveFromStack");
	}

	void OnEnable() {
		if(wasPlaying) {
			this.anim.Play();
			this.anim[clipName].time = this.animTime;
			this.anim.Sample();
		}
	}

	void Update() {
		if(firstFrame) {
			this.missionPanel.gameObject.SetActive(true);
			this.firstFrame = false;
		}
		
		if(this.anim[clipName].normalizedTime >= 1) {
            this.wasPlaying = false;

            Manager<UIManager>.Get().PopPopup();
		}
	}

	void LateUpdate() {
		if(this.wasPlaying) this.animTime = this.anim[clipName].time;
	}

	/// <summary>
	/// At least one mission must be queued. For n 3 of total 5 the panel shows "3" and "/5", and
	/// the description key is daily_mission_ followed by the lowercased clazz.
	/// </summary>
	void FillMissionPanel() {
		missionPanel.tfPartial.gameObject.SetActive(false);
		missionPanel.Icon.sprite = Manager<UIDatas>.Get().GetMissionIcon(missionsToShow[0].clazz);
		missionPanel.tfLeft.text = ""+missionsToShow[0].n;
		missionPanel.tfTotal.text = "/"+missionsToShow[0].total;
		missionPanel.tfDescription.text = StrawberryDataLoader.Instance.GetLocaleString("daily_mission_"+missionsToShow[0].clazz.ToString().ToLower());
		missionPanel.check.SetActive(true);
			
		missionsToShow.RemoveAt(0);
	}

	private void OnAndroidBackButtonRelease()
	{
		Manager<UIManager>.Get().ActivePage.SendMessage("OnAndroidBackButtonRelease", SendMessageOptions.DontRequireReceiver);
	}
}
