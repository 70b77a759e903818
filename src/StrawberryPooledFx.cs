using UnityEngine;

/// <summary>
/// On a pooled effect (FxBonusTaken, FxDoubleBonus, FxBonusPackTaken): the particles play from the moment the
/// track hands it out, and it goes back to its pool once they have played for lifetime seconds of game time.
/// </summary>
[RequireComponent(typeof(StrawberryPoolObject))]
[AddComponentMenu("TorroVex/Bonuses/StrawberryPooledFx")]
public class StrawberryPooledFx : MonoBehaviour
{
	public float lifetime = 1.0f;

	protected float endTime;

	private void OnEnable ()
	{
		endTime = TimeManager.time + lifetime;
		GetComponent<ParticleSystem> ().Play ();
	}

	private void Update ()
	{
		if (TimeManager.time >= endTime)
		{
			GetComponent<ParticleSystem> ().Stop ();
			StrawberryPoolObject poolObject = GetComponent<StrawberryPoolObject> ();
			poolObject.PoolCollection.Free (poolObject);
		}
	}
}
