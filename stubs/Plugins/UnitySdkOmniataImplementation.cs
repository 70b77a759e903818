// Stands in for the Omniata analytics SDK behind OmniataImplementation: nothing is sent anywhere; every
// tracked event is queued here with its parameters, where a test or the host can read it.
using System.Collections.Generic;

using UnityEngine;

public class UnitySdkOmniataImplementation : MonoBehaviour, OmniataImplementation
{
	public class TrackedEvent
	{
		public string name;
		public Dictionary<string, string> parameters;
	}

	/// <summary>Stand-in only: every event tracked since this component was added, oldest first.</summary>
	public readonly List<TrackedEvent> events = new List<TrackedEvent> ();

	public bool ProcessEvents { get; set; }

	public void Initialize (string apiKey, string userId)
	{
	}

	/// <summary>The SDK's load event opens a session.</summary>
	public void TrackSessionBegin ()
	{
		TrackEvent ("om_load", new Dictionary<string, string> ());
	}

	public void TrackEvent (string eventName, Dictionary<string, string> parameters)
	{
		events.Add (new TrackedEvent { name = eventName, parameters = new Dictionary<string, string> (parameters) });
	}

	/// <summary>Stand-in only: the events with that name, oldest first.</summary>
	public List<TrackedEvent> Find (string eventName)
	{
		return events.FindAll (e => e.name == eventName);
	}
}
