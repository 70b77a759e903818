// The start, in the engine's place: builds the main scene, runs the player loop in real time at about 60 frames a
// second, passes the commands typed on standard input to Input, and stops at the end of the input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml.Linq;
using UnityEngine;

public static class Program
{
	const double FrameTime = 1.0 / 60.0;

	const string Usage =
		"Commands, one a line (nothing is drawn; the page and popup in front are printed when they change):\n" +
		"  (empty line)     tap the centre of the screen\n" +
		"  NAME             tap what list shows under that name, e.g. PlayButton, UpgradeButton#2, part_1\n" +
		"  list             print what a finger reaches now: the buttons, then the areas that take touches\n" +
		"                   (a name met before gets #2, #3...)\n" +
		"  drag FROM TO     a finger down on FROM, held, moved onto TO (or a unit left, right, up, down) and lifted\n" +
		"  swipe NAME left  a finger across NAME to the left (right, up, down): a scroller moves by one item\n" +
		"  show             print the texts on the page and the popup in front\n" +
		"  w a s d          the arrow keys: up (jump), left, down (slide), right\n" +
		"  b                back (Escape)\n" +
		"  p                pause (the app goes to the background and comes back)\n" +
		"  v                the rewarded video playing is watched to the end\n" +
		"  skip             the rewarded video playing is closed before its end\n" +
		"  wait SECONDS     let the game run before the next command\n" +
		"End of input (Ctrl-D) stops the game.";

	static readonly Dictionary<string, KeyCode> keys = new Dictionary<string, KeyCode>
	{
		{ "w", KeyCode.UpArrow }, { "a", KeyCode.LeftArrow }, { "s", KeyCode.DownArrow }, { "d", KeyCode.RightArrow }, { "b", KeyCode.Escape }
	};

	static readonly Dictionary<string, Vector3> directions = new Dictionary<string, Vector3>
	{
		{ "left", Vector3.left }, { "right", Vector3.right }, { "up", Vector3.up }, { "down", Vector3.down }
	};

	static MainScene.Objects scene;

	public static int Main ()
	{
		scene = MainScene.Build ();
		// The store's catalogue: the game's packs that are paid with real money, at a plain price.
		foreach (XElement pack in XDocument.Load (Path.Combine (AppContext.BaseDirectory, "Resources/data/shop.xml")).Descendants ("pack"))
		{
			if ((string)pack.Attribute ("giveAtStart") == "false" && pack.Attribute ("currencyType") == null)
			{
				InAppUtils.SetProduct ((string)pack.Attribute ("id"), "$0.99", 0.99m, "USD");
			}
		}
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
		else if (command == "v" || command == "skip")
		{
			foreach (AdNetwork ads in UnityEngine.Object.FindObjectsOfType<AdNetwork> ())
			{
				ads.FinishVideo (command == "v");
			}
		}
		else if (command == "list")
		{
			Console.WriteLine (string.Join (" ", Targets ().Keys));
		}
		else if (command == "show")
		{
			foreach (Component front in new Component[] { scene.ui.ActivePage, scene.ui.FrontPopup })
			{
				foreach (UITextField field in front != null ? front.GetComponentsInChildren<UITextField> () : new UITextField[0])
				{
					if (!string.IsNullOrEmpty (field.text))
					{
						Console.WriteLine (field.name + ": " + field.text);
					}
				}
			}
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
		else
		{
			string[] words = command.Split (new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			Dictionary<string, Component> targets = Targets ();
			Component from, to = null;
			Vector3 direction = Vector3.zero;
			if (words.Length == 1 && targets.TryGetValue (command, out from))
			{
				SceneKit.Tap (SceneKit.ScreenPoint (from));
			}
			else if (words.Length == 3 && words[0] == "drag" && targets.TryGetValue (words[1], out from) && (targets.TryGetValue (words[2], out to) || directions.TryGetValue (words[2], out direction)))
			{
				// Held a moment first: a decoration placed on the sticker page follows the finger only then.
				SceneKit.Drag (SceneKit.Centre (from), SceneKit.Centre (to ?? from) + direction, 6);
			}
			else if (words.Length == 3 && words[0] == "swipe" && targets.TryGetValue (words[1], out from) && directions.TryGetValue (words[2], out direction))
			{
				// Across most of one of a scroller's items, so that it settles on the next one.
				UIScroller scroller = from as UIScroller;
				float length = scroller != null ? 0.9f * Mathf.Abs (Vector2.Dot (direction, scroller.snapSpace)) : 0f;
				Vector3 half = direction * (length > 0f ? length : 1.4f) / 2f;
				SceneKit.Swipe (SceneKit.Centre (from) - half, SceneKit.Centre (from) + half);
			}
			else
			{
				Console.WriteLine ("Nothing takes \"" + command + "\" now (list shows what a finger reaches).");
			}
		}
		return 0.0;
	}

	/// <summary>
	/// What a finger can name now: each button a tap reaches, then each area of the page and the popup in front
	/// that takes touches without a button (a collider, a scroller); a name met before gets #2, #3...
	/// </summary>
	static Dictionary<string, Component> Targets ()
	{
		List<Component> reached = new List<Component> (SceneKit.Buttons ());
		foreach (Component front in new Component[] { scene.ui.ActivePage, scene.ui.FrontPopup })
		{
			if (front != null)
			{
				reached.AddRange (Array.FindAll (front.GetComponentsInChildren<Collider2D> (), c => c.GetComponent<UIButton> () == null && scene.ui.TakesInput (c.transform)));
				reached.AddRange (Array.FindAll (front.GetComponentsInChildren<UIScroller> (), s => scene.ui.TakesInput (s.transform)));
			}
		}
		Dictionary<string, Component> targets = new Dictionary<string, Component> ();
		Dictionary<string, int> seen = new Dictionary<string, int> ();
		foreach (Component c in reached)
		{
			int n;
			seen.TryGetValue (c.name, out n);
			seen[c.name] = ++n;
			targets.Add (n > 1 ? c.name + "#" + n : c.name, c);
		}
		return targets;
	}
}
