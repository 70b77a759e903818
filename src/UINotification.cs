/*
 * Runs a timed notification popup by advancing its clip time by hand each frame, scaled by speed,
 * and sampling the Animation at that time while the Animation's own speed stays 0. Crossing
 * kEnterTime plays the notification sound; crossing kExitTime plays it again and sends
 * OnNotificationExit. At the clip's end the popup is popped and the time rewinds. A tap outside
 * buttons during the waiting part jumps to the exit. With a cake placeholder set, a recipe cake is
 * borrowed under it while enabled and returned on disable.
 */
using UnityEngine;

/// <summary>
/// Timed notification that enters, waits, then exits; the clip is driven by hand through clipTime
/// and never by the animation's own speed.
/// </summary>
[RequireComponent (typeof(Animation))]
[RequireComponent (typeof(UIPopup))]
[AddComponentMenu("TorroVex/UI/UINotification")]
public class UINotification : MonoBehaviour {
    private const int kCakesSortingOrderDelta = -9;
    
    public float speed = 1.0f;
    public float cakeScale = 0.3f;
    
    private const float kEnterTime = 0.05f;
    private const float kExitTime = 1.65f;
    
    public UITextField textField;
    /// The locale string to fill the textField with
    public string localeString;
    
    public UITextField textFieldDescr;
    /// The locale string to fill the textFieldDescription with
    public string localeStringDescr;
    
    public Transform cakePlaceholder;
    public bool isSaveMe = false;

	/// The normalized progress of the current notification between its entry and its exit
    public float GetNotificationDurationTime() {
        // Maps the waiting span from 0.2 to kExitTime onto 0 to 1, so a clip time of 0.925 gives
        // 0.5. The minimum with clipTimeBeforeExit freezes the value once the exit has started.
        return Mathf.InverseLerp(0.2f, kExitTime, Mathf.Min(clipTimeBeforeExit, clipTime));
    }

    public void ResetTime() {
        // 0.2 is the start of the waiting span, so the duration reads 0 after this call.
        clipTimeBeforeExit = clipTime = 0.2f;
    }

    protected UIPopup popup;
	
    /// <summary>
    /// Unity's initialization callback.
    /// </summary>
    void Awake () {
        this.popup = gameObject.GetComponent<UIPopup>();
		
		this.anim = gameObject.GetComponent<Animation>();
        if (this.anim.clip != null) {
            this.clip = this.anim.clip.name;
            this.anim.Stop();
        }
        clipTimeBeforeExit = clipTime = 0f;
		
        this.popup.onRemoveFromStack.AddTarget(gameObject, "UINotification_OnRemoveFromStack");

        if (isSaveMe) {
            // Stretches the 1.6 units of clip time between the enter and exit marks over the
            // save-me wait; a wait of 4 seconds gives speed 0.4.
            speed = 1.6f/StrawberryDataLoader.Instance.saveMeData.waitTime;
        }
    }

    protected Animation anim;
    protected string clip;
    protected float clipTime;
    protected float clipTimeBeforeExit;
    
    protected Transform cakePrevParent;
    protected Vector3 cakePrevLocalPos;
    protected Vector3 cakePrevLocalScale;
    
    /// <summary>
    /// Unity's activation callback.
    /// </summary>
    void OnEnable() {
        this.anim.Play(this.clip);
        // With speed 0 the Animation never advances on its own; LateUpdate sets its time instead.
        this.anim[this.clip].time = clipTime;
        this.anim[this.clip].speed = 0;
        this.anim.Sample();

        if (textField != null) {
            this.textField.text = StrawberryDataLoader.Instance.GetLocaleString(localeString);
        }
        if (textFieldDescr != null) {
            this.textFieldDescr.text = StrawberryDataLoader.Instance.GetLocaleString(localeStringDescr);
        }

        if (cakePlaceholder != null) {
            UICake c = StrawberryRecipesManager.Instance.GetSingleRecipe();
            if (c != null) {
                Transform t = c.transform;
                // The cake's parent, local position and scale are kept so OnDisable can put it
                // back.
                cakePrevParent = t.parent;
                cakePrevLocalPos = t.localPosition;
                cakePrevLocalScale = t.localScale;
                t.parent = cakePlaceholder;
                t.localPosition = Vector3.zero;
                t.localScale = Vector3.one * cakeScale;
                c.Show(kCakesSortingOrderDelta);
            }
        }
    }
    
    void OnDisable() {
        if (cakePlaceholder != null) {
            UICake[] cs = cakePlaceholder.gameObject.GetComponentsInChildren<UICake>(true);
            // Restores the first cake found under the placeholder, inactive ones included, to the
            // saved parent, position and scale.
            UICake c = cs.Length == 0 ? null : cs[0];
            if (c != null) {
                Transform t = c.transform;
                t.parent = cakePrevParent;
                t.localPosition = cakePrevLocalPos;
                t.localScale = cakePrevLocalScale;
                c.Hide(kCakesSortingOrderDelta);
            }
            cakePrevParent = null;
        }
        
        anim.Stop();
    }
    
    void LateUpdate() {
        if (anim.isPlaying) {
            bool skipToExit = false;
            
            // A skip is allowed only in the waiting span and while this popup is in front; a new
            // touch that is not over a button triggers it.
            if (clipTime > 0.2f && clipTime <= kExitTime &&
                this.popup == UIManager.Instance.FrontPopup)
            {
                for(int i = 0, count = Input.touchCount; i < count; ++i) {
                    Touch touch = Input.GetTouch(i);
                    switch(touch.phase) {
                    case TouchPhase.Began:
                        skipToExit = !UIManager.Instance.IsButtonUnder(touch.position);
                        break;
                    default:
                        break;
                    }
                    if(skipToExit) break;
                }
            }

            float length = anim[clip].length;
            float prev = clipTime;

            // clipTimeBeforeExit stops following once the exit starts, so the duration getter stays
            // at its last waiting value.
            if (clipTime < kExitTime)
                clipTimeBeforeExit = clipTime;
            if (skipToExit) {
                if (!isSaveMe) StrawberryTrack.Instance.OnNotificationClosed();
                clipTime = kExitTime;
            } else {
                clipTime += TimeManager.Instance.MasterSource.DeltaTime * speed;
            }
            

            // Clamped so sampling never goes past the clip's end.
            anim[clip].time = Mathf.Min(length, clipTime);
            
            // Each sound fires only on the frame when clip time crosses its mark.
            if (prev <= kEnterTime && clipTime > kEnterTime) {
                UIRoot.Instance.gameObject.GetComponent<StrawberryInterfaceSounds>().PlayNotificationPopup();
            }
            if (prev <= kExitTime && clipTime > kExitTime) {
                UIRoot.Instance.gameObject.GetComponent<StrawberryInterfaceSounds>().PlayNotificationPopup();
                gameObject.SendMessage("OnNotificationExit", SendMessageOptions.DontRequireReceiver);
            }
            
            // After the end the popup is popped and clipTime rewinds for the next use.
            if (clipTime >= length) {
                clipTime = 0;
                UIManager.Instance.PopPopup();
            }
        }
    }

	/// <summary>
	/// Called when the Popup which this notification is on is removed from the popup stack
	/// </summary>
    void UINotification_OnRemoveFromStack(UIPopup self) {
        // Rewinds so the next show starts from the first frame.
        clipTime = 0.0f;
    }

	#region AndroidBackButton
	private void OnAndroidBackButtonRelease()
	{
	}
	#endregion
}
