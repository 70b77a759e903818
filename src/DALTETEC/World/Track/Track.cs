namespace DALTETEC.World.Track
{
	public class Track
	{
		protected TrackBranch rootBranch = new TrackBranch ();

		/// <summary>
		/// Track position where the built track ends.
		/// </summary>
		public float Length
		{
			get { return rootBranch.Length; }
		}

		public TrackBranch GetRootBranch ()
		{
			return rootBranch;
		}
	}
}
