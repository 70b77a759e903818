/*
 * Tracks a daily login streak stored in EncryptedPlayerPrefs. OnSessionBegin compares the local
 * calendar day of the current session begin (from SessionsManager) with the stored last day. On a
 * new day it advances or restarts the streak counter, raises the daily bonus popup and daily
 * missions flags, and stores the new day. The public properties read and set those flags and
 * counters. GetRemainingDailyTime counts down to the next local midnight after the stored day.
 */
using UnityEngine;
using System;

public class StrawberryDailyEventsManager : Manager<StrawberryDailyEventsManager>
{
	protected const string kDaysCounterKey = "dck";
	protected const string kPrevDaysCounterKey = "pdck";
	protected const string kLastDayKey = "ldk";
	protected const string kLastDayValidKey = "ldvk";
	protected const string kShowDailyBonusKey = "sdbk";
	protected const string kDailyMissionsKey = "sdmk";
	protected const string kDaysInARowKey = "dark";
		
	/// <summary>
	/// Cached copy of the stored days counter, where -1 means no streak yet; it is reloaded from
	/// storage at each session begin.
	/// </summary>
	protected int dailyBonusDaysCounter = -1;
	
	protected bool forceActiveMissionsUpdate = false;
	protected bool newsBadgdesActive = false;
	
	public static StrawberryDailyEventsManager Instance
	{
		get
		{
			return Manager<StrawberryDailyEventsManager>.Get();
		}
	}
	
	public bool DailyPopupHasToShow
	{
		get
		{
			return EncryptedPlayerPrefs.GetInt(kShowDailyBonusKey, 0) == 1;
		}
		set
		{
			EncryptedPlayerPrefs.SetInt(kShowDailyBonusKey, (value == true) ? 1 : 0);
		}
	}
	
	public bool HasToGiveDailyMissions
	{
		get
		{
			return EncryptedPlayerPrefs.GetInt(kDailyMissionsKey, 0) == 1;
		}
		set
		{
			EncryptedPlayerPrefs.SetInt(kDailyMissionsKey, (value == true) ? 1 : 0);
		}
	}
	
	public int DaysCounter
	{
		get
		{
			return EncryptedPlayerPrefs.GetInt(kDaysCounterKey, -1);
		}
	}
	
	public int DaysInARow
	{
		get
		{
			return EncryptedPlayerPrefs.GetInt(kDaysInARowKey, 0);
		}
	}
	
	public TimeSpan GetRemainingDailyTime()
	{
		DateTime lastDay = EncryptedPlayerPrefs.GetUtcDate(kLastDayKey);
		// A zero-tick date means no day was ever stored, so the countdown runs from the current
		// session's begin instead.
		if (lastDay.Ticks == 0)
		{
			lastDay = SessionsManager.Instance.GetCurrentSessionBegin();
		}
		
		lastDay = lastDay.ToLocalTime();
		// Subtracting the time of day gives local midnight of the last day, and one day later is
		// the next midnight. Example: last day at 15:00 and now 20:00 the same day gives 24h - 20h
		// = 4 hours.
		TimeSpan timeToMidnight = (lastDay - lastDay.TimeOfDay) + TimeSpan.FromDays(1) - DateTime.Now;
		
		if (timeToMidnight.Ticks <= 0)
		{
			return TimeSpan.Zero;
		}
		
		return timeToMidnight;
	}

	private void OnSessionBegin()
	{
		DateTime currSessionBegin = SessionsManager.Instance.GetCurrentSessionBegin();
		
		// The streak cycles: a stored 5 is turned into -1 by the cap check, and the
		// consecutive-day branch below then makes it 1.
		dailyBonusDaysCounter = EncryptedPlayerPrefs.GetInt(kDaysCounterKey, -1);
		
		// check daily missions counter cap
		if (dailyBonusDaysCounter > 4)
		{
			// reset
			dailyBonusDaysCounter = -1;
		}
		
		DateTime lastDay = EncryptedPlayerPrefs.GetUtcDate(kLastDayKey);
		bool firstSessionEver = false;
		
		if (lastDay.Ticks == 0)
		{
			firstSessionEver = true;
		}
		
		bool wasValidSessionBegin = EncryptedPlayerPrefs.GetInt(kLastDayValidKey, 0) == 1;
		
		DateTime currSessionBeginLocal = currSessionBegin.ToLocalTime();
		DateTime lastDayLocal = lastDay.ToLocalTime();
		
		// Day difference with a wrap across one year boundary: last day on day 365 of a 365-day
		// year and the session on day 1 gives 1 - 365 = -364, plus 365 = 1. The year length is
		// added only once.
		int dayOfYearDelta = currSessionBeginLocal.DayOfYear - lastDayLocal.DayOfYear;
		if (dayOfYearDelta < 0 && currSessionBeginLocal.Year > lastDayLocal.Year)
		{
			dayOfYearDelta = (dayOfYearDelta + new DateTime(lastDayLocal.Year, 12, 31).DayOfYear);
		}
		
		// Same day, or a clock set back: nothing is stored, not even the last day.
		if (dayOfYearDelta <= 0) return;
		
		if (dayOfYearDelta >= 1 && firstSessionEver == false)
		{
			forceActiveMissionsUpdate = true;
			newsBadgdesActive = true;
		}
		
		// Consecutive day, or no streak yet: the streak grows by one and both flags are raised.
		if (dayOfYearDelta == 1 || dailyBonusDaysCounter < 0)
		{
			if (dailyBonusDaysCounter < 0) dailyBonusDaysCounter = 0;
			dailyBonusDaysCounter++;
			EncryptedPlayerPrefs.SetInt(kShowDailyBonusKey, 1);
			EncryptedPlayerPrefs.SetInt(kDailyMissionsKey, 1);
			EncryptedPlayerPrefs.SetInt(kDaysInARowKey, dailyBonusDaysCounter);
		}
		else if (dayOfYearDelta > 1)
		{
			// A gap of more than one day: the grown value is kept as the previous counter, then
			// the streak restarts at 1.
			if (dailyBonusDaysCounter < 0) dailyBonusDaysCounter = 0;
			dailyBonusDaysCounter++;
			EncryptedPlayerPrefs.SetInt(kShowDailyBonusKey, 1);
			EncryptedPlayerPrefs.SetInt(kDailyMissionsKey, 1);
			EncryptedPlayerPrefs.SetInt(kPrevDaysCounterKey, dailyBonusDaysCounter);
			dailyBonusDaysCounter = 1;
			EncryptedPlayerPrefs.SetInt(kDaysInARowKey, dailyBonusDaysCounter);
		}
		
		EncryptedPlayerPrefs.SetInt(kDaysCounterKey, dailyBonusDaysCounter);
		
		// The day is stored only after a day change, so later sessions on the same day return
		// early above.
		EncryptedPlayerPrefs.SetUtcDate(kLastDayKey, currSessionBegin);
		EncryptedPlayerPrefs.SetInt(kLastDayValidKey, SessionsManager.Instance.IsCurrentSessionBeginValid() ? 1 : 0);
	}
	
	/// <summary>
	/// Using 0 rather than -1 makes the next consecutive-day session yield 1, and a longer gap also
	/// restarts at 1.
	/// </summary>
	public void ResetToFirstDay()
	{
		dailyBonusDaysCounter = 0;
		EncryptedPlayerPrefs.SetInt(kDaysCounterKey, dailyBonusDaysCounter);
		EncryptedPlayerPrefs.SetInt(kDaysInARowKey, dailyBonusDaysCounter);
	}
}
