using UnityEngine;
using DALTETEC.Core;

namespace DALTETEC.Neverending
{
	/// <summary>
	/// Runs on the track: each LateUpdate projects the object onto the track (trackData) and finds
	/// the block it is on; entering another block invokes onBlockChanged with this GameObject.
	/// </summary>
	[RequireComponent(typeof(TrackData))]
	public class NeverendingPlayer<W, E, BD, BrD, O> : MonoBehaviour where BD : NeverendingBlockData<E>
	{
		public Signal onBlockChanged = Signal.Create<GameObject> ();

		protected TrackData trackData;
		protected NeverendingBlock<W, E, BD> activeBlock;

		public float GetTrackPosition ()
		{
			return trackData.TrackPosition;
		}

		public NeverendingBlock<W, E, BD> GetActiveBlock ()
		{
			return activeBlock;
		}

		/// <summary>
		/// How hard the blocks chosen for this player may be (compared with the blocks' difficulty range).
		/// </summary>
		public virtual int GetDifficulty ()
		{
			return 0;
		}

		protected virtual void Awake ()
		{
			trackData = GetComponent<TrackData> ();
		}

		protected virtual void LateUpdate ()
		{
			trackData.UpdateData (transform.position);
			NeverendingBlock<W, E, BD> block = trackData.IsOnToken ? trackData.Token.owner as NeverendingBlock<W, E, BD> : null;
			if (block != activeBlock)
			{
				activeBlock = block;
				if (null != block)
				{
					onBlockChanged.Invoke (gameObject);
				}
			}
		}
	}
}
