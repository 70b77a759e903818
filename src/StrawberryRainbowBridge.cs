using UnityEngine;

/// <summary>
/// The rainbow boost (a pooled object): an arc laid from the player along the track. She rides over it,
/// high above the obstacles, for the time given to Spawn; then the bridge tells the player and the camera
/// OnRainbowBridgeEnd and goes back to its pool.
/// </summary>
[AddComponentMenu("TorroVex/Bonuses/StrawberryRainbowBridge")]
public class StrawberryRainbowBridge : MonoBehaviour
{
	/// <summary>Height of the top of the arc above its base.</summary>
	public float height = 5.0f;

	protected StrawberryCharacter character;
	protected float startTime;
	protected float duration;

	/// <summary>Lays the bridge at pos, length long (its model is 1 long) along rot, for a ride of rideDuration.</summary>
	public void Spawn (Vector3 pos, Quaternion rot, float length, float rideDuration)
	{
		transform.position = pos;
		transform.rotation = rot;
		transform.localScale = new Vector3 (1.0f, 1.0f, length);
		character = StrawberryGame.Instance.player.GetComponent<StrawberryCharacter> ();
		startTime = Time.fixedTime;
		duration = rideDuration;
	}

	/// <summary>Height of the ride at a fixed time: up from the base to the top and back down.</summary>
	public float GetHeight (float time)
	{
		return transform.position.y + height * Mathf.Sin (Mathf.PI * Mathf.Clamp01 ((time - startTime) / duration));
	}

	private void FixedUpdate ()
	{
		bool riding = character.IsOnRainbowBridge ();
		if (riding && Time.fixedTime - startTime < duration)
		{
			return;
		}
		// A ride cut short (the run quit, a crash) ends without the messages.
		if (riding)
		{
			StrawberryGame.Instance.player.gameObject.SendMessage ("OnRainbowBridgeEnd");
			StrawberryGame.Instance.playerCamera.gameObject.SendMessage ("OnRainbowBridgeEnd");
		}
		StrawberryPoolObject poolObject = GetComponent<StrawberryPoolObject> ();
		poolObject.PoolCollection.Free (poolObject);
	}
}
