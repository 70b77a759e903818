// Part of the headless stand-in for the Unity engine: coroutines and what they can wait for.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	// Waits in scaled time.
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds (float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	// Operations of the stand-in complete at once.
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone
		{
			get { return true; }
		}

		public float progress
		{
			get { return 1f; }
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string method;
		internal Wait wait;
		internal int frame;
		internal double until;
		internal bool finished, stopped;
		internal List<Coroutine> waiters;

		internal Coroutine ()
		{
		}
	}

	internal enum Wait
	{
		Frame,
		Seconds,
		FixedUpdate,
		EndOfFrame,
		Nested
	}

	internal static class Coroutines
	{
		static readonly List<Coroutine> running = new List<Coroutine> ();

		// Runs the routine to its first yield at once, as Unity does.
		internal static Coroutine Start (MonoBehaviour owner, IEnumerator routine, string method)
		{
			if (routine == null)
			{
				throw new NullReferenceException ("routine is null");
			}
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError ("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine { owner = owner, routine = routine, method = method };
			running.Add (co);
			Run (co);
			return co;
		}

		static void Run (Coroutine co)
		{
			while (true)
			{
				bool more;
				try
				{
					more = co.routine.MoveNext ();
				}
				catch (Exception e)
				{
					Debug.LogException (e);
					more = false;
				}
				if (co.stopped)
				{
					return;
				}
				if (!more)
				{
					co.finished = true;
					running.Remove (co);
					if (co.waiters != null)
					{
						foreach (Coroutine waiter in co.waiters)
						{
							if (!waiter.stopped)
							{
								Run (waiter);
							}
						}
					}
					return;
				}
				object current = co.routine.Current;
				co.frame = Time.frameCount;
				Coroutine child = current as Coroutine;
				if (child != null)
				{
					if (child.finished)
					{
						continue;
					}
					(child.waiters ??= new List<Coroutine> ()).Add (co);
					co.wait = Wait.Nested;
				}
				else if (current is WaitForSeconds)
				{
					co.wait = Wait.Seconds;
					co.until = Time.now + ((WaitForSeconds)current).seconds;
				}
				else
				{
					// Null, an AsyncOperation (always done) or anything else: the next frame.
					co.wait = current is WaitForFixedUpdate ? Wait.FixedUpdate : current is WaitForEndOfFrame ? Wait.EndOfFrame : Wait.Frame;
				}
				return;
			}
		}

		// Resumes the coroutines waiting for this point of the frame (Frame covers null, WaitForSeconds and AsyncOperation).
		internal static void Resume (Wait point)
		{
			foreach (Coroutine co in running.ToArray ())
			{
				if (co.stopped || co.finished)
				{
					continue;
				}
				bool ready = co.wait == point;
				if (point == Wait.Frame)
				{
					ready = Time.frameCount > co.frame && (co.wait == Wait.Frame || co.wait == Wait.Seconds && Time.now >= co.until);
				}
				if (ready)
				{
					Run (co);
				}
			}
		}

		internal static void Stop (Predicate<Coroutine> which)
		{
			foreach (Coroutine co in running.ToArray ())
			{
				if (which (co))
				{
					co.stopped = true;
					running.Remove (co);
				}
			}
		}

		internal static void Clear ()
		{
			foreach (Coroutine co in running)
			{
				co.stopped = true;
			}
			running.Clear ();
		}
	}
}
