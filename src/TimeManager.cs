using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Owns the master clock, which sets Time.timeScale (0 while paused or frozen, so no fixed step runs), and the clocks made beside it.
/// </summary>
public class TimeManager : Manager<TimeManager>
{
	private readonly TimeSource masterSource = new TimeSource (true);
	private readonly List<TimeSource> sources = new List<TimeSource> ();

	public static TimeManager Instance
	{
		get { return Get (); }
	}

	public static float time
	{
		get { return Instance.masterSource.TotalTime; }
	}

	public static float deltaTime
	{
		get { return Instance.masterSource.DeltaTime; }
	}

	public TimeSource MasterSource
	{
		get { return masterSource; }
	}

	/// <summary>A new clock on unscaled frame time that keeps running while the master is paused.</summary>
	public TimeSource CreateSource ()
	{
		TimeSource source = new TimeSource (false);
		sources.Add (source);
		return source;
	}

	private void Update ()
	{
		masterSource.Advance ();
		foreach (TimeSource source in sources)
		{
			source.Advance ();
		}
	}
}
