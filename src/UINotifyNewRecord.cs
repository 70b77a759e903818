/*
 * Plays a new-record title animation started by StartAnimation and keeps its time each LateUpdate
 * so OnEnable can resume it. When the animation finishes, the active page, if it is an in-game
 * page, animates its anchors in, and the popup is popped. An animTimer of -1 means not running.
 */
using UnityEngine;

public class UINotifyNewRecord : MonoBehaviour {
	
	public UITextField tfNewRecordTitle;
	
	protected Animation anim;
	protected string clip;
	
	protected float animTimer;
	
	void Awake() {
		anim = transform.FindChild("TopAnchor").animation;
		clip = anim.clip.name;
		anim[clip].time = 0;
		anim.Sample();
		
		animTimer = -1;
	}

	public void StartAnimation() {
		anim.Play();
		anim[clip].time = 0;
		anim.Sample();
		animTimer = 0;
	}

	void OnShow(UIPopup popup) {
		tfNewRecordTitle.text = StrawberryDataLoader.Instance.GetLocaleString("popup_new_record");
		// The stroke child mirrors the title text.
		tfNewRecordTitle.transform.FindChild("tfStroke").GetComponent<UITextField>().text = tfNewRecordTitle.text;
	}

	void OnHide(UIPopup popup) {
	}

	void OnEnable() {
		if(animTimer >= 0) {
			anim.Play(clip);
			anim[clip].time = animTimer;
			anim.Sample();
		}
	}
	
	void OnDisable() {
		anim.Stop();
	}
	
	void Update() {
		if(anim.isPlaying && anim[clip].normalizedTime >= 1) {
			
			UIManager uiMan = UIManager.Instance;
			
			UIIngamePage page = uiMan.ActivePage.GetComponent<UIIngamePage>();
			if(page != null) {
				page.StartAnchorsAnimationIn();
			}
			
			animTimer = -1;
			uiMan.PopPopup();
		}
	}
	
	void LateUpdate() {
		if(anim.isPlaying) animTimer = anim[clip].time;
	}
}
