/*
 * Spawns one pooled coin at this spot once a delay has passed, then pays out a coin bonus when
 * something enters its trigger. Initialize sets the spawn time and must run first;
 * SpawnCoinIfNeeded is then called with the current time until it spawns. Clear returns a spawned
 * but untouched coin to its pool; after a hit the coin is handed to its going-up animation and the
 * reference dropped, so Clear leaves it alone.
 */
using UnityEngine;

[RequireComponent(typeof(SphereCollider))]
[AddComponentMenu("TorroVex/Bonuses/SpringFlowerCoin")]
public class SpringFlowerCoin : MonoBehaviour
{
    public float              timeOffset;
    
    [System.NonSerialized]
    public GameObject           bonusInstance = null;

    protected float             spawnTime;
    protected bool              spawned = false;

    public void Initialize(float now, float oneOverSpeedFactor)
    {
        // The offset is scaled by the speed factor, e.g. now 10, timeOffset 2, oneOverSpeedFactor
        // 0.5 gives spawnTime 11.
        spawnTime = now + timeOffset * oneOverSpeedFactor;
        spawned = false;
    }

    public void SpawnCoinIfNeeded(float now)
    {
        if(spawned)
        {
            return;
        }

        if(now >= spawnTime)
        {
            // The coin is placed and set up through these messages in this order before it starts
            // popping.
            bonusInstance = (StrawberryTrack.Instance.Instantiate(TorroVex.StrawberryObjects.BonusCoin)).gameObject;
            bonusInstance.transform.position = transform.position;
            bonusInstance.transform.rotation = transform.rotation;
            bonusInstance.SendMessage("PoolObject_AfterPlacing");
            bonusInstance.SendMessage("StrawberryBonus_AfterSetupBlockNode");
            bonusInstance.SendMessage("StartPopping");

            spawned = true;
        }
    }

    public void Clear()
    {
        if(null != bonusInstance)
        {
            StrawberryPoolObject poolObject = bonusInstance.GetComponent<StrawberryPoolObject>();

            poolObject.PoolCollection.Free(poolObject);
            bonusInstance= null;
        }
    }

	/// <summary>
	/// Does nothing before the coin spawns or after it has already been collected.
	/// </summary>
	void OnTriggerEnter(Collider collider)
	{
        if(null == bonusInstance)
        {
            return;
        }

        // compute the bonus increment
        StrawberryBonus.BonusHit bonusHit = new StrawberryBonus.BonusHit {type = StrawberryBonus.Type.Coin, increment = (int)StrawberryBoostsManager.Instance.GetBoostValue(StrawberryBonus.Type.WateringCan)};

        if (collider.gameObject.CompareTag("Puppy"))
        {
            // A hit by the puppy is credited to the player object instead of the puppy itself.
            StrawberryGame.Instance.player.gameObject.SendMessage("OnBonusHit", bonusHit);
        }
        else
        {
            collider.gameObject.SendMessage("OnBonusHit", bonusHit);
        }
        
        
        bonusInstance.SendMessage("StartGoingUp", StrawberryBonus.Type.Coin);
        // Dropping the reference stops a second trigger from paying again and keeps Clear from
        // freeing a coin that is going up.
        bonusInstance = null;
    }

    void OnDrawGizmos()
    {
    	Gizmos.DrawSphere(transform.position, 0.3f);
    }
}
