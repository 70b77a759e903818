using UnityEngine;

using DALTETEC.Core;

[AddComponentMenu("TorroVex/Bonuses/BonusesGfxManager")]
public class BonusesGfxManager : Manager<BonusesGfxManager>
{

    public float    randomDeltaPosition  = 0.33f;   // Amplitude in m (100% => 1m)
    public float    randomDeltaRotation  = 5.0f;    // Amplitude in degree
    
    public float    floatFrequency       = 1.0f;    // Frequency of the float motion (maximum height and oscillation) in Hz (default is 1Hz = 1 per second)
    public float    floatAmplitude       = 0.6f;    // Amplitude of the float motion in m (100% => 1m)

    public float    angularVelocity      = 180.0f;  // In degree per second
    
    public Vector3  goingUpLinearSpeed   = new Vector3(0, 10, 0); // In m/s
    public float    goingUpAngularVelocity = 360.0f;              // In degree per second (default is one turn per second)
    public float    goingUpDuration      = 1.0f;                  // In seconds    
    
    private IntrusiveList<StrawberryBonusGfx> bonuses = new IntrusiveList<StrawberryBonusGfx>();

    public static BonusesGfxManager Instance
    {
        get
        {
            return Manager<BonusesGfxManager>.Get();
        }
    }

    public void AddBonusGfx(StrawberryBonusGfx gfx)
    {
        // Graphics must register here to animate, and should be removed before they are destroyed
        // or pooled.
        bonuses.Add(gfx);
    }
    
    public void RemoveBonusGfx(StrawberryBonusGfx gfx)
    {
        bonuses.Remove(gfx);
    }

    // Update is called once per frame
    void Update ()
    {
        // Built once per frame so inspector changes apply to all bonuses on the next frame.
        StrawberryBonusGfx.GfxData gfxData  = new StrawberryBonusGfx.GfxData
        {
            frequency               = floatFrequency,
            amplitude               = floatAmplitude,
            angularVelocity         = angularVelocity,

            goingUpAngularVelocity  = goingUpAngularVelocity,
            goingUpDuration         = goingUpDuration
        };

        StrawberryBonusGfx gfx;
        // Walks the intrusive links directly; removing the current graphic inside UpdateTransform
        // could break the walk.
        for (gfx = bonuses.Head; gfx != null; gfx = gfx.next)
        {
            gfx.UpdateTransform(gfxData);
        }
    }
}
