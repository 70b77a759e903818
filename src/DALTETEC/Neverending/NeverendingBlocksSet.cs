using UnityEngine;

namespace DALTETEC.Neverending
{
	/// <summary>
	/// Block prototypes (prefabs) the track copies from.
	/// </summary>
	public class NeverendingBlocksSet<W, E, BD> : MonoBehaviour where BD : NeverendingBlockData<E>
	{
		public NeverendingBlock<W, E, BD>[] blocks;
	}
}
