using UnityEngine;

/// <summary>
/// A slide plant on the track, a trigger the player slides through: it tells her OnSlidePlantStart on
/// entering, OnSlidePlantJump when she passes jumpPoint (the end of the slide, which throws her up) and
/// OnSlidePlantExit on leaving.
/// </summary>
[AddComponentMenu("TorroVex/Obstacles/StrawberrySlidePlant")]
public class StrawberrySlidePlant : MonoBehaviour
{
	/// <summary>The jump comes once the player is past this point along its forward axis.</summary>
	public Transform jumpPoint;

	protected GameObject rider;
	protected bool jumped;

	private void OnTriggerEnter (Collider other)
	{
		if (other.gameObject.CompareTag ("Player"))
		{
			rider = other.gameObject;
			jumped = false;
			rider.SendMessage ("OnSlidePlantStart");
		}
	}

	private void OnTriggerExit (Collider other)
	{
		if (other.gameObject == rider)
		{
			rider = null;
			other.gameObject.SendMessage ("OnSlidePlantExit");
		}
	}

	private void FixedUpdate ()
	{
		if (null != rider && !jumped && Vector3.Dot (rider.transform.position - jumpPoint.position, jumpPoint.forward) >= 0.0f)
		{
			jumped = true;
			rider.SendMessage ("OnSlidePlantJump");
		}
	}
}
