using UnityEngine;

/// <summary>
/// The ambient butterflies (a pooled object) that the track places beside the lanes every 120-150 m: they
/// stay where they were placed and go back to their pool once the player has run keepBehind metres past
/// the track position given by OnButterfliesPlaced.
/// </summary>
[RequireComponent(typeof(StrawberryPoolObject))]
[AddComponentMenu("TorroVex/Misc/StrawberryButterflies")]
public class StrawberryButterflies : MonoBehaviour
{
	public float keepBehind = 20.0f;

	protected float trackPosition;

	// StrawberryTrack
	private void OnButterfliesPlaced (float placedTrackPosition)
	{
		trackPosition = placedTrackPosition;
	}

	private void Update ()
	{
		if (StrawberryGame.Instance.player.GetTrackPosition () > trackPosition + keepBehind)
		{
			StrawberryPoolObject poolObject = GetComponent<StrawberryPoolObject> ();
			poolObject.PoolCollection.Free (poolObject);
		}
	}
}
