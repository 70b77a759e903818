/*
 * Tracks every live strawberry bonus in an intrusive list and keeps two per-type counts: one of
 * bonuses currently in the world, raised by AddBonus and lowered by RemoveBonus, and one of spawns
 * since the last game start, which only grows until OnStartGame clears it. Each frame Update
 * builds one MagnetData snapshot and passes it to every bonus that is not an air bonus, so they
 * can move toward the magnet target. It also owns two copies of the butterfly stripes prefab, made
 * in Awake, so the Place and Remove stripe methods need Awake to have run first.
 */
using UnityEngine;
using System.Collections.Generic;

using DALTETEC.Core;

[AddComponentMenu("TorroVex/Bonuses/BonusesManager")]
public class BonusesManager : Manager<BonusesManager>
{
    public GameObject             butterflyStripesEnd;

    protected GameObject          stripesBeginInstance;
    protected GameObject          stripesEndInstance;
        
    protected Transform           magnetTarget;
    public float                  magnetMovementDuration = 1.0f;
    public float                  magnetRadius = 15.0f;

    protected IntrusiveList<StrawberryBonus>        bonuses = new IntrusiveList<StrawberryBonus>();
    /// <summary>
    /// Number of bonuses of each type registered right now; IsInWorld reads it.
    /// </summary>
    protected Dictionary<StrawberryBonus.Type, int> bonusesCounter = new Dictionary<StrawberryBonus.Type, int>();

    /// <summary>
    /// Spawn count per type for the current session; RemoveBonus never lowers it, so it counts
    /// spawns rather than live bonuses.
    /// </summary>
    protected Dictionary<StrawberryBonus.Type, int> sessionBonusesCounter = new Dictionary<StrawberryBonus.Type, int>();

    public static BonusesManager Instance
    {
        get
        {
            return Manager<BonusesManager>.Get();
        }
    }

    public void AddBonus(StrawberryBonus bonus)
    {
        bonuses.Add(bonus);
        
        int counter = 0;
        // TryGetValue leaves counter at 0 for a type not yet in the dictionary, so the first add
        // of a type stores 1.
        bonusesCounter.TryGetValue(bonus.type, out counter);
        bonusesCounter[bonus.type] = ++counter;
        
        counter = 0;
        sessionBonusesCounter.TryGetValue(bonus.type, out counter);
        sessionBonusesCounter[bonus.type] = ++counter;
        
    }

    public void RemoveBonus(StrawberryBonus bonus)
    {
        int counter = 0;
        // Removing a type with no entry stores -1; IsInWorld still reports false for it because it
        // tests counter > 0.
        bonusesCounter.TryGetValue(bonus.type, out counter);
        bonusesCounter[bonus.type] = --counter;
        
        bonuses.Remove(bonus);
    }

    public bool IsInWorld(StrawberryBonus.Type bonusType)
    {
        int counter = 0;
        bonusesCounter.TryGetValue(bonusType, out counter);
        return (counter > 0);
    }

    public void PlaceButterflyStripesAtStart(Vector3 position, Quaternion rotation)
    {
        position.y = 6; // cubes are 10m high with the origin equal to the feed
        stripesBeginInstance.transform.position = position;
        stripesBeginInstance.transform.rotation = rotation * Quaternion.AngleAxis(180f, Vector3.up);       // put the end bonus facing the begining of the cube
        stripesBeginInstance.SetActive(true);
    }
    
    public void PlaceButterflyStripesAtEnd(Vector3 position, Quaternion rotation)
    {
        position.y = 6; // cubes are 10m high with the origin equal to the feed
        stripesEndInstance.transform.position = position;
        stripesEndInstance.transform.rotation = rotation;
        stripesEndInstance.SetActive(true);
    }
    
    public void RemoveButterflyStripes()
    {
        stripesBeginInstance.SetActive(false);
        stripesEndInstance.SetActive(false);
    }

    public void SetMagnetTarget(Transform target)
    {
        magnetTarget = target;
    }

    public int GetSpawnCount(StrawberryBonus.Type bonusType)
    {
        int counter = 0;
        // A type never spawned this session returns 0.
        sessionBonusesCounter.TryGetValue(bonusType, out counter);
        return counter;
    }

    void OnStartGame()
    {
        // Only the session counts reset; the in-world counts and the bonus list stay as they are.
        sessionBonusesCounter.Clear();
    }

    void Awake()
    {
        base.Awake();

        // Both instances come from the same butterflyStripesEnd prefab; the start one differs only
        // by the 180-degree turn applied in PlaceButterflyStripesAtStart.
        stripesBeginInstance = (GameObject)Instantiate(butterflyStripesEnd);
        stripesBeginInstance.SetActive(false);
        
        stripesEndInstance = (GameObject)Instantiate(butterflyStripesEnd);
        stripesEndInstance.SetActive(false);
    }

    // Update is called once per frame
    void Update ()
    {
        // Built once per frame and shared by all bonuses. With magnetRadius 15, sqRadius is 225,
        // so bonuses can compare squared distances without a square root; a magnetMovementDuration
        // of 1 gives inverseMovementDuration 1, and a duration of 0 gives infinity. Without a
        // target set by SetMagnetTarget, bonuses are pulled toward the player's puppy.
        StrawberryBonus.MagnetData magnetData  = new StrawberryBonus.MagnetData
                                                    {
                                                        player                  = StrawberryGame.Instance.player,
                                                        targetTranform          = null == magnetTarget ? StrawberryGame.Instance.player.puppy.transform : magnetTarget,
                                                        sqRadius                = magnetRadius * magnetRadius,
                                                        inverseMovementDuration = 1.0f / magnetMovementDuration,
                                                        currentTime             = TimeManager.Instance.MasterSource.TotalTime
                                                    };

        StrawberryBonus bonus;
        for (bonus = bonuses.Head; bonus != null; bonus = bonus.next)
        {
            // if this is an air bonus then let it do things on it own
            if(!bonus.IsAirBonus())
            {
                // Air bonuses are skipped, so the magnet never moves them.
                bonus.UpdateMagnet(magnetData);
            }
        }
    }
}
