/*
 * Shows a localized max-decoration message, plays the anchor clip from its start on show, and pops
 * the popup once master time has passed the clip's length; hiding cancels that timer.
 */
using UnityEngine;

public class UINotifyDecorations : MonoBehaviour {
	public UITextField tfDescription;

	protected Animation anim;
	
	protected float animTimer = -1;
	
	void Awake() {
		this.anim = transform.FindChild( "TopAnchor").animation;
		this.anim[this.anim.clip.name].time = 0;
		this.anim.Sample();
	}

	void OnShow(UIPopup popup) {
		tfDescription.text = StrawberryDataLoader.Instance.GetLocaleString( "popup_stickerbook_max_decoration");
		
		this.animTimer = TimeManager.Instance.MasterSource.TotalTime;
		this.anim[this.anim.clip.name].time = 0;
		this.anim.Sample();
		this.anim.Play();
	}

	void OnHide(UIPopup popup) {
		this.animTimer = -1;
	}

	void Update() {
		if(animTimer > 0 && TimeManager.Instance.MasterSource.TotalTime-animTimer >= this.anim[this.anim.clip.name].length) {
			this.animTimer = -1;
			Manager<UIManager>.Get().PopPopup();
		}
	}}
