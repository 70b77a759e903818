using System.Collections;
using UnityEngine;

/// <summary>
/// The player's puppy (tag "Puppy", a kinematic Rigidbody and a trigger collider). Off the run it sits
/// where the scene put it beside the player; on the run it follows her, taking her lane changes with a
/// lag, so its collider takes bonuses she misses. It barks before coins get doubled and wears the puppy
/// skin chosen in the shop.
/// </summary>
[RequireComponent(typeof(AudioSource))]
[AddComponentMenu("TorroVex/Player/StrawberryPuppy")]
public class StrawberryPuppy : MonoBehaviour
{
	/// <summary>Place while running, in the player's frame (x to her right, z ahead).</summary>
	public Vector3 runOffset = new Vector3 (0.6f, 0.0f, -1.0f);
	/// <summary>Time taken to follow a side move of the player.</summary>
	public float sideLag = 0.15f;
	public float jumpHeight = 1.0f;
	public float gravity = 30.0f;
	/// <summary>Least time between two coin doublings.</summary>
	public float doublingInterval = 10.0f;

	protected StrawberryPlayer player;
	protected StrawberryCharacter character;
	protected AudioSource barkSound;
	protected Vector3 idleOffset;
	protected float side, sideVelocity;
	protected float hop, hopVelocity;
	protected float nextDoublingTime;
	protected bool switchingSkin;

	public bool IsSwitchingSkin ()
	{
		return switchingSkin;
	}

	public float GetNextDoublingTime ()
	{
		return nextDoublingTime;
	}

	public void IncrementNextDoublingTime ()
	{
		nextDoublingTime = TimeManager.time + doublingInterval;
	}

	/// <summary>Shows the puppy wearing the skin with this shop id.</summary>
	public IEnumerator Enable (string skinId)
	{
		switchingSkin = true;
		gameObject.SetActive (true);
		StrawberryPuppySkin current = GetComponentInChildren<StrawberryPuppySkin> ();
		if (null == current || current.GetComponent<StrawberryShopItem> ().id != skinId)
		{
			if (null != current)
			{
				DestroyImmediate (current.gameObject);
			}
			yield return new WaitForEndOfFrame ();

			StrawberryShopItem skin;
			if (StrawberryShopItemsManager.Instance.TryGetShopItem (skinId, out skin))
			{
				skin = skin.Clone ();
				skin.gameObject.tag = "PuppySkin";
				skin.gameObject.SetActive (true);
				skin.transform.parent = transform;
				skin.transform.localPosition = Vector3.zero;
				skin.transform.localRotation = Quaternion.identity;
			}
		}
		switchingSkin = false;
	}

	public IEnumerator Disable ()
	{
		gameObject.SetActive (false);
		yield break;
	}

	protected void Hop ()
	{
		hopVelocity = Mathf.Sqrt (2.0f * gravity * jumpHeight);
	}

	// StrawberryTrack
	private void OnPuppyBark ()
	{
		SoundsManager.Instance.PlaySource (barkSound);
	}

	// StrawberryPlayer
	private void OnJumpOnMushroom ()
	{
		Hop ();
	}

	private void OnSlidePlantStart ()
	{
		hop = 0.0f;
		hopVelocity = 0.0f;
	}

	private void OnSlidePlantJump ()
	{
		Hop ();
	}

	private void Start ()
	{
		player = GameObject.FindGameObjectWithTag ("Player").GetComponent<StrawberryPlayer> ();
		character = player.GetComponent<StrawberryCharacter> ();
		barkSound = GetComponent<AudioSource> ();
		idleOffset = player.transform.InverseTransformPoint (transform.position);
	}

	private void FixedUpdate ()
	{
		float dt = Time.fixedDeltaTime;
		if (hop > 0.0f || hopVelocity > 0.0f)
		{
			hopVelocity -= gravity * dt;
			hop = Mathf.Max (0.0f, hop + hopVelocity * dt);
			if (0.0f == hop)
			{
				hopVelocity = 0.0f;
			}
		}

		Transform playerTransform = player.transform;
		Vector3 right = playerTransform.right;
		Vector3 pos;
		StrawberryCharacter.State state = character.GetState ();
		if (StrawberryCharacter.State.Idle == state || StrawberryCharacter.State.StartScene == state)
		{
			pos = playerTransform.TransformPoint (idleOffset);
			side = Vector3.Dot (pos, right);
			sideVelocity = 0.0f;
		}
		else
		{
			// Where the player will be after this physics step.
			Rigidbody body = player.rigidbody;
			Vector3 target = body.position + body.velocity * dt;
			float targetSide = Vector3.Dot (target, right);
			side = Mathf.SmoothDamp (side, targetSide + runOffset.x, ref sideVelocity, sideLag, Mathf.Infinity, dt);
			pos = target + right * (side - targetSide) + playerTransform.forward * runOffset.z;
			pos.y = character.GetGroundPosition ().y + runOffset.y + hop;
		}
		transform.position = pos;
		transform.rotation = playerTransform.rotation;
	}
}
