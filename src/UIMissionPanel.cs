/*
 * Styles one mission row by state and can spin its optional rays. SetState switches the
 * backgrounds, the check mark, the colors and the optional rays and prize icon, and UpdateRays
 * rotates the rays.
 */
using UnityEngine;

public class UIMissionPanel : MonoBehaviour
{
    public UITextField  tfDescription;
    public UITextField  tfLeft;
    public UITextField  tfTotal;
    public UITextField  tfPartial;
    public GameObject   bgActive;
    public GameObject   bgComplete;
    public GameObject   check;
    public SpriteRenderer Icon;
    public SpriteRenderer prizeIcon;
    public Transform      rays;
    
    protected float raysZRotation;

    /// <summary>
    /// NormalTextColor is yellow-green, and WhiteAlpha is white at 40% opacity, used to dim
    /// rewarded rows.
    /// </summary>
    protected static readonly Color NormalTextColor = new Color(0.96f, 1, 0, 1);
    protected static readonly Color WhiteAlpha      = new Color(1, 1, 1, 0.4f);
    protected static readonly Color White = (Color)Vector4.one;

    /// <summary>
    /// A Rewarded row shows the complete background and the check mark, drawn in WhiteAlpha. Any
    /// other state shows the active background with a white icon and NormalTextColor text. Rays and
    /// prize icon appear only for Completed, so they hide again once the mission becomes Rewarded.
    /// </summary>
    public void SetState(StrawberryMissions.MissionStates state)
    {
        bgActive.SetActive(state != StrawberryMissions.MissionStates.Rewarded);
        bgComplete.SetActive(state == StrawberryMissions.MissionStates.Rewarded);
        check.SetActive(state == StrawberryMissions.MissionStates.Rewarded);


        Icon.color = state == StrawberryMissions.MissionStates.Rewarded ? WhiteAlpha : White;
        tfDescription.color = state == StrawberryMissions.MissionStates.Rewarded ? WhiteAlpha : NormalTextColor;
        tfDescription.ApplyParameters();
        tfLeft.color = state == StrawberryMissions.MissionStates.Rewarded ? WhiteAlpha : White;
        tfLeft.ApplyParameters();

        tfTotal.color = state == StrawberryMissions.MissionStates.Rewarded ? WhiteAlpha : NormalTextColor;
        tfTotal.ApplyParameters();


        // tfPartial is optional and is recolored only while it is active in the hierarchy.
        if (tfPartial != null && tfPartial.gameObject.activeInHierarchy)
        {
            tfPartial.color = state == StrawberryMissions.MissionStates.Rewarded ? WhiteAlpha : NormalTextColor;
            tfPartial.ApplyParameters();
        }
        

        if (rays != null)
        {
            rays.gameObject.SetActive(state == StrawberryMissions.MissionStates.Completed);
        }

        if (prizeIcon != null)
        {
            prizeIcon.gameObject.SetActive(state == StrawberryMissions.MissionStates.Completed);
        }
    }

    /// <summary>
    /// There is no Update here, so the rays turn only when this is called. It uses the UI time
    /// source at 15 degrees per second and does nothing if rays is null.
    /// </summary>
    public void UpdateRays()
    {
        if(rays != null) {
            float dt = UIManager.Instance.UITimeSource.DeltaTime;

            raysZRotation -= dt * 15.0f;
            rays.transform.eulerAngles = new Vector3(0.0f, 0.0f, raysZRotation);    
        }
    }
}
