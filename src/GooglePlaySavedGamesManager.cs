using GooglePlayGames;
using UnityEngine;

/// <summary>
/// Shows the player's saved games on Google Play Games. There is no saved-games screen here: the
/// saved games are written to the log.
/// </summary>
public class GooglePlaySavedGamesManager
{
	private static GooglePlaySavedGamesManager mInstance;

	public static GooglePlaySavedGamesManager Instance
	{
		get
		{
			if (mInstance == null)
			{
				mInstance = new GooglePlaySavedGamesManager();
			}
			return mInstance;
		}
	}

	/// <summary>
	/// Lists at most iMaxDisplayed saved games, newest first, under iTitle. The create and delete
	/// choices of the platform's screen have no use without one.
	/// </summary>
	public void ShowSavedGamesUI(string iTitle, int iMaxDisplayed, bool iAllowCreate, bool iAllowDelete)
	{
		if (PlayGames.isSignedIn == false)
		{
			Debug.LogWarning("GooglePlaySavedGamesManager: Player not signed in, no saved games to show.");
			return;
		}

		SavedGameInfo[] lSavedGames = PlayGames.ListSavedGames();
		Debug.Log(iTitle + ": " + lSavedGames.Length + " saved game(s)");

		for (int i = 0; i < lSavedGames.Length && i < iMaxDisplayed; i++)
		{
			Debug.Log("  " + lSavedGames[i].name + ", " + lSavedGames[i].lastModifiedUtc.ToLocalTime() + ", " + lSavedGames[i].length + " bytes");
		}
	}
}
