/*
 * Contract for an analytics backend: it is initialized with a key and a user id, marks a session
 * begin, and tracks named events with string parameters.
 */
using System.Collections.Generic;

using UnityEngine;

public interface OmniataImplementation
{
	bool ProcessEvents { get; set; }
	void Initialize(string apiKey, string userId);
	void TrackSessionBegin();
	void TrackEvent(string eventName, Dictionary<string, string> parameters);
}
