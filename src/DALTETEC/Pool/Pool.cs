using System.Collections.Generic;
using UnityEngine;

namespace DALTETEC.Pool
{
	/// <summary>
	/// Inactive copies of a template, made up front; Get activates one, Free deactivates it again.
	/// The template itself is deactivated and never handed out.
	/// </summary>
	public class Pool<T> where T : IntrusiveListNode<T>, IPoolObject<T>
	{
		private readonly List<T> freeList = new List<T> ();
		private readonly IntrusiveList<T> usedList = new IntrusiveList<T> ();
		private uint lastInstanceID;

		/// <summary>Makes count copies; when they are all used, Get gives null (no caller lets the pool grow).</summary>
		public Pool (T template, bool canGrow, int count)
		{
			template.Pool = this;
			template.gameObject.SetActive (false);
			for (int i = 0; i < count; ++i)
			{
				freeList.Add (CreateInstance (template));
			}
		}

		public IntrusiveList<T> UsedList
		{
			get { return usedList; }
		}

		public T Get ()
		{
			if (freeList.Count == 0)
			{
				return null;
			}
			T obj = freeList[freeList.Count - 1];
			freeList.RemoveAt (freeList.Count - 1);
			obj.IsUsed = true;
			usedList.Add (obj);
			obj.gameObject.SetActive (true);
			obj.OnRequested ();
			return obj;
		}

		public void Free (T obj)
		{
			if (!obj.IsUsed)
			{
				return;
			}
			obj.IsUsed = false;
			usedList.Remove (obj);
			obj.OnFreed ();
			obj.gameObject.SetActive (false);
			freeList.Add (obj);
		}

		/// <summary>Forgets an object that is being destroyed.</summary>
		public void OnDestroyed (T obj)
		{
			usedList.Remove (obj);
			freeList.Remove (obj);
		}

		private T CreateInstance (T template)
		{
			T obj = ((GameObject)Object.Instantiate (template.gameObject)).GetComponent<T> ();
			obj.Pool = this;
			obj.IsUsed = false;
			obj.InstanceID = ++lastInstanceID;
			obj.OnInstantiation ();
			return obj;
		}
	}
}
