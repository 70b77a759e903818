// Part of the headless stand-in for the Unity engine: AudioSource and AudioClip as time-driven state (nothing is heard).
namespace UnityEngine
{
	// Art and sound are not shipped: every clip is a blank one (length 0).
	public sealed class AudioClip : Object
	{
		internal AudioClip ()
		{
		}
	}

	// Plays in unscaled time, as Unity's audio ignores Time.timeScale. Play starts at time (Stop rewinds it), or restarts when playing.
	public class AudioSource : Behaviour
	{
		AudioClip playedClip;

		// Another clip stops the source, as in Unity.
		public AudioClip clip
		{
			get { return playedClip; }
			set
			{
				if (value != playedClip)
				{
					isPlaying = false;
				}
				playedClip = value;
			}
		}

		public bool loop { get; set; }
		public bool mute { get; set; }
		public float volume { get; set; } = 1f;
		public bool playOnAwake { get; set; } = true;
		public float time { get; set; }
		public bool isPlaying { get; private set; }

		public void Play ()
		{
			if (playedClip == null)
			{
				return;
			}
			if (isPlaying)
			{
				time = 0f;
			}
			isPlaying = true;
		}

		public void Stop ()
		{
			isPlaying = false;
			time = 0f;
		}

		void OnEnable ()
		{
			if (playOnAwake)
			{
				Play ();
			}
		}

		void OnDisable ()
		{
			Stop ();
		}

		// A blank clip ends at once: a source that does not loop stops on its next frame.
		internal void Tick (float deltaTime)
		{
			if (!isPlaying)
			{
				return;
			}
			if (loop)
			{
				time += deltaTime;
			}
			else
			{
				Stop ();
			}
		}
	}
}
