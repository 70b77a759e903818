/*
 * Plays the save-me flash animation and particles as a singleton, calls StrawberryGame.SaveMe from
 * an animation event, and turns itself off when the animation ends.
 */
using UnityEngine;

[AddComponentMenu("TorroVex/UI/UISaveMeFlash")]
public class UISaveMeFlash : Manager<UISaveMeFlash>
{
    public ParticleSystem fx;

    public static UISaveMeFlash Instance { get { return Manager<UISaveMeFlash>.Get(); } }

    protected void AnimEvent_OnSaveMe()
    {
        StrawberryGame.Instance.SaveMe();
    }

	protected override void Awake()
	{
		base.Awake();

		// Starts inactive; UISaveMe turns it on, which runs OnEnable.
		gameObject.SetActive( false );

        SpriteRenderer sprite = gameObject.GetComponent<SpriteRenderer>();

        ParticleSystemRenderer[] particles = fx.gameObject.GetComponentsInChildren<ParticleSystemRenderer>(true);
        foreach (ParticleSystemRenderer particle in particles)
        {
            // Puts the particles one sorting step above the sprite so they draw on top of it.
            particle.sortingOrder = sprite.sortingOrder + 1;
        }
	}

	protected void OnEnable()
	{
        animation.Play();
        animation[animation.clip.name].speed = 0.5f;
        // Sampling applies the first frame now, before the next update.
        animation.Sample();

        fx.Play();
	}

	protected void LateUpdate()
	{
		// Turning off here lets the next activation replay the flash.
		if ( animation.isPlaying == false )
		{
			gameObject.SetActive( false );
		}
	}
}
