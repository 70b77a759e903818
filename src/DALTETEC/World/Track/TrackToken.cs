/*
 * Describes one straight track segment and turns along-track and sideways offsets into world
 * positions.
 */
using UnityEngine;

namespace DALTETEC.World.Track
{
	/// <summary>
	/// A straight piece of a branch, from start along direction for length metres.
	/// </summary>
	public class TrackToken
	{
		public TrackBranch TrackBranch;
		public Component owner;
		public Vector3 start;
		public Vector3 direction;
		public Vector3 right;
		public float length;
		public float beginTrackPosition;

		public TrackToken (TrackBranch branch, Component owner, Vector3 start, Vector3 end, float beginTrackPosition)
		{
			TrackBranch = branch;
			this.owner = owner;
			this.start = start;
			// Length is taken before normalising: start (0,0,0) and end (0,0,10) give length 10
			// and direction (0,0,1).
			direction = end - start;
			length = direction.magnitude;
			direction /= length;
			// Crossing up with direction (0,0,1) gives right (1,0,0), the sideways axis Evaluate
			// uses.
			right = Vector3.Cross (Vector3.up, direction).normalized;
			this.beginTrackPosition = beginTrackPosition;
		}

		public Vector3 Evaluate (float longitudinal, float trasversal)
		{
			return start + direction * longitudinal + right * trasversal;
		}
	}
}
