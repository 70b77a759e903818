using UnityEngine;

namespace DALTETEC.Core
{
	public static class GameObjectExtensions
	{
		/// <summary>The first T on the object or on one of its parents, active or not; null if none.</summary>
		public static T GetComponentInParents<T> (this GameObject gameObject) where T : Component
		{
			for (Transform tr = gameObject.transform; tr != null; tr = tr.parent)
			{
				T component = tr.GetComponent<T> ();
				if (component != null)
				{
					return component;
				}
			}
			return null;
		}
	}
}
