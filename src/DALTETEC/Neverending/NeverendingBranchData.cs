namespace DALTETEC.Neverending
{
	/// <summary>
	/// A branch being built: its blocks, its environment and the flags the next pushed block must
	/// have (wantedFlags) and must not have (invalidFlags). Pushing a block consumes both.
	/// </summary>
	public class NeverendingBranchData<W, E, BD> where BD : NeverendingBlockData<E>
	{
		public int wantedFlags;
		public int invalidFlags;

		internal E environment;
		internal NeverendingBlock<W, E, BD> firstBlock;
		internal NeverendingBlock<W, E, BD> lastBlock;

		public NeverendingBlock<W, E, BD> GetFirstBlock ()
		{
			return firstBlock;
		}

		public NeverendingBlock<W, E, BD> GetLastBlock ()
		{
			return lastBlock;
		}

		public E GetCurrentEnvironment ()
		{
			return environment;
		}
	}
}
