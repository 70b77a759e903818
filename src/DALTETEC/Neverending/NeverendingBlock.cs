using System;
using UnityEngine;
using DALTETEC.World.Track;

namespace DALTETEC.Neverending
{
	/// <summary>
	/// A piece of track. It is entered at its own transform and left at one of its exits; the
	/// track copies it from a prototype, places it at the previous block's exit and reuses it
	/// once it is cleared.
	/// </summary>
	public class NeverendingBlock<W, E, BD> : MonoBehaviour where BD : NeverendingBlockData<E>
	{
		public Transform[] exits;

		[NonSerialized]
		public NeverendingBlock<W, E, BD>[] nextBlocksInBranch;
		[NonSerialized]
		public NeverendingBlock<W, E, BD> prevBlockInBranch;

		internal NeverendingBlock<W, E, BD> prototype;
		internal TrackToken token;
		protected BD blockData;
		protected E environment;
		protected int configuration;
		protected float beginTrackPosition;

		public BD data
		{
			get
			{
				if (null == blockData)
				{
					blockData = GetComponent<BD> ();
				}
				return blockData;
			}
		}

		public float GetBeginTrackPosition ()
		{
			return beginTrackPosition;
		}

		public float GetEndTrackPosition (int exit)
		{
			return beginTrackPosition + Vector3.Distance (transform.position, exits[exit].position);
		}

		public float GetMaxEndTrackPosition ()
		{
			float max = beginTrackPosition;
			for (int i = 0; i < exits.Length; ++i)
			{
				max = Mathf.Max (max, GetEndTrackPosition (i));
			}
			return max;
		}

		public void GetAnchor (int exit, out Vector3 position, out Quaternion rotation)
		{
			position = exits[exit].position;
			rotation = exits[exit].rotation;
		}

		public NeverendingBlockConfiguration GetActiveCofiguration ()
		{
			return data.configurations[configuration];
		}

		public E GetActiveEnvironment ()
		{
			return environment;
		}

		/// <summary>
		/// Called by the track once the block is placed: shows it in the given configuration.
		/// </summary>
		protected internal virtual void SetupBlock (E environment, float beginTrackPosition, int configuration)
		{
			this.environment = environment;
			this.beginTrackPosition = beginTrackPosition;
			this.configuration = configuration;
			if (null == nextBlocksInBranch)
			{
				nextBlocksInBranch = new NeverendingBlock<W, E, BD>[exits.Length];
			}
			Array.Clear (nextBlocksInBranch, 0, nextBlocksInBranch.Length);
			gameObject.SetActive (true);
		}
	}
}
