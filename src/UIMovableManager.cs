using UnityEngine;
using DALTETEC.Core;

/// <summary>
/// Class that manages the movable objects in the UI.
/// It encapsulates all the movable objects so that we can let them know
/// that the user is moving one of them.
/// </summary>
[AddComponentMenu("TorroVex/UI/UIMovableManager")]
public class UIMovableManager : Manager<UIMovableManager> {
    
    #region Attributes
    /// <summary>
    /// Cached in OnEnable to turn touch positions into world points.
    /// </summary>
    protected Camera UICamera;
    
    protected PolygonCollider2D spriteDestination;
    
    /// <summary>
    /// The grab offset of each finger, set when its touch begins on an object.
    /// </summary>
    protected Vector2[] movableObjPosOffset = new Vector2[4];

    protected IntrusiveList<UIMovableObject> movables = new IntrusiveList<UIMovableObject>();

    /// <summary>
    /// Non-alloc overlap buffer; hits beyond six colliders at a point are ignored.
    /// </summary>
    protected Collider2D[] movablesBuffer = new Collider2D[6];
    #endregion

    #region Methods

    /** Gets the application instance of this manager */
    public static UIMovableManager Instance {
        get {
            return Manager<UIMovableManager>.Get();
        }
    }
    
    /// <summary>
    /// Unity's activation callback.
    /// </summary>
    private void OnEnable() {
        UICamera = UIManager.Instance.UICamera;
    }

    /// <summary>
    /// Registers a movable object in this manager.
    /// </summary>
    /// <param name="mo">The movable object to register.</param>
    public void AddMovableObject(UIMovableObject mo) {
        movables.Add(mo);
    }
    
    /// <summary>
    /// Sets the receiver of the sprites.
    /// </summary>
    /// <param name="dest">The collider that will receive the sprites</param>
    public void SetSpriteDestination(PolygonCollider2D dest) {
        spriteDestination = dest;
    }

    /// <summary>
    /// Resets all the movable sprites in the table.
    /// Useful to do when the app loses focus or when
    /// it starts (scene loaded).
    /// </summary>
    public void ResetMovables() {
        // Snaps every registered object back at once without the animated return.
        foreach(UIMovableObject mo in movables) {
            mo.ResetMovableObject();
        }
    }

    /// <summary>
    /// Checks if the point is on one of the UI movable sprites available.
    /// In case it affirms, it will return that sprite for later treatment (drag it).
    /// </summary>
    /// <param name="worldPos">The point where the fingure is located at.</param>
    /// <returns>The UIMovableObject detected if the point is inside of it. Returns null if nothing could be found.</returns>
    protected UIMovableObject GetMovableObject(Vector2 worldPos) {
        // Returns the first hit carrying a UIMovableObject; later hits are skipped, so overlapping
        // movables pick by physics result order.
        int hitCount = Physics2D.OverlapPointNonAlloc(worldPos, movablesBuffer, UIManager.Instance.uiLayers);
        UIMovableObject ret = null;
        for(int i = 0; i < hitCount; ++i) {
            UIMovableObject mo = movablesBuffer[i].gameObject.GetComponent<UIMovableObject>();
            if(null == mo)
                continue;

            if(null == ret)
                ret = mo;
        }
        return ret;
    }

    /// <summary>
    /// Checks if the current position has a sprite that can be dragged.
    /// It's useful for when we release the finger and we want to know
    /// if we drop it inside of a possible drop zone.
    /// </summary>
    /// <param name="pos">The position to verify.</param>
    /// <returns>True if the sprite was dropped inside a droppable container. False if it doesn't.</returns>
    protected bool IsMovableObjectInContainer(Vector3 pos) {
        // True when the drop point overlaps the destination collider; requires
        // SetSpriteDestination to have been called.
        int hitCount = Physics2D.OverlapPointNonAlloc(pos, movablesBuffer, UIManager.Instance.uiLayers);
        bool ret = false;
        for(int i = 0; i < hitCount; ++i) {
            if(movablesBuffer[i].gameObject == this.spriteDestination.gameObject)
                ret = true;
        }
        return ret;
    }
    
    /// <summary>
    /// Main update of the movables.
    /// </summary>
    protected UIMovableObject[] movableObjectUnderFinger = new UIMovableObject[4];
    protected void UpdateMovables() {
        for(int i = 0, count = Input.touchCount; i < count; ++i) {
            Touch touch = Input.GetTouch(i);
            // Finger ids outside the array are skipped to stay in range.
            if(touch.fingerId < 0 || touch.fingerId >= 4)
               continue;
            
            Vector2 pos = touch.position;
            // Drops a tracked object that was deactivated mid-drag so it is not moved or reset.
            if(movableObjectUnderFinger[touch.fingerId] != null &&
                !movableObjectUnderFinger[touch.fingerId].gameObject.activeInHierarchy)
            {
                movableObjectUnderFinger[touch.fingerId] = null;
            }
            
            bool breakContinue = false;
            switch(touch.phase) {
            case TouchPhase.Began:
                Vector2 worldPos = (Vector2)UICamera.ScreenToWorldPoint(pos);
                UIMovableObject mo = GetMovableObject(worldPos);
                if(null != mo) {
                    movableObjectUnderFinger[touch.fingerId] = mo;
                    movableObjectUnderFinger[touch.fingerId].isDragged = true;
                    // Keeps the grab point under the finger rather than snapping the object's
                    // centre to it.
                    movableObjPosOffset[touch.fingerId] = worldPos - (Vector2)movableObjectUnderFinger[touch.fingerId].transform.position;
                }
                // Began, Ended and Canceled go on with the other touches of the frame.
                breakContinue = true;
                break;
            case TouchPhase.Moved:
            case TouchPhase.Stationary:
                if(movableObjectUnderFinger[touch.fingerId] != null) {
                    movableObjectUnderFinger[touch.fingerId].UpdateMovableObjPosition((Vector2)UICamera.ScreenToWorldPoint(pos) - movableObjPosOffset[touch.fingerId]);
                }
                break;
            case TouchPhase.Ended:
                if(movableObjectUnderFinger[touch.fingerId] != null) {
                    movableObjectUnderFinger[touch.fingerId].isDragged = false;
                    // Objects released outside the destination spring back to their start; those
                    // inside stay put.
                    if(!IsMovableObjectInContainer(movableObjectUnderFinger[touch.fingerId].transform.position)) {
                        movableObjectUnderFinger[touch.fingerId].StartResetPosition();
                    }
                    movableObjectUnderFinger[touch.fingerId] = null;
                }
                breakContinue = true;
                break;
            case TouchPhase.Canceled:
                // A cancelled touch also clears its grab offset.
                movableObjPosOffset[touch.fingerId] = Vector2.zero;
                if(movableObjectUnderFinger[touch.fingerId] != null) {
                    movableObjectUnderFinger[touch.fingerId].isDragged = false;
                    if(!IsMovableObjectInContainer(movableObjectUnderFinger[touch.fingerId].transform.position)) {
                        movableObjectUnderFinger[touch.fingerId].StartResetPosition();
                    }
                    movableObjectUnderFinger[touch.fingerId] = null;
                }
                breakContinue = true;
                break;
            default:
                break;
            }
            if(breakContinue) continue;
        }
    }
    #endregion
    
    #region Unity_Callbacks
    
    /// <summary>
    /// Unity initialization callback.
    /// </summary>
    private void Awake() {
        // Runs the base manager's initialization, which the private Awake would otherwise hide.
        base.Awake();
    }

    /// <summary>
    /// Unity's update entry point.
    /// </summary>
    void Update() {
        UpdateMovables();
    }
    #endregion
}
