using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A clock on unscaled frame time. It advances once per frame, on its first use in that frame
/// (a read, or TimeManager.Update). Slow motion ramps the multiplier over a duration of this clock's own time.
/// </summary>
public class TimeSource
{
	private struct SloMo
	{
		public float multiplier;
		public float duration;
	}

	private readonly bool drivesEngine;
	private readonly Queue<SloMo> sloMos = new Queue<SloMo> ();
	private int frame;
	private float totalTime;
	private float deltaTime;
	private float multiplier = 1.0f;
	private bool paused;
	private float sloMoFrom;
	private float sloMoElapsed;

	internal TimeSource (bool drivesEngine)
	{
		this.drivesEngine = drivesEngine;
		frame = Time.frameCount;
	}

	public float TotalTime
	{
		get { Advance (); return totalTime; }
	}

	public float DeltaTime
	{
		get { Advance (); return deltaTime; }
	}

	public float TimeMultiplier
	{
		get { Advance (); return multiplier; }
		set { multiplier = value; ApplyToEngine (); }
	}

	public bool IsPaused
	{
		get { return paused; }
	}

	public void Pause ()
	{
		paused = true;
		ApplyToEngine ();
	}

	public void Resume ()
	{
		paused = false;
		ApplyToEngine ();
	}

	/// <summary>Drops any slow motion and ramps the multiplier to the given value over duration.</summary>
	public void PlaySloMo (float multiplier, float duration)
	{
		sloMos.Clear ();
		QueueSloMo (multiplier, duration);
	}

	/// <summary>Ramps to the given multiplier once the slow motions before it have ended.</summary>
	public void QueueSloMo (float multiplier, float duration)
	{
		sloMos.Enqueue (new SloMo { multiplier = multiplier, duration = duration });
		if (sloMos.Count == 1)
		{
			BeginSloMo ();
		}
	}

	/// <summary>Drops every slow motion, leaving the multiplier where it is.</summary>
	public void StopSloMo ()
	{
		sloMos.Clear ();
	}

	internal void Advance ()
	{
		if (frame == Time.frameCount)
		{
			return;
		}
		frame = Time.frameCount;
		deltaTime = paused ? 0.0f : Time.unscaledDeltaTime * multiplier;
		totalTime += deltaTime;
		if (!paused && sloMos.Count > 0)
		{
			SloMo sloMo = sloMos.Peek ();
			sloMoElapsed += deltaTime;
			if (sloMoElapsed >= sloMo.duration)
			{
				multiplier = sloMo.multiplier;
				sloMos.Dequeue ();
				BeginSloMo ();
			}
			else
			{
				multiplier = Mathf.Lerp (sloMoFrom, sloMo.multiplier, sloMoElapsed / sloMo.duration);
			}
		}
		ApplyToEngine ();
	}

	private void BeginSloMo ()
	{
		sloMoFrom = multiplier;
		sloMoElapsed = 0.0f;
	}

	private void ApplyToEngine ()
	{
		if (drivesEngine)
		{
			Time.timeScale = paused ? 0.0f : multiplier;
		}
	}
}
