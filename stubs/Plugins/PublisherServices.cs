// Stands in for the publisher's and the maker's native services: MCUtilsBindings (native bindings: test-build
// switch, more-games and news board), AndroidUtils (the app's package info), NorronorAPIManager (highscores)
// and NorronorNewsManager (the news feed). There is no such service here: calls are logged, no news.
using UnityEngine;

public static class MCUtilsBindings
{
	/// <summary>Never a test build: nothing is granted without payment.</summary>
	public static bool IsMassiveTestBuild ()
	{
		return false;
	}

	public static void ShowMoreGames ()
	{
		Debug.Log ("MCUtilsBindings.ShowMoreGames: no store here");
	}

	public static void ShowBoard ()
	{
		Debug.Log ("MCUtilsBindings.ShowBoard: no news board here");
	}
}

public static class AndroidUtils
{
	/// <summary>The version of the built game, as major.minor.</summary>
	public static string GetVersionName ()
	{
		return typeof(AndroidUtils).Assembly.GetName ().Version.ToString (2);
	}
}

public class NorronorAPIManager : MonoBehaviour
{
	public class HighscoreData
	{
	}

	public void ShowHighscores (HighscoreData data)
	{
		Debug.Log ("NorronorAPIManager.ShowHighscores: no highscores service here");
	}
}

public class NorronorNewsManager
{
	public static readonly NorronorNewsManager Instance = new NorronorNewsManager ();

	public int TotalNews
	{
		get { return 0; }
	}

	public int UnreadNews
	{
		get { return 0; }
	}
}
