using UnityEngine;
using DALTETEC.Core;

/// <summary>
/// Class that handles any value in the UI that the user can interact with.
/// This does not encapsulate any BoxCollider in it because it has to be on the
/// same object where it's sprite is. The UIMovableManager will verify
/// the existence of UIMovableObjects so that it knows we're able to move 
/// it around if the user does want to.
/// </summary>
[RequireComponent(typeof(BoxCollider2D))]
[AddComponentMenu("TorroVex/UI/UIMovableObject")]
public class UIMovableObject : IntrusiveListNode<UIMovableObject> {

    #region Hard_Values
    /// The speed in which the objects will reset their positions to the
    /// initial position they were on.
    protected const float resetSpeed = 5f;
    #endregion
    
    #region Attributes
    [System.NonSerialized]
    public bool isDragged = false;
    protected Vector3 startPosition;
    protected bool isInContainer = false;
    protected bool haveToResetPosition = false;
    protected Vector2 deltaPos;
    protected Vector3 lastPos;
    
    /// <summary>
    /// -1 means no reset animation is in progress.
    /// </summary>
    protected float resetPositionStartTime = -1;
    #endregion

    #region Methods
    /// <summary>
    /// Verifies if this object contains the pos in it.
    /// </summary>
    /// <param name="pos">The pos to veryfi.</param>
    /// <returns>True if this object contains the pos in it. False otherwise.</returns>
    public bool Contains(Vector3 pos) {
        return this.collider2D.OverlapPoint(pos);
    }

    /// <summary>
    /// Sets the new position of the movable.
    /// </summary>
    /// <param name="newPos">The new position to be set.</param>
    public void UpdateMovableObjPosition(Vector2 newPos) {
        
        transform.position = newPos;
    }

    /// <summary>
    /// Starts moving the object back to its initial position.
    /// </summary>
    public void StartResetPosition() {
        // Reset timing uses the master time source so it follows its time, not Unity's raw clock.
        resetPositionStartTime = TimeManager.Instance.MasterSource.TotalTime;
        // Saves where the glide starts; Update lerps from lastPos, so deltaPos is not used for it.
        deltaPos = startPosition - transform.position;
        lastPos = transform.position;
        haveToResetPosition = true;
    }

    /// <summary>
    /// Resets the position of the movable objects and all it's members.
    /// </summary>
    public void ResetMovableObject() {

        transform.position = startPosition;
        isDragged = false;
        resetPositionStartTime = -1;
        haveToResetPosition = false;
        isInContainer = false;
    }
    #endregion
    
    #region Unity_Callbacks
    /// <summary>
    /// Unity's initialization callback.
    /// </summary>
    void Awake() {
        // The scene position at Awake is the home position all resets return to.
        startPosition = gameObject.transform.position;
        // Needs the manager to exist when this Awake runs.
        UIMovableManager.Instance.AddMovableObject(this);
    }

    /// <summary>
    /// Unity's main update loop.
    /// </summary>
    private void Update() {

        if (haveToResetPosition) {
            // Elapsed time is clamped to 0..1 before scaling, so t reaches 1 after 0.2 s at speed
            // 5 and then stays at 5; Lerp clamps t, so it stops at the start.
            float t = Mathf.Clamp01(TimeManager.Instance.MasterSource.TotalTime - resetPositionStartTime)*resetSpeed;
            UpdateMovableObjPosition(Vector3.Lerp(lastPos, startPosition, t));
            // Only x and y are compared, so a depth difference does not keep the reset running.
            haveToResetPosition = ((Vector2)this.gameObject.transform.position != (Vector2)this.startPosition);
        }

    }
    #endregion
}
