using System;
using System.Collections.Generic;
using UnityEngine;
using DALTETEC.Core;
using DALTETEC.World.Track;

namespace DALTETEC.Neverending
{
	/// <summary>
	/// Builds an endless track out of blocks ahead of the player and clears it behind. The first
	/// block sits at this transform, each next one at the exit of the one before. Blocks are
	/// chosen from blocks[currentSet] by the branch's environment and flags and the player's
	/// difficulty; the pooled objects come from worlds[world] (see Initialize).
	/// </summary>
	[RequireComponent(typeof(TokensManager))]
	public class NeverendingTrack<W, E, BD, BrD, O> : Manager<NeverendingTrack<W, E, BD, BrD, O>>
		where BD : NeverendingBlockData<E>
		where BrD : NeverendingBranchData<W, E, BD>, new()
	{
		public NeverendingPlayer<W, E, BD, BrD, O> player;
		/// <summary>Length kept built ahead of the player.</summary>
		public float trackLenght = 100.0f;
		public NeverendingWorldData<O>[] worlds;
		public NeverendingEnvData<E>[] environments;
		public NeverendingBlocksSet<W, E, BD>[] blocks;
		/// <summary>Invoked with the new environment whenever a branch switches to one.</summary>
		public Signal onEnvChanged = Signal.Create<E> ();

		[NonSerialized]
		public Track track = new Track ();
		[NonSerialized]
		public List<BrD> openBranches = new List<BrD> ();

		protected int currentSet;
		protected int currentWorld;
		protected Dictionary<NeverendingBlock<W, E, BD>, List<NeverendingBlock<W, E, BD>>> freeBlocks = new Dictionary<NeverendingBlock<W, E, BD>, List<NeverendingBlock<W, E, BD>>> ();
		protected List<KeyValuePair<NeverendingBlock<W, E, BD>, int>> candidates = new List<KeyValuePair<NeverendingBlock<W, E, BD>, int>> ();

		public void Initialize (int world)
		{
			currentWorld = world;
			worlds[world].Initialize ();
		}

		/// <summary>
		/// An active copy of the pooled object id.
		/// </summary>
		public NeverendingPoolObject Instantiate (O id)
		{
			return worlds[currentWorld].Instantiate (id);
		}

		/// <summary>
		/// Opens the root branch in env and calls pushOneBlock until trackLenght is built.
		/// </summary>
		public void StartRunning (E env, Action pushOneBlock)
		{
			BrD branch = new BrD ();
			openBranches.Add (branch);
			SwitchEnvironmentOnBranch (branch, env);
			while (null == branch.GetLastBlock () || branch.GetLastBlock ().GetMaxEndTrackPosition () < trackLenght)
			{
				pushOneBlock ();
			}
		}

		public void EndRunning ()
		{
			foreach (BrD branch in openBranches)
			{
				while (null != branch.firstBlock)
				{
					ReleaseFirstBlock (branch);
				}
			}
			openBranches.Clear ();
			track.GetRootBranch ().Clear ();
		}

		/// <summary>
		/// Clears the blocks the player has left behind, keeping the one just before his.
		/// </summary>
		public void ClearBranches ()
		{
			float playerPos = player.GetTrackPosition ();
			foreach (BrD branch in openBranches)
			{
				NeverendingBlock<W, E, BD> next = branch.firstBlock.nextBlocksInBranch[0];
				while (null != next && playerPos > next.GetMaxEndTrackPosition ())
				{
					ReleaseFirstBlock (branch);
					next = branch.firstBlock.nextBlocksInBranch[0];
				}
			}
		}

		/// <summary>
		/// Pushes the blocks needed to keep trackLenght built ahead of the player, at most
		/// newBlocks.Length of them, and returns how many were written to newBlocks.
		/// </summary>
		public int ExtendTrack (NeverendingBlock<W, E, BD>[] newBlocks)
		{
			int count = 0;
			foreach (BrD branch in openBranches)
			{
				while (count < newBlocks.Length && player.GetTrackPosition () > branch.GetLastBlock ().GetMaxEndTrackPosition () - trackLenght)
				{
					newBlocks[count++] = PushBlock (currentSet, branch, 1, branch.invalidFlags);
				}
			}
			return count;
		}

		/// <summary>
		/// Pushes count blocks of the set chosen at random among those that fit the branch's
		/// environment, have its wantedFlags, lack invalidFlags and suit the player's difficulty.
		/// With none, the wanted flags and then the difficulty are given up. The branch's flags
		/// are consumed. Returns the last pushed block.
		/// </summary>
		public NeverendingBlock<W, E, BD> PushBlock (int set, BrD branch, int count, int invalidFlags)
		{
			NeverendingBlock<W, E, BD> block = null;
			for (int i = 0; i < count; ++i)
			{
				for (int pass = 0; pass < 3 && 0 == candidates.Count; ++pass)
				{
					FindCandidates (blocks[set], branch.GetCurrentEnvironment (), pass > 0 ? 0 : branch.wantedFlags, invalidFlags, pass < 2);
				}
				KeyValuePair<NeverendingBlock<W, E, BD>, int> choice = candidates[UnityEngine.Random.Range (0, candidates.Count)];
				candidates.Clear ();
				branch.wantedFlags = 0;
				branch.invalidFlags = 0;
				block = PushBlock (set, choice.Key, choice.Value, branch);
			}
			return block;
		}

		/// <summary>
		/// Pushes a copy of prototype in the given configuration at the end of branch.
		/// </summary>
		public NeverendingBlock<W, E, BD> PushBlock (int set, NeverendingBlock<W, E, BD> prototype, int configuration, BrD branch)
		{
			NeverendingBlock<W, E, BD> prev = branch.lastBlock;
			Vector3 position = transform.position;
			Quaternion rotation = transform.rotation;
			if (null != prev)
			{
				prev.GetAnchor (0, out position, out rotation);
			}
			NeverendingBlock<W, E, BD> block = TakeBlock (prototype, position, rotation);
			if (null != prev)
			{
				prev.nextBlocksInBranch[0] = block;
			}
			else
			{
				branch.firstBlock = block;
			}
			block.prevBlockInBranch = prev;
			branch.lastBlock = block;
			float begin = track.Length;
			block.token = track.GetRootBranch ().AddToken (block, position, block.exits[0].position);
			block.SetupBlock (branch.GetCurrentEnvironment (), begin, configuration);
			return block;
		}

		protected virtual void SwitchEnvironmentOnBranch (BrD branch, E environment)
		{
			branch.environment = environment;
			onEnvChanged.Invoke (environment);
		}

		protected void FindCandidates (NeverendingBlocksSet<W, E, BD> set, E env, int wantedFlags, int invalidFlags, bool checkDifficulty)
		{
			int difficulty = player.GetDifficulty ();
			foreach (NeverendingBlock<W, E, BD> prototype in set.blocks)
			{
				BD data = prototype.data;
				if (Array.IndexOf (data.environments, env) < 0 || (checkDifficulty && difficulty < data.minDifficulty))
				{
					continue;
				}
				for (int i = 0; i < data.configurations.Length; ++i)
				{
					int flags = data.configurations[i].flags;
					if (0 == (flags & invalidFlags) && wantedFlags == (flags & wantedFlags))
					{
						candidates.Add (new KeyValuePair<NeverendingBlock<W, E, BD>, int> (prototype, i));
					}
				}
			}
		}

		/// <summary>
		/// A cleared copy of prototype, or a new one, placed at position and rotation.
		/// </summary>
		protected NeverendingBlock<W, E, BD> TakeBlock (NeverendingBlock<W, E, BD> prototype, Vector3 position, Quaternion rotation)
		{
			List<NeverendingBlock<W, E, BD>> free;
			if (freeBlocks.TryGetValue (prototype, out free) && free.Count > 0)
			{
				NeverendingBlock<W, E, BD> reused = free[free.Count - 1];
				free.RemoveAt (free.Count - 1);
				reused.transform.position = position;
				reused.transform.rotation = rotation;
				return reused;
			}
			GameObject copy = (GameObject)UnityEngine.Object.Instantiate (prototype.gameObject, position, rotation);
			copy.transform.parent = transform;
			NeverendingBlock<W, E, BD> block = copy.GetComponent<NeverendingBlock<W, E, BD>> ();
			block.prototype = prototype;
			return block;
		}

		protected void ReleaseFirstBlock (BrD branch)
		{
			NeverendingBlock<W, E, BD> block = branch.firstBlock;
			branch.firstBlock = block.nextBlocksInBranch[0];
			if (null == branch.firstBlock)
			{
				branch.lastBlock = null;
			}
			else
			{
				branch.firstBlock.prevBlockInBranch = null;
			}
			track.GetRootBranch ().RemoveToken (block.token);
			block.prevBlockInBranch = null;
			block.gameObject.SetActive (false);
			List<NeverendingBlock<W, E, BD>> free;
			if (!freeBlocks.TryGetValue (block.prototype, out free))
			{
				free = new List<NeverendingBlock<W, E, BD>> ();
				freeBlocks[block.prototype] = free;
			}
			free.Add (block);
		}
	}
}
