using UnityEngine;
using DALTETEC.Neverending;
using TorroVex;

[AddComponentMenu("TorroVex/Neverending/StrawberryWorldData")]
public class StrawberryWorldData : NeverendingWorldData<StrawberryObjects>
{
	/// <summary>
	/// Before a fresh run, every pooled object the last run left out goes back to its pool.
	/// </summary>
	public void BeforePlaying ()
	{
		foreach (NeverendingPoolObject prototype in prototypes.Values)
		{
			NeverendingPoolObject obj = collection.GetActiveList (prototype).Head;
			while (null != (object)obj)
			{
				NeverendingPoolObject next = obj.next;
				collection.Free (obj);
				obj = next;
			}
		}
	}
}
