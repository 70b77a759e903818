/*
 * When enabled while the active page is "IngamePage", fills a mission panel with the mission at
 * the track's chosen index and picks a prize sprite from how many of the three active missions are
 * no longer in progress. Every frame it spins the rays transform. The mission index from
 * StrawberryTrack is used directly on the three-element array.
 */
using System;
using UnityEngine;


[AddComponentMenu("TorroVex/UI/UICompleteMissionsPopup")]
[RequireComponent(typeof(UINotification))]
public class UICompleteMissionsPopup : MonoBehaviour 
{
    
	public SpriteRenderer prizes;
	public UIMissionPanel missionPanel;
	public Transform rays;

	public Sprite CoinsSprite;
	public Sprite PacketSprite;

	protected float raysZRotation = 0f;

	// Use this for initialization
	void OnEnable () 
	{
		if(!UIManager.Instance.ActivePageName.Equals("IngamePage"))
			return;

		// GetActiveMissions fills this fixed three-slot array through ref, so missions.Length is
		// always 3 below.
		StrawberryMissions.Mission[] missions = new StrawberryMissions.Mission[3];
		StrawberryMissions.Instance.GetActiveMissions(ref missions);
		
		int missionsInProgress = 0;
		
		int missionToShow = StrawberryTrack.Instance.GetMissionToShowIndex();

		// Counts the valid missions still short of their target n.
		for(int i=0;i<missions.Length;++i)
		{
			// Invalid missions are not counted, so they raise the finished total used in the
			// switch just like completed ones.
			if(missions[i].isValid && missions[i].count < missions[i].n)
				missionsInProgress++;
		}

		missionPanel.SetState(StrawberryMissions.MissionStates.InProgress);
		missionPanel.Icon.sprite = Manager<UIDatas>.Get().GetMissionIcon(missions[missionToShow].clazz);

		missionPanel.tfLeft.text		= missions[missionToShow].count.ToString();
		// Single-run missions show the bare total; others show it with a leading slash, e.g. count
		// 4 and total 10 read "4" and "/10".
		missionPanel.tfTotal.text		= missions[missionToShow].singleRun ? missions[missionToShow].total.ToString() : "/"+missions[missionToShow].total.ToString();
		
		missionPanel.tfLeft.gameObject.SetActive(!missions[missionToShow].singleRun);
		missionPanel.tfTotal.gameObject.SetActive(!missions[missionToShow].singleRun);
		missionPanel.tfPartial.gameObject.SetActive(missions[missionToShow].singleRun);

		missionPanel.tfDescription.text	= StrawberryDataLoader.Instance.GetLocaleString("daily_mission_"+missions[missionToShow].clazz.ToString().ToLower()) + (missions[missionToShow].singleRun ? "\n"+StrawberryDataLoader.Instance.GetLocaleString("daily_missions_single_run") : string.Empty);
		// activeInHierarchy also depends on parent objects, so the partial count is written only
		// when the field and its parents are visible.
		if(missionPanel.tfPartial.gameObject.activeInHierarchy)
			missionPanel.tfPartial.text = missions[missionToShow].n.ToString();

		// Scale is reset on every enable so the 0.7 shrink for the packet sprite does not compound
		// across openings.
		prizes.transform.localScale = Vector3.one;
		// Worked case: two missions still in progress gives 3 - 2 = 1 and shows coins. When none
		// are in progress the value is 3, no case matches, and the sprite keeps its previous
		// value.
		switch(missions.Length-missionsInProgress)
		{
			case 0:
				prizes.sprite = Manager<UIDatas>.Get().GetFruitSprite(Manager<StrawberryShopItemsManager>.Get().GetSelectedCharacterFruit());
				break;
			case 1:
				prizes.sprite = CoinsSprite;
				break;
			case 2:
				prizes.sprite = PacketSprite;
				prizes.transform.localScale*=.7f;
				break;
		}
	}

	public void UpdateRays()
	{
		float timeDelta = TimeManager.Instance.MasterSource.DeltaTime;
		float time = TimeManager.Instance.MasterSource.TotalTime;

		// Rotation decreases by 15 degrees per second of master-source time, so the rays turn
		// clockwise at a frame-rate-independent speed.
		raysZRotation -= timeDelta * 15f;
		rays.transform.eulerAngles = new Vector3(0f,0f,raysZRotation);
	}

	// Update is called once per frame
	void Update () 
	{
		UpdateRays();
	}
}
