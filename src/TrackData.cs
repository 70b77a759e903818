using UnityEngine;
using DALTETEC.World.Track;

/// <summary>
/// Where an object stands on the track: the token under it, its track position, its side offset
/// (trasversal, positive to the right) and the track point and direction there.
/// </summary>
public class TrackData : MonoBehaviour
{
	public bool IsOnToken { get; private set; }
	public TrackToken Token { get; private set; }
	public float TrackPosition { get; private set; }
	public float Trasversal { get; private set; }
	public Vector3 TokenPosition { get; private set; }
	public Vector3 TokenTangent { get; private set; }

	public void ResetData ()
	{
		IsOnToken = false;
		Token = null;
		TrackPosition = 0.0f;
		Trasversal = 0.0f;
		TokenPosition = Vector3.zero;
		TokenTangent = Vector3.zero;
	}

	public void UpdateData (Vector3 position)
	{
		TokensManager.TokenHit hit = new TokensManager.TokenHit ();
		if (!TokensManager.Instance.GetToken (position, ref hit))
		{
			ResetData ();
			return;
		}
		IsOnToken = true;
		Token = hit.token;
		TrackPosition = hit.token.TrackBranch.GetTrackPosition (hit.token, hit.longitudinal);
		Trasversal = hit.trasversal;
		TokenPosition = hit.token.Evaluate (hit.longitudinal, 0.0f);
		TokenTangent = hit.token.direction;
	}
}
