// Part of the headless stand-in for the Unity engine: legacy Animation, its states and clips, driven by time (nothing is posed).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum PlayMode
	{
		StopSameLayer = 0,
		StopAll = 4
	}

	public enum WrapMode
	{
		Default = 0,
		Once = 1,
		Loop = 2,
		ClampForever = 8
	}

	public sealed class AnimationEvent
	{
		public float time;
		public string functionName;
	}

	public sealed class AnimationClip : Object
	{
		readonly List<AnimationEvent> events = new List<AnimationEvent> ();

		// Settable in the stand-in only: Unity takes the length from the clip's curves, which are not kept here.
		public float length { get; set; }

		public WrapMode wrapMode { get; set; }

		public void AddEvent (AnimationEvent evt)
		{
			events.Add (evt);
			events.Sort ((a, b) => a.time.CompareTo (b.time));
		}

		// Sends the events' messages to the player's object; an event that deactivates the object ends those after it.
		internal static void SendEvents (Behaviour player, List<string> names)
		{
			foreach (string name in names)
			{
				if (!player.live)
				{
					break;
				}
				player.gameObject.SendMessage (name);
			}
		}

		// Names of the events whose time lies in (from, to], 0 included when from is 0; a looping clip repeats them every length.
		internal void CollectEvents (float from, float to, bool loop, List<string> names)
		{
			if (to <= from || events.Count == 0)
			{
				return;
			}
			bool repeat = loop && length > 0f;
			int last = repeat ? Mathf.FloorToInt (to / length) : 0;
			for (int k = repeat ? Mathf.FloorToInt (from / length) : 0; k <= last; k++)
			{
				foreach (AnimationEvent e in events)
				{
					float t = k * length + e.time;
					if ((t > from || t == 0f && from == 0f) && t <= to)
					{
						names.Add (e.functionName);
					}
				}
			}
		}
	}

	public sealed class AnimationState : TrackedReference
	{
		internal bool playing;

		internal AnimationState (AnimationClip clip)
		{
			this.clip = clip;
		}

		public AnimationClip clip { get; private set; }
		public float time { get; set; }
		public float speed { get; set; } = 1f;
		public float length { get { return clip.length; } }

		// A clip of length 0 is always at its end.
		public float normalizedTime
		{
			get { return length > 0f ? time / length : 1f; }
			set { time = value * length; }
		}
	}

	// A name no clip was added under gets a blank clip of length 0 (missing art), which a play ends on the next frame.
	public class Animation : Behaviour
	{
		Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState> ();
		AnimationClip defaultClip;

		public AnimationClip clip
		{
			get { return defaultClip; }
			set
			{
				defaultClip = value;
				if (value != null && !states.ContainsKey (value.name))
				{
					AddClip (value, value.name);
				}
			}
		}

		public AnimationState this[string name]
		{
			get
			{
				AnimationState state;
				if (!states.TryGetValue (name, out state))
				{
					AnimationClip blank = new AnimationClip ();
					blank.name = name;
					state = states[name] = new AnimationState (blank);
				}
				return state;
			}
		}

		public bool isPlaying
		{
			get
			{
				foreach (AnimationState state in states.Values)
				{
					if (state.playing)
					{
						return true;
					}
				}
				return false;
			}
		}

		public void AddClip (AnimationClip clip, string newName)
		{
			states[newName] = new AnimationState (clip);
		}

		public bool IsPlaying (string name)
		{
			AnimationState state;
			return states.TryGetValue (name, out state) && state.playing;
		}

		public bool Play ()
		{
			return defaultClip != null && Play (defaultClip.name);
		}

		// Every state is on layer 0, so both modes stop (and rewind) the others; a state already playing is not rewound.
		public bool Play (string animation, PlayMode mode = PlayMode.StopSameLayer)
		{
			AnimationState played = this[animation];
			foreach (AnimationState state in states.Values)
			{
				if (state != played)
				{
					StopState (state);
				}
			}
			played.playing = true;
			return true;
		}

		public void Stop ()
		{
			foreach (AnimationState state in states.Values)
			{
				StopState (state);
			}
		}

		public void Rewind ()
		{
			foreach (AnimationState state in states.Values)
			{
				state.time = 0f;
			}
		}

		public void Rewind (string name)
		{
			this[name].time = 0f;
		}

		// Applies the current pose: nothing to apply here, and events are not sent.
		public void Sample ()
		{
		}

		static void StopState (AnimationState state)
		{
			state.playing = false;
			state.time = 0f;
		}

		internal void Tick (float deltaTime)
		{
			List<string> fired = new List<string> ();
			foreach (AnimationState state in states.Values)
			{
				if (!state.playing || state.speed == 0f)
				{
					continue;
				}
				float from = state.time;
				state.time += deltaTime * state.speed;
				WrapMode mode = state.clip.wrapMode;
				state.clip.CollectEvents (from, state.time, mode == WrapMode.Loop, fired);
				if ((mode == WrapMode.Default || mode == WrapMode.Once) && (state.speed > 0f ? state.time >= state.length : state.time <= 0f))
				{
					StopState (state);
				}
			}
			AnimationClip.SendEvents (this, fired);
		}
	}
}
