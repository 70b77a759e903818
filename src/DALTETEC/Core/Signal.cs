using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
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

		/// <summary>
		/// Calls the method by name on every script of each target, active or not (a popup that is
		/// covered, and so inactive, still hears that it left the stack), as SendMessage would: a
		/// receiver without parameters is called without the argument.
		/// </summary>
		public void Invoke (object arg)
		{
			foreach (Target t in targets.ToArray ())
			{
				if (t.target != null)
				{
					foreach (MonoBehaviour script in t.target.GetComponents<MonoBehaviour> ())
					{
						Call (script, t.method, arg);
					}
				}
			}
		}

		static void Call (MonoBehaviour script, string method, object arg)
		{
			for (Type type = script.GetType (); type != typeof (MonoBehaviour); type = type.BaseType)
			{
				foreach (MethodInfo m in type.GetMethods (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					ParameterInfo[] ps = m.GetParameters ();
					if (m.Name == method && (ps.Length == 0 || (ps.Length == 1 && (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType (arg)))))
					{
						try
						{
							m.Invoke (script, ps.Length == 0 ? null : new object[] { arg });
						}
						catch (TargetInvocationException e)
						{
							ExceptionDispatchInfo.Capture (e.InnerException).Throw ();
						}
						return;
					}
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
