using UnityEngine;

/// <summary>
/// On an obstacle collider whose top bounces the player up: StrawberryPlayer gives the bounce and a coin,
/// and this plays the mushroom's animation, if it has one.
/// </summary>
[AddComponentMenu("TorroVex/Obstacles/StrawberryMushroom")]
public class StrawberryMushroom : MonoBehaviour
{
	// StrawberryPlayer
	private void OnJumpOnMushroom ()
	{
		Animation bounce = GetComponentInChildren<Animation> ();
		if (null != bounce)
		{
			bounce.Play ();
		}
	}
}
