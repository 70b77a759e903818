using UnityEngine;

/// <summary>
/// Scene singleton: the base Awake registers the instance; Get finds it in the scene (inactive too) before that.
/// </summary>
public class Manager<T> : MonoBehaviour where T : Manager<T>
{
	private static T instance;

	public static T Get ()
	{
		if (instance == null)
		{
			// Active scene objects first: the search of inactive ones sees prefab assets too.
			instance = FindObjectOfType<T> ();
			if (instance == null)
			{
				T[] found = Resources.FindObjectsOfTypeAll<T> ();
				instance = found.Length > 0 ? found[0] : null;
			}
		}
		return instance;
	}

	protected virtual void Awake ()
	{
		instance = (T)this;
	}
}
