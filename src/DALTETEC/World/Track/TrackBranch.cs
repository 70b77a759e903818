using System.Collections.Generic;
using UnityEngine;

namespace DALTETEC.World.Track
{
	/// <summary>
	/// Tokens laid end to end; a track position is the distance along them from where the branch began.
	/// </summary>
	public class TrackBranch
	{
		protected List<TrackToken> tokens = new List<TrackToken> ();
		protected float length;

		public float Length
		{
			get { return length; }
		}

		public TrackToken AddToken (Component owner, Vector3 start, Vector3 end)
		{
			TrackToken token = new TrackToken (this, owner, start, end, length);
			tokens.Add (token);
			length += token.length;
			TokensManager.Instance.AddToken (token);
			return token;
		}

		public void RemoveToken (TrackToken token)
		{
			tokens.Remove (token);
			TokensManager.Instance.RemoveToken (token);
		}

		public void Clear ()
		{
			foreach (TrackToken token in tokens)
			{
				TokensManager.Instance.RemoveToken (token);
			}
			tokens.Clear ();
			length = 0.0f;
		}

		public float GetTrackPosition (TrackToken token, float longitudinal)
		{
			return token.beginTrackPosition + longitudinal;
		}

		/// <summary>
		/// Point at trackPosition, trasversal metres to the right, and the track direction there.
		/// Before the first token or past the last one the nearest token is extended.
		/// </summary>
		public void EvaluateAt (float trackPosition, float trasversal, out Vector3 position, out Vector3 tangent)
		{
			int i = tokens.Count - 1;
			while (i > 0 && tokens[i].beginTrackPosition > trackPosition)
			{
				--i;
			}
			TrackToken token = tokens[i];
			position = token.Evaluate (trackPosition - token.beginTrackPosition, trasversal);
			tangent = token.direction;
		}
	}
}
