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

	// Unity's key codes (the ones a keyboard host passes).
	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Return = 13,
		Escape = 27,
		Space = 32,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276
	}

	// The Set* members are the stand-in's: keys, mouse buttons, mouse position and acceleration are held until set
	// again; touches and axes count for the next frame only. As on a device, the first touch also drives the mouse
	// (position, button 0).
	public static class Input
	{
		static HashSet<KeyCode> keysSet = new HashSet<KeyCode> (), keys = new HashSet<KeyCode> (), keysBefore = new HashSet<KeyCode> ();
		static bool[] buttonsSet = new bool[3], buttons = new bool[3], buttonsBefore = new bool[3];
		static Vector3 mouseSet, mouse, accelerationSet, accelerationNow;
		static Touch[] touchesSet = new Touch[0], touches = new Touch[0];
		static Dictionary<string, float> axesSet = new Dictionary<string, float> (), axes = new Dictionary<string, float> ();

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

		public static void SetMouseButton (int button, bool pressed)
		{
			buttonsSet[button] = pressed;
		}

		public static void SetMousePosition (Vector3 position)
		{
			mouseSet = position;
		}

		public static void SetAcceleration (Vector3 acceleration)
		{
			accelerationSet = acceleration;
		}

		public static void SetTouches (params Touch[] touches)
		{
			touchesSet = touches;
		}

		// E.g. "Mouse ScrollWheel".
		public static void SetAxis (string axisName, float value)
		{
			axesSet[axisName] = value;
		}

		internal static void NextFrame ()
		{
			HashSet<KeyCode> k = keysBefore;
			keysBefore = keys;
			keys = k;
			keys.Clear ();
			keys.UnionWith (keysSet);
			buttons.CopyTo (buttonsBefore, 0);
			buttonsSet.CopyTo (buttons, 0);
			mouse = mouseSet;
			accelerationNow = accelerationSet;
			touches = touchesSet;
			touchesSet = new Touch[0];
			if (touches.Length > 0)
			{
				mouse = touches[0].position;
				buttons[0] |= touches[0].phase != TouchPhase.Ended && touches[0].phase != TouchPhase.Canceled;
			}
			Dictionary<string, float> a = axes;
			axes = axesSet;
			axesSet = a;
			axesSet.Clear ();
		}

		internal static void Reset ()
		{
			keysSet.Clear ();
			keys.Clear ();
			keysBefore.Clear ();
			buttonsSet = new bool[3];
			buttons = new bool[3];
			buttonsBefore = new bool[3];
			mouseSet = mouse = accelerationSet = accelerationNow = Vector3.zero;
			touchesSet = touches = new Touch[0];
			axesSet.Clear ();
			axes.Clear ();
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
			return buttons[button];
		}

		public static bool GetMouseButtonDown (int button)
		{
			return buttons[button] && !buttonsBefore[button];
		}

		public static bool GetMouseButtonUp (int button)
		{
			return !buttons[button] && buttonsBefore[button];
		}

		public static bool GetKey (KeyCode key)
		{
			return keys.Contains (key);
		}

		public static bool GetKeyDown (KeyCode key)
		{
			return keys.Contains (key) && !keysBefore.Contains (key);
		}

		public static bool GetKeyUp (KeyCode key)
		{
			return !keys.Contains (key) && keysBefore.Contains (key);
		}

		public static float GetAxis (string axisName)
		{
			float v;
			return axes.TryGetValue (axisName, out v) ? v : 0f;
		}

		public static Vector3 acceleration
		{
			get { return accelerationNow; }
		}
	}
}
