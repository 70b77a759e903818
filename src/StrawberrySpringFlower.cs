using UnityEngine;

/// <summary>
/// The watering-can boost (a pooled object): a spring flower that throws the player in an arc along the
/// track, spawning the coins of its SpringFlowerCoin children on the way. When the throw is over it tells
/// the player and the camera OnWateringCanEnd, frees the coins not taken and goes back to its pool.
/// </summary>
[AddComponentMenu("TorroVex/Bonuses/StrawberrySpringFlower")]
public class StrawberrySpringFlower : MonoBehaviour
{
	/// <summary>Height of the top of the throw above the flower.</summary>
	public float height = 6.0f;
	/// <summary>Time of the throw at speed factor 1; like the coins' time offsets it shrinks as the run speeds up.</summary>
	public float duration = 2.0f;

	protected StrawberryCharacter character;
	protected SpringFlowerCoin[] coins;
	protected float startTime;
	protected float throwTime;

	public void Spawn (Vector3 pos, Quaternion rot)
	{
		transform.position = pos;
		transform.rotation = rot;
		StrawberryPlayer player = StrawberryGame.Instance.player;
		character = player.GetComponent<StrawberryCharacter> ();
		startTime = Time.fixedTime;
		float oneOverSpeedFactor = 1.0f / player.GetSpeedFactor ();
		throwTime = duration * oneOverSpeedFactor;
		coins = GetComponentsInChildren<SpringFlowerCoin> (true);
		foreach (SpringFlowerCoin coin in coins)
		{
			coin.Initialize (startTime, oneOverSpeedFactor);
		}
	}

	/// <summary>Height of the throw at a fixed time: a parabola from the flower up and back down.</summary>
	public float GetHeight (float time)
	{
		float u = Mathf.Clamp01 ((time - startTime) / throwTime);
		return transform.position.y + 4.0f * height * u * (1.0f - u);
	}

	private void FixedUpdate ()
	{
		float now = Time.fixedTime;
		bool riding = character.IsWateringCanActive ();
		if (riding && now - startTime < throwTime)
		{
			foreach (SpringFlowerCoin coin in coins)
			{
				coin.SpawnCoinIfNeeded (now);
			}
			return;
		}
		// A throw cut short (the run quit, a crash) ends without the messages.
		if (riding)
		{
			StrawberryGame.Instance.player.gameObject.SendMessage ("OnWateringCanEnd");
			StrawberryGame.Instance.playerCamera.gameObject.SendMessage ("OnWateringCanEnd");
		}
		foreach (SpringFlowerCoin coin in coins)
		{
			coin.Clear ();
		}
		StrawberryPoolObject poolObject = GetComponent<StrawberryPoolObject> ();
		poolObject.PoolCollection.Free (poolObject);
	}
}
