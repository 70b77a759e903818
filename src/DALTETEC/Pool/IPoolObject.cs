namespace DALTETEC.Pool
{
	/// <summary>
	/// An object that a Pool creates once and hands out again and again.
	/// </summary>
	public interface IPoolObject<T> where T : IntrusiveListNode<T>, IPoolObject<T>
	{
		Pool<T> Pool { get; set; }
		bool IsUsed { get; set; }
		uint InstanceID { get; set; }

		/// <summary>Once, right after the copy is made (still inactive).</summary>
		void OnInstantiation ();
		/// <summary>Each time Get hands it out (already active).</summary>
		void OnRequested ();
		/// <summary>Each time it goes back to the pool (before it is deactivated).</summary>
		void OnFreed ();
	}
}
