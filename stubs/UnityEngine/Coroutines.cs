// Part of the headless stand-in for the Unity engine: coroutines and what they can wait for.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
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
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal Wait wait;
		internal int frame;
		internal bool finished, stopped;
		internal List<Coroutine> waiters;

		internal Coroutine ()
		{
		}
	}

	internal enum Wait
	{
		Frame,
		FixedUpdate,
		EndOfFrame,
		Nested
	}

	internal static class Coroutines
	{
		static readonly List<Coroutine> running = new List<Coroutine> ();

		// Runs the routine to its first yield at once, as Unity does.
		internal static Coroutine Start (MonoBehaviour owner, IEnumerator routine)
		{
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError ("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine { owner = owner, routine = routine };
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
				else
				{
					// Null, an AsyncOperation (always done) or anything else: the next frame.
					co.wait = current is WaitForFixedUpdate ? Wait.FixedUpdate : current is WaitForEndOfFrame ? Wait.EndOfFrame : Wait.Frame;
				}
				return;
			}
		}

		// Resumes the coroutines waiting for this point of the frame; those that yielded null wait for the next frame.
		internal static void Resume (Wait point)
		{
			foreach (Coroutine co in running.ToArray ())
			{
				if (!co.stopped && !co.finished && co.wait == point && (point != Wait.Frame || Time.frameCount > co.frame))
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
	}
}
