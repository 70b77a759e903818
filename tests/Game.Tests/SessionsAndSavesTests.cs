using System;
using System.IO;
using UnityEngine;
using TorroVex;
using Xunit;

/// <summary>
/// The player's data saved encrypted and read back after the game is restarted, and the daily streak counted
/// at each session begin (the start, and each return from a pause) past the new day that the missions' test takes.
/// </summary>
public class SessionsAndSavesTests : Game
{
	private static void PauseAndComeBack ()
	{
		EngineLoop.SendApplicationPause (true);
		EngineLoop.SendApplicationPause (false);
	}

	[Fact]
	public void SavedDataIsEncryptedAndReadBackAfterARestart ()
	{
		DateTime day = new DateTime (2024, 2, 29, 23, 30, 0, DateTimeKind.Utc);
		EncryptedPersistentData saved = new EncryptedPersistentData ();
		saved.SetInt ("coins", 1250);
		saved.SetString ("deck_1", "animals|farm");
		saved.SetBool ("sticker_cow", true);
		saved.SetFloat ("deco_x0", 0.25f);
		saved.SetLong ("best", 1L << 40);
		saved.SetUtcDate ("ldk", day);
		saved.Save ();

		// A restart: the engine forgets everything and PlayerPrefs is read again from its file.
		EngineLoop.Reset ();

		EncryptedPersistentData data = new EncryptedPersistentData ();
		Assert.Equal (1250, data.GetInt ("coins", 0));
		Assert.Equal ("animals|farm", data.GetString ("deck_1", null));
		Assert.True (data.GetBool ("sticker_cow", false));
		Assert.Equal (0.25f, data.GetFloat ("deco_x0", 0f));
		Assert.Equal (1L << 40, data.GetLong ("best", 0));
		Assert.Equal (day, data.GetUtcDate ("ldk"));
		Assert.False (data.HasKey ("never_set"));
		Assert.Equal (0, data.GetUtcDate ("never_set").Ticks);
		string file = File.ReadAllText (Path.Combine (EngineLoop.PersistentDataPath, "PlayerPrefs.json"));
		Assert.DoesNotContain ("coins", file);
		Assert.DoesNotContain ("animals", file);
	}

	[Fact]
	public void ASameDayReturnKeepsTheStreakAndThreeDaysAwayBreakIt ()
	{
		EncryptedPlayerPrefs.SetInt ("dck", 2);
		EncryptedPlayerPrefs.SetUtcDate ("ldk", DateTime.UtcNow.AddDays (-1));
		Start ();
		StrawberryDailyEventsManager daily = StrawberryDailyEventsManager.Instance;
		Assert.Equal (3, daily.DaysInARow);
		Assert.True ((DateTime.UtcNow - SessionsManager.Instance.GetCurrentSessionBegin ()).TotalSeconds < 60);

		daily.DailyPopupHasToShow = false;
		PauseAndComeBack ();
		Assert.Equal (3, daily.DaysInARow);
		Assert.False (daily.DailyPopupHasToShow);

		// Three days away break the streak: it starts again at one.
		EncryptedPlayerPrefs.SetUtcDate ("ldk", DateTime.UtcNow.AddDays (-3));
		PauseAndComeBack ();
		Assert.Equal (1, daily.DaysInARow);
		Assert.True (daily.DailyPopupHasToShow);
	}
}
