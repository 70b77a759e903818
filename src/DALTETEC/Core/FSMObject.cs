using System.Collections.Generic;

namespace DALTETEC.Core
{
	/// <summary>
	/// A state machine kept by value in its owner. Setting State runs the old state's exit, then the new state's enter;
	/// Update runs the current state's exec. Each gets the target and the time source's TotalTime.
	/// </summary>
	public struct FSMObject<T, S>
	{
		public delegate void Function (T target, float time);

		private class Handlers
		{
			public Function enter;
			public Function exec;
			public Function exit;
		}

		public T target;
		public TimeSource timeSource;

		private Dictionary<S, Handlers> states;
		private S state;
		private S prevState;
		private bool entered;

		public S State
		{
			get { return state; }
			set
			{
				float time = timeSource.TotalTime;
				if (entered)
				{
					states[state].exit (target, time);
				}
				prevState = state;
				state = value;
				entered = true;
				states[value].enter (target, time);
			}
		}

		public S PrevState
		{
			get { return prevState; }
		}

		public void AddState (S s, Function enter, Function exec, Function exit)
		{
			if (states == null)
			{
				states = new Dictionary<S, Handlers> ();
			}
			states[s] = new Handlers { enter = enter, exec = exec, exit = exit };
		}

		public void Update ()
		{
			if (entered)
			{
				states[state].exec (target, timeSource.TotalTime);
			}
		}
	}
}
