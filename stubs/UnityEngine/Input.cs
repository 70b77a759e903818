// Part of the headless stand-in for the Unity engine: Input, whose state the host or a test sets for the next frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	// Unity's codes of the keys the game reads.
	public enum KeyCode
	{
		Escape = 27,
		Space = 32,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276
	}

	// The Set* members are the stand-in's: keys and acceleration are held until set again; touches count for the
	// next frame only. The first touch also drives the mouse (position, button 0); without touches it rests at the origin.
	public static class Input
	{
		static HashSet<KeyCode> keysSet = new HashSet<KeyCode> (), keys = new HashSet<KeyCode> (), keysBefore = new HashSet<KeyCode> ();
		static bool button, buttonBefore;
		static Vector3 mouse, accelerationSet, accelerationNow;
		static Touch[] touchesSet = new Touch[0], touches = new Touch[0];

		public static void SetKey (KeyCode key, bool pressed)
		{
			if (pressed)
			{
				keysSet.Add (key);
			}
			else
			{
				keysSet.Remove (key);
			}
		}

		public static void SetAcceleration (Vector3 acceleration)
		{
			accelerationSet = acceleration;
		}

		public static void SetTouches (params Touch[] touches)
		{
			touchesSet = touches;
		}

		internal static void NextFrame ()
		{
			HashSet<KeyCode> k = keysBefore;
			keysBefore = keys;
			keys = k;
			keys.Clear ();
			keys.UnionWith (keysSet);
			accelerationNow = accelerationSet;
			touches = touchesSet;
			touchesSet = new Touch[0];
			buttonBefore = button;
			button = touches.Length > 0 && touches[0].phase != TouchPhase.Ended && touches[0].phase != TouchPhase.Canceled;
			mouse = touches.Length > 0 ? (Vector3)touches[0].position : Vector3.zero;
		}

		internal static void Reset ()
		{
			keysSet.Clear ();
			keys.Clear ();
			keysBefore.Clear ();
			button = buttonBefore = false;
			mouse = accelerationSet = accelerationNow = Vector3.zero;
			touchesSet = touches = new Touch[0];
		}

		public static int touchCount
		{
			get { return touches.Length; }
		}

		public static Touch GetTouch (int index)
		{
			return touches[index];
		}

		public static Vector3 mousePosition
		{
			get { return mouse; }
		}

		public static bool GetMouseButton (int button)
		{
			return button == 0 && Input.button;
		}

		public static bool GetMouseButtonDown (int button)
		{
			return button == 0 && Input.button && !buttonBefore;
		}

		public static bool GetMouseButtonUp (int button)
		{
			return button == 0 && !Input.button && buttonBefore;
		}

		public static bool GetKeyDown (KeyCode key)
		{
			return keys.Contains (key) && !keysBefore.Contains (key);
		}

		public static bool GetKeyUp (KeyCode key)
		{
			return !keys.Contains (key) && keysBefore.Contains (key);
		}

		// No axis is ever moved here.
		public static float GetAxis (string axisName)
		{
			return 0f;
		}

		public static Vector3 acceleration
		{
			get { return accelerationNow; }
		}
	}
}
