// Stands in for the AppsFlyer Unity SDK and the game's bridge to it (AppsFlyerImplementation): nothing is
// sent anywhere; every tracked event is queued here, where a test or the host can read it.
using System.Collections.Generic;

using UnityEngine;

public abstract class AppsFlyerImplementation : MonoBehaviour
{
	public abstract void Initialize (string developerKey, string appleAppId);
	public abstract void TrackEvent (string eventName, string currencyCode, string value);
}

public class UnitySdkAppsFlyerImplementation : AppsFlyerImplementation
{
	public class TrackedEvent
	{
		public string name;
		public string currencyCode;
		public string value;
	}

	/// <summary>Stand-in only: every event tracked since this component was added, oldest first.</summary>
	public readonly List<TrackedEvent> events = new List<TrackedEvent> ();

	public override void Initialize (string developerKey, string appleAppId)
	{
	}

	public override void TrackEvent (string eventName, string currencyCode, string value)
	{
		events.Add (new TrackedEvent { name = eventName, currencyCode = currencyCode, value = value });
	}
}
