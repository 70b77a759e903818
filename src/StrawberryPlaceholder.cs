using UnityEngine;
using TorroVex;

/// <summary>
/// While active, holds a pooled object of the given type at its own pose.
/// </summary>
[AddComponentMenu("TorroVex/Neverending/StrawberryPlaceholder")]
public class StrawberryPlaceholder : MonoBehaviour
{
	public StrawberryObjects type;

	protected StrawberryPoolObject instance;

	public StrawberryPoolObject GetInstance ()
	{
		return instance;
	}

	private void OnEnable ()
	{
		instance = (StrawberryPoolObject)StrawberryTrack.Instance.Instantiate (type);
		instance.placeholder = this;
		instance.transform.position = transform.position;
		instance.transform.rotation = transform.rotation;
		instance.gameObject.SendMessage ("PoolObject_AfterPlacing", SendMessageOptions.DontRequireReceiver);
	}

	private void OnDisable ()
	{
		// At teardown the instance may be destroyed first.
		if (null == instance)
		{
			return;
		}
		instance.gameObject.SendMessage ("PoolObject_BeforeRemoving", SendMessageOptions.DontRequireReceiver);
		instance.placeholder = null;
		instance.PoolCollection.Free (instance);
		instance = null;
	}
}
