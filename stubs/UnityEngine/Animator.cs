// Part of the headless stand-in for the Unity engine: Animator as a small state machine on the base layer, driven by time.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public enum AnimatorCullingMode
	{
		AlwaysAnimate = 0
	}

	public struct AnimatorStateInfo
	{
		internal AnimatorStateInfo (int nameHash, float normalizedTime)
		{
			this.nameHash = nameHash;
			this.normalizedTime = normalizedTime;
		}

		public int nameHash { get; private set; }

		// Grows past 1 as Unity's does: the integer part counts the loops played.
		public float normalizedTime { get; private set; }
	}

	// Stand-in only: a controller is built with AddState/AddTransition, as Unity's editor builds it; the clips give
	// lengths, loops (wrapMode Loop) and events. There is no root motion, so deltaPosition is zero.
	public class Animator : Behaviour
	{
		sealed class State
		{
			public int fullHash;
			public int shortHash;
			public AnimationClip clip;
			public int next;
			public readonly Dictionary<int, int> onTrigger = new Dictionary<int, int> ();
		}

		List<State> states = new List<State> ();
		HashSet<int> triggers = new HashSet<int> ();
		State current;
		float time;
		internal bool playback;

		public float speed { get; set; } = 1f;
		public AnimatorCullingMode cullingMode { get; set; }
		public Vector3 deltaPosition { get { return Vector3.zero; } }

		public static int StringToHash (string name)
		{
			byte[] bytes = Encoding.UTF8.GetBytes (name);
			return (int)Crc32.Compute (bytes, 0, bytes.Length);
		}

		// Stand-in only. name is the full path ("Base Layer.Idle"); the first state added is the default one; next
		// (a full path) is entered once a clip that does not loop has played through.
		public void AddState (string name, AnimationClip clip, string next = null)
		{
			State state = new State ();
			state.fullHash = StringToHash (name);
			state.shortHash = StringToHash (name.Substring (name.LastIndexOf ('.') + 1));
			state.clip = clip;
			state.next = next == null ? 0 : StringToHash (next);
			states.Add (state);
		}

		// Stand-in only: setting trigger while in state from moves to state to (full paths).
		public void AddTransition (string from, string trigger, string to)
		{
			Find (StringToHash (from)).onTrigger[StringToHash (trigger)] = StringToHash (to);
		}

		State Find (int hash)
		{
			return states.Find (s => s.fullHash == hash || s.shortHash == hash);
		}

		public void Play (string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			Play (StringToHash (stateName), layer, normalizedTime);
		}

		// An unknown state is ignored; the state already playing goes on unless a time is given.
		public void Play (int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			State state = Find (stateNameHash);
			if (state == null || state == current && float.IsNegativeInfinity (normalizedTime))
			{
				return;
			}
			current = state;
			time = float.IsNegativeInfinity (normalizedTime) ? 0f : normalizedTime * state.clip.length;
		}

		public void SetTrigger (int id)
		{
			triggers.Add (id);
		}

		public void ResetTrigger (int id)
		{
			triggers.Remove (id);
		}

		// Only the base layer is run.
		public void SetLayerWeight (int layerIndex, float weight)
		{
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo (int layerIndex)
		{
			if (current == null)
			{
				return new AnimatorStateInfo ();
			}
			return new AnimatorStateInfo (current.fullHash, current.clip.length > 0f ? time / current.clip.length : 1f);
		}

		// In playback mode the ticker leaves the animator alone; recording keeps nothing.
		public void StartPlayback ()
		{
			playback = true;
		}

		public void StopPlayback ()
		{
			playback = false;
		}

		public void StartRecording (int frameCount)
		{
		}

		public void StopRecording ()
		{
		}

		// As in Unity, an animator that is disabled or deactivated starts over from the default state with its triggers cleared.
		void OnDisable ()
		{
			current = null;
			triggers.Clear ();
		}

		public void Update (float deltaTime)
		{
			if (current == null)
			{
				if (states.Count == 0)
				{
					return;
				}
				current = states[0];
				time = 0f;
			}
			foreach (KeyValuePair<int, int> transition in current.onTrigger)
			{
				if (triggers.Remove (transition.Key))
				{
					current = Find (transition.Value);
					time = 0f;
					break;
				}
			}
			List<string> fired = new List<string> ();
			float from = time;
			time += deltaTime * speed;
			bool loop = current.clip.wrapMode == WrapMode.Loop;
			current.clip.CollectEvents (from, time, loop, fired);
			if (!loop && current.next != 0 && time >= current.clip.length)
			{
				time -= current.clip.length;
				current = Find (current.next);
				current.clip.CollectEvents (0f, time, current.clip.wrapMode == WrapMode.Loop, fired);
			}
			AnimationClip.SendEvents (this, fired);
		}
	}

	internal static class Crc32
	{
		static readonly uint[] table = MakeTable ();

		static uint[] MakeTable ()
		{
			uint[] t = new uint[256];
			for (uint n = 0; n < 256; n++)
			{
				uint c = n;
				for (int k = 0; k < 8; k++)
				{
					c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
				}
				t[n] = c;
			}
			return t;
		}

		internal static uint Compute (byte[] data, int start, int count)
		{
			uint c = 0xFFFFFFFFu;
			for (int i = start; i < start + count; i++)
			{
				c = table[(c ^ data[i]) & 0xFF] ^ (c >> 8);
			}
			return c ^ 0xFFFFFFFFu;
		}
	}
}
