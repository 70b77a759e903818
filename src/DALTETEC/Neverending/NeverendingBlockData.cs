using System;
using UnityEngine;

namespace DALTETEC.Neverending
{
	[Serializable]
	public class NeverendingBlockConfiguration
	{
		public int flags;
		/// <summary>Bit i shows layer i.</summary>
		public int layers;
	}

	/// <summary>
	/// What a block offers: its layers of objects, the configurations it can be pushed in, the
	/// environments it fits and the lowest player difficulty it is chosen for.
	/// </summary>
	public class NeverendingBlockData<E> : MonoBehaviour
	{
		public string[] layers;
		public NeverendingBlockConfiguration[] configurations;
		public E[] environments;
		public int minDifficulty = 0;
	}
}
