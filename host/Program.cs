// The start, in the engine's place: builds the main scene, runs the player loop in real time at about 60 frames a
// second, passes the commands typed on standard input to Input, and stops at the end of the input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

public static class Program
{
	const double FrameTime = 1.0 / 60.0;

	const string Usage =
		"Commands, one a line (nothing is drawn; the page and popup in front are printed when they change):\n" +
		"  (empty line)     tap the centre of the screen\n" +
		"  NAME             tap the button of that name, e.g. PlayButton\n" +
		"  list             print the buttons a tap reaches now\n" +
		"  w a s d          the arrow keys: up (jump), left, down (slide), right\n" +
		"  b                back (Escape)\n" +
		"  p                pause (the app goes to the background and comes back)\n" +
		"  v                the rewarded video playing is watched to the end\n" +
		"  wait SECONDS     let the game run before the next command\n" +
		"End of input (Ctrl-D) stops the game.";

	static readonly Dictionary<string, KeyCode> keys = new Dictionary<string, KeyCode>
	{
		{ "w", KeyCode.UpArrow }, { "a", KeyCode.LeftArrow }, { "s", KeyCode.DownArrow }, { "d", KeyCode.RightArrow }, { "b", KeyCode.Escape }
	};

	public static int Main ()
	{
		MainScene.Objects scene = MainScene.Build ();
		Console.WriteLine (Usage);

		ConcurrentQueue<string> lines = new ConcurrentQueue<string> ();
		bool ended = false;
		Thread reader = new Thread (() =>
		{
			string line;
			while ((line = Console.In.ReadLine ()) != null)
			{
				lines.Enqueue (line);
			}
			Volatile.Write (ref ended, true);
		});
		reader.IsBackground = true;
		reader.Start ();

		Stopwatch clock = Stopwatch.StartNew ();
		double last = 0.0, busyUntil = 0.0, quitAt = -1.0;
		string shown = null;
		while (true)
		{
			double now = clock.Elapsed.TotalSeconds;
			EngineLoop.Step ((float)Math.Min (now - last, 0.1));
			last = now;
			string front = scene.ui.ActivePageName + (scene.ui.FrontPopup != null ? " > " + scene.ui.FrontPopup.name : "");
			if (front != shown)
			{
				shown = front;
				Console.WriteLine ("[" + front + "]");
			}

			string command;
			if (now >= busyUntil && lines.TryDequeue (out command))
			{
				busyUntil = now + Run (command.Trim ());
			}
			else if (now >= busyUntil && Volatile.Read (ref ended) && lines.IsEmpty)
			{
				// A second more, so the last command's effects are seen.
				if (quitAt < 0.0)
				{
					quitAt = now + 1.0;
				}
				else if (now >= quitAt)
				{
					break;
				}
			}
			double wait = now + FrameTime - clock.Elapsed.TotalSeconds;
			if (wait > 0.0)
			{
				Thread.Sleep (TimeSpan.FromSeconds (wait));
			}
		}
		EngineLoop.SendApplicationQuit ();
		return 0;
	}

	/// <summary>Carries out one command; gives the seconds to let the game run before the next one.</summary>
	static double Run (string command)
	{
		KeyCode key;
		if (command.Length == 0)
		{
			SceneKit.Tap (new Vector2 (Screen.width * 0.5f, Screen.height * 0.5f));
		}
		else if (keys.TryGetValue (command, out key))
		{
			SceneKit.Press (key);
		}
		else if (command == "p")
		{
			EngineLoop.SendApplicationPause (true);
			EngineLoop.Step ();
			EngineLoop.SendApplicationPause (false);
		}
		else if (command == "v")
		{
			foreach (AdNetwork ads in UnityEngine.Object.FindObjectsOfType<AdNetwork> ())
			{
				ads.FinishVideo (true);
			}
		}
		else if (command == "list")
		{
			SortedSet<string> names = new SortedSet<string> ();
			foreach (UIButton b in UnityEngine.Object.FindObjectsOfType<UIButton> ())
			{
				if (SceneKit.FindButton (b.name) != null)
				{
					names.Add (b.name);
				}
			}
			Console.WriteLine (string.Join (" ", names));
		}
		else if (command.StartsWith ("wait "))
		{
			double seconds;
			if (double.TryParse (command.Substring (5), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds))
			{
				return seconds;
			}
			Console.WriteLine ("wait takes a number of seconds");
		}
		else if (!SceneKit.Tap (command))
		{
			Console.WriteLine ("No button " + command + " takes a tap now (list shows those that do).");
		}
		return 0.0;
	}
}
