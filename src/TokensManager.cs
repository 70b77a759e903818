using System.Collections.Generic;
using UnityEngine;
using DALTETEC.World.Track;

/// <summary>
/// Knows every token laid on the tracks and finds the one a world point lies on.
/// </summary>
public class TokensManager : Manager<TokensManager>
{
	public struct TokenHit
	{
		public TrackToken token;
		public float longitudinal;
		public float trasversal;
	}

	protected List<TrackToken> tokens = new List<TrackToken> ();

	public static TokensManager Instance
	{
		get { return Get (); }
	}

	public void AddToken (TrackToken token)
	{
		tokens.Add (token);
	}

	public void RemoveToken (TrackToken token)
	{
		tokens.Remove (token);
	}

	/// <summary>
	/// The token nearest to point; longitudinal and trasversal are the point's offsets along and
	/// across it. False when no token exists.
	/// </summary>
	public bool GetToken (Vector3 point, ref TokenHit hit)
	{
		float bestSqDistance = float.MaxValue;
		foreach (TrackToken token in tokens)
		{
			Vector3 delta = point - token.start;
			float longitudinal = Vector3.Dot (delta, token.direction);
			float sqDistance = (delta - token.direction * Mathf.Clamp (longitudinal, 0.0f, token.length)).sqrMagnitude;
			if (sqDistance < bestSqDistance)
			{
				bestSqDistance = sqDistance;
				hit.token = token;
				hit.longitudinal = longitudinal;
				hit.trasversal = Vector3.Dot (delta, token.right);
			}
		}
		return bestSqDistance < float.MaxValue;
	}
}
