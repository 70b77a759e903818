using System;
using UnityEngine;

/// <summary>
/// A session begins when the game starts and each time it comes back from a pause; the daily events and
/// AppsFlyer managers get OnSessionBegin.
/// </summary>
public class SessionsManager : Manager<SessionsManager>
{
	private DateTime sessionBegin;
	private DateTime previousSessionBegin;

	public static SessionsManager Instance
	{
		get { return Get (); }
	}

	/// <summary>UTC time at which the current session began.</summary>
	public DateTime GetCurrentSessionBegin ()
	{
		return sessionBegin;
	}

	/// <summary>False before the first session, or when the clock reads earlier than at the previous session's begin.</summary>
	public bool IsCurrentSessionBeginValid ()
	{
		return sessionBegin.Ticks != 0 && sessionBegin >= previousSessionBegin;
	}

	private void Start ()
	{
		BeginSession ();
	}

	private void OnApplicationPause (bool paused)
	{
		if (!paused)
		{
			BeginSession ();
		}
	}

	private void BeginSession ()
	{
		previousSessionBegin = sessionBegin;
		sessionBegin = DateTime.UtcNow;

		StrawberryDailyEventsManager dailyEvents = Manager<StrawberryDailyEventsManager>.Get ();
		StrawberryAppsFlyerManager appsFlyer = Manager<StrawberryAppsFlyerManager>.Get ();
		dailyEvents.gameObject.SendMessage ("OnSessionBegin", SendMessageOptions.DontRequireReceiver);
		// One message per GameObject: SendMessage reaches every behaviour on it.
		if (appsFlyer != null && appsFlyer.gameObject != dailyEvents.gameObject)
		{
			appsFlyer.gameObject.SendMessage ("OnSessionBegin", SendMessageOptions.DontRequireReceiver);
		}
	}
}
