// Part of the headless stand-in for the Unity engine: AudioSource and AudioClip as time-driven state (nothing is heard).
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		internal AudioClip ()
		{
		}

		public float length { get; private set; }

		public static AudioClip Create (string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
		{
			AudioClip clip = new AudioClip ();
			clip.name = name;
			clip.length = (float)lengthSamples / frequency;
			return clip;
		}
	}

	// Plays in unscaled time, as Unity's audio ignores Time.timeScale. Play starts at time (Stop rewinds it), or restarts when playing.
	public class AudioSource : Behaviour
	{
		AudioClip playedClip;

		public AudioSource ()
		{
			MediaTicker.Add (this);
		}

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

		internal void Tick (float deltaTime)
		{
			if (!isPlaying)
			{
				return;
			}
			time += deltaTime;
			if (time >= playedClip.length)
			{
				if (loop && playedClip.length > 0f)
				{
					time %= playedClip.length;
				}
				else if (!loop)
				{
					Stop ();
				}
			}
		}
	}
}
