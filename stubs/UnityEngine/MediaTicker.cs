// Part of the headless stand-in for the Unity engine: advances animations, animators and audio sources once per frame.
namespace UnityEngine
{
	internal static class MediaTicker
	{
		// Enabled ones on active objects; animators in playback mode stay put; audio runs in unscaled time.
		internal static void Tick (float deltaTime)
		{
			foreach (Behaviour b in Object.FindObjectsOfType<Behaviour> ())
			{
				if (!b.live || b.destroyed)
				{
					continue;
				}
				if (b is Animation)
				{
					((Animation)b).Tick (deltaTime);
				}
				else if (b is Animator && !((Animator)b).playback)
				{
					((Animator)b).Update (deltaTime);
				}
				else if (b is AudioSource)
				{
					((AudioSource)b).Tick (Time.unscaledDeltaTime);
				}
			}
		}
	}
}
