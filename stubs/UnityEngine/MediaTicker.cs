// Part of the headless stand-in for the Unity engine: advances animations, animators and audio sources once per frame.
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class MediaTicker
	{
		static readonly List<Behaviour> media = new List<Behaviour> ();

		internal static void Add (Behaviour behaviour)
		{
			media.Add (behaviour);
		}

		// Enabled ones on active objects; animators in playback mode stay put; audio runs in unscaled time.
		internal static void Tick (float deltaTime)
		{
			media.RemoveAll (b => b.destroyed);
			foreach (Behaviour b in media.ToArray ())
			{
				if (!b.live || b.destroyed)
				{
					continue;
				}
				Animation animation = b as Animation;
				Animator animator = b as Animator;
				if (animation != null)
				{
					animation.Tick (deltaTime);
				}
				else if (animator != null)
				{
					if (!animator.InPlayback)
					{
						animator.Update (deltaTime);
					}
				}
				else
				{
					((AudioSource)b).Tick (Time.unscaledDeltaTime);
				}
			}
		}
	}
}
