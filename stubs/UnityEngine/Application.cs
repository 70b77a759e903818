// Part of the headless stand-in for the Unity engine: Application (no scenes are loaded), Screen, SleepTimeout and Debug (to the console).
using System;

namespace UnityEngine
{
	public static class Application
	{
		public static string persistentDataPath
		{
			get { return EngineLoop.PersistentDataPath; }
		}

		// No browser here: the address is logged.
		public static void OpenURL (string url)
		{
			Debug.Log ("Application.OpenURL: " + url);
		}

		// Scenes are not part of the stand-in: the load completes having loaded nothing.
		public static AsyncOperation LoadLevelAdditiveAsync (string levelName)
		{
			return new AsyncOperation ();
		}
	}

	// A 2:3 portrait phone screen, the layout the game's camera assumes.
	public static class Screen
	{
		public static int width
		{
			get { return 640; }
		}

		public static int height
		{
			get { return 960; }
		}

		// Unity gives 0 when it cannot tell.
		public static float dpi
		{
			get { return 0f; }
		}

		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	// Log goes to standard output, errors and exceptions to standard error.
	public static class Debug
	{
		public static void Log (object message)
		{
			Console.Out.WriteLine (Text (message));
		}

		public static void LogError (object message)
		{
			Console.Error.WriteLine (Text (message));
		}

		public static void LogException (Exception exception)
		{
			Console.Error.WriteLine (exception);
		}

		static string Text (object message)
		{
			return message == null ? "Null" : message.ToString ();
		}
	}
}
