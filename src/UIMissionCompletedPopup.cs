/*
 * Drives the mission-completed popup. The child particle effects play on show and stop on hide,
 * the rays object spins every frame, and the collect button plays a click and pops the top popup.
 */
using UnityEngine;

public class UIMissionCompletedPopup : MonoBehaviour 
{
    public UITextField tfTitle;
    public UITextField tfSubtitle;
    public UITextField tfQuantity;
    public UITextField tfCollect;
    public SpriteRenderer icon;
    public GameObject rays;

    protected ParticleSystem[] starsFX;
    protected float raysZRotation;
    protected float raysInZRotation;

    void UpdateRays(float dt)
    {
        // Turns 15 degrees per second of master time. The angle keeps decreasing and is never
        // wrapped.
        raysZRotation -= dt * 15.0f;
        rays.transform.eulerAngles = new Vector3(0.0f, 0.0f, raysZRotation);
    }

    void Signal_OnCollectButtonRelease(UIButton button)
    {
        Manager<UIRoot>.Get().GetComponent<StrawberryInterfaceSounds>().PlayClick();
        Manager<UIManager>.Get().PopPopup();
    }

	private void Awake ()
	{
        // Passing true also collects particle systems on inactive children.
        starsFX = transform.GetComponentsInChildren<ParticleSystem>(true);
    }

    // Called when the page is shown, when the UI Manager has finished all animations
    private void OnShow(UIPopup popup)
    {
        foreach(ParticleSystem ps in starsFX)
        {
            ps.Play();
        }

        int total = 3;
        int completed = 2;

        // Fill texts
        tfTitle.text = StrawberryDataLoader.Instance.GetLocaleString("amazing");
        tfSubtitle.text = completed + "/" + total + " mission completed";
        tfCollect.text = StrawberryDataLoader.Instance.GetLocaleString("collect");

        tfQuantity.text = "300";
    }



    // Called when the page is disabled, after hide animation has finished
    private void OnHide(UIPopup popup)
    {
        foreach (ParticleSystem ps in starsFX)
        {
            ps.Stop();
        }
    }

    private void Update()
    {
        UpdateRays(TimeManager.Instance.MasterSource.DeltaTime);
    }
}
