using System;
using System.Collections.Generic;
using UnityEngine;

namespace DALTETEC.Core
{
	/// <summary>
	/// A list of (GameObject, method name) targets, called by name as SendMessage does.
	/// </summary>
	[Serializable]
	public class Signal
	{
		[Serializable]
		public class Target
		{
			public GameObject target;
			public string method;
		}

		public List<Target> targets = new List<Target> ();

		public static Signal Create<T> ()
		{
			return new Signal ();
		}

		public void Invoke ()
		{
			foreach (Target t in targets.ToArray ())
			{
				if (t.target != null)
				{
					t.target.SendMessage (t.method, SendMessageOptions.DontRequireReceiver);
				}
			}
		}

		public void Invoke (object arg)
		{
			foreach (Target t in targets.ToArray ())
			{
				if (t.target != null)
				{
					t.target.SendMessage (t.method, arg, SendMessageOptions.DontRequireReceiver);
				}
			}
		}

		public void AddTarget (GameObject target, string method)
		{
			if (targets.FindIndex (t => t.target == target && t.method == method) < 0)
			{
				targets.Add (new Target { target = target, method = method });
			}
		}

		public void RemoveTarget (GameObject target)
		{
			targets.RemoveAll (t => t.target == target);
		}

		public void RemoveTarget (GameObject target, string method)
		{
			targets.RemoveAll (t => t.target == target && t.method == method);
		}

		public void RemoveAllTargets ()
		{
			targets.Clear ();
		}
	}
}
