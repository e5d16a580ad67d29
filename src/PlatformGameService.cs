using System;
using GooglePlayGames;
using UnityEngine;

/// <summary>
/// The platform's game service (Google Play Games): signs the player in at start and keeps the
/// profile as a cloud saved game.
/// </summary>
public static class PlatformGameService
{
	private const string CloudSaveName = "Profile";

	/// <summary>
	/// Raised once the player is signed in, with the cloud saved profile's text (null when there is
	/// none).
	/// </summary>
	public static event Action<string> CloudSaveFileStringLoaded;

	public static bool isPlayerConnected
	{
		get { return PlayGames.isSignedIn; }
	}

	public static void Initialize()
	{
		PlayGames.SignIn(OnSignedIn);
	}

	public static void CloudSaveProfile(string iProfileString)
	{
		PlayGames.WriteSavedGame(CloudSaveName, iProfileString);
	}

	private static void OnSignedIn(bool iSignedIn)
	{
		if (iSignedIn == false)
		{
			Debug.LogWarning("PlatformGameService: Player not signed in, cloud save unavailable.");
			return;
		}

		string lFileString = PlayGames.ReadSavedGame(CloudSaveName);

		if (CloudSaveFileStringLoaded != null)
		{
			CloudSaveFileStringLoaded(lFileString);
		}
	}
}
