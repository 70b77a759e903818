using System.Collections.Generic;
using UnityEngine;

namespace DALTETEC.Pool
{
	/// <summary>
	/// An object of a PoolCollection: every copy of one prototype has that prototype's OriginalID.
	/// </summary>
	public interface IPoolCollectionObject
	{
		uint OriginalID { get; set; }
	}

	/// <summary>
	/// One pool per registered prototype, each prototype known by its OriginalID.
	/// Prototypes are deactivated and never handed out; Destroy destroys them with their copies.
	/// </summary>
	public class PoolCollection<T> where T : IntrusiveListNode<T>, IPoolCollectionObject
	{
		private class Entry
		{
			public T prototype;
			public readonly IntrusiveList<T> active = new IntrusiveList<T> ();
			public readonly List<T> free = new List<T> ();
		}

		private readonly Dictionary<uint, Entry> entries = new Dictionary<uint, Entry> ();
		private uint lastOriginalID;

		public void Initialize ()
		{
			entries.Clear ();
			lastOriginalID = 0;
		}

		/// <summary>Gives the prototype a new OriginalID and makes count inactive copies of it.</summary>
		public void RegisterInstance (T prototype, int count)
		{
			Entry entry = new Entry { prototype = prototype };
			prototype.OriginalID = ++lastOriginalID;
			prototype.gameObject.SetActive (false);
			entries[prototype.OriginalID] = entry;
			for (int i = 0; i < count; ++i)
			{
				entry.free.Add (CreateInstance (entry));
			}
		}

		public T Instantiate (T prototype)
		{
			return Instantiate (prototype.OriginalID);
		}

		/// <summary>An active copy of the prototype with this OriginalID (a new one when all are in use).</summary>
		public T Instantiate (uint originalID)
		{
			Entry entry = entries[originalID];
			T obj;
			if (entry.free.Count > 0)
			{
				obj = entry.free[entry.free.Count - 1];
				entry.free.RemoveAt (entry.free.Count - 1);
			}
			else
			{
				obj = CreateInstance (entry);
			}
			entry.active.Add (obj);
			obj.gameObject.SetActive (true);
			return obj;
		}

		public IntrusiveList<T> GetActiveList (T prototype)
		{
			return entries[prototype.OriginalID].active;
		}

		public void Free (T obj)
		{
			Entry entry = entries[obj.OriginalID];
			if (entry.active.Remove (obj))
			{
				obj.gameObject.SetActive (false);
				entry.free.Add (obj);
			}
		}

		public void Destroy ()
		{
			foreach (Entry entry in entries.Values)
			{
				foreach (T obj in entry.active)
				{
					Object.Destroy (obj.gameObject);
				}
				foreach (T obj in entry.free)
				{
					Object.Destroy (obj.gameObject);
				}
				Object.Destroy (entry.prototype.gameObject);
			}
			entries.Clear ();
		}

		private T CreateInstance (Entry entry)
		{
			T obj = ((GameObject)Object.Instantiate (entry.prototype.gameObject)).GetComponent<T> ();
			obj.OriginalID = entry.prototype.OriginalID;
			return obj;
		}
	}
}
