using System;
using System.Collections.Generic;
using UnityEngine;
using DALTETEC.Pool;

namespace DALTETEC.Neverending
{
	/// <summary>
	/// The pooled objects of a world: for each id a prototype and how many copies to make up front.
	/// </summary>
	public class NeverendingWorldData<O> : MonoBehaviour
	{
		[Serializable]
		public class PoolEntry
		{
			public O id;
			public NeverendingPoolObject prototype;
			public int count;
		}

		public PoolEntry[] pools;

		protected PoolCollection<NeverendingPoolObject> collection;
		protected Dictionary<O, NeverendingPoolObject> prototypes;

		public void Initialize ()
		{
			collection = new PoolCollection<NeverendingPoolObject> ();
			collection.Initialize ();
			prototypes = new Dictionary<O, NeverendingPoolObject> ();
			foreach (PoolEntry entry in pools)
			{
				collection.RegisterInstance (entry.prototype, entry.count);
				prototypes[entry.id] = entry.prototype;
			}
		}

		public NeverendingPoolObject Instantiate (O id)
		{
			NeverendingPoolObject obj = collection.Instantiate (prototypes[id]);
			obj.PoolCollection = collection;
			return obj;
		}
	}
}
