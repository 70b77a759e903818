using System;
using DALTETEC.Pool;

namespace DALTETEC.Neverending
{
	/// <summary>
	/// A copy handed out by the track's pools; it goes back with PoolCollection.Free (this).
	/// </summary>
	public class NeverendingPoolObject : IntrusiveListNode<NeverendingPoolObject>, IPoolCollectionObject
	{
		public uint OriginalID { get; set; }

		[NonSerialized]
		public PoolCollection<NeverendingPoolObject> PoolCollection;
	}
}
