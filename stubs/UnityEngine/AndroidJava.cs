// Part of the headless stand-in for the Unity engine: the Java bridge, with no Java behind it; calls are logged and answer default values.
using System;

namespace UnityEngine
{
	public class AndroidJavaClass : IDisposable
	{
		readonly string className;

		public AndroidJavaClass (string className)
		{
			this.className = className;
		}

		public void CallStatic (string methodName, params object[] args)
		{
			Debug.Log ("AndroidJava: " + className + "." + methodName + " (no Java here)");
		}

		public ReturnType CallStatic<ReturnType> (string methodName, params object[] args)
		{
			CallStatic (methodName, args);
			return default (ReturnType);
		}

		public void Dispose ()
		{
		}
	}
}
