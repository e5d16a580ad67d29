/*
 * Debug overlay that draws challenge strings as IMGUI boxes centred on screen and shifted by
 * mPixelPosModifier. DisplayChallenges builds those strings from Challenge objects. In menuMode
 * the overlay also shows the key count, a Skip button on each row that skips that challenge
 * through the shared controller and rebuilds the list, and a Back button that invokes
 * SwitchToMainWindow.
 */
using System;
using UnityEngine;

public class DebugGui_ChallengeDisplay : MonoBehaviour
{
	public string[] mChallengesStrings;

	public bool menuMode;

	public Action SwitchToMainWindow;

	public Vector2 mPixelPosModifier = Vector2.zero;

	private void OnGUI()
	{
		if (mChallengesStrings == null || mChallengesStrings.Length == 0)
			return;

		// Rows are 50 px high, so 4 rows on a 1080 px screen start at 540 - 100 = 440 before the
		// modifier is added. Horizontally the block starts 250 px left of centre, which is half
		// the 500 px row width.
		int lYPos = (int)mPixelPosModifier.y + (Mathf.FloorToInt(Screen.height * 0.5f - mChallengesStrings.Length * 50 * 0.5f));
		int lXPos = (int)mPixelPosModifier.x + Mathf.FloorToInt(Screen.width * 0.5f - 250);

		// The shared box skin is changed only for the header and then restored, so other IMGUI
		// code keeps its own box style.
		int prevSize = GUI.skin.box.fontSize;
		TextAnchor prevAlignment = GUI.skin.box.alignment;
		GUI.skin.box.alignment = TextAnchor.MiddleCenter;
		GUI.skin.box.fontSize = 25;

		GUI.Box(new Rect(lXPos, lYPos, 200, 50), "Challenges");

		if (menuMode)
		{
		GUI.Box(new Rect(lXPos + 200, lYPos, 150, 50), "Keys: " + ProfileManager.profile.keys.ToString());
		}

		GUI.skin.box.fontSize = prevSize;
		GUI.skin.box.alignment = prevAlignment;
		lYPos += 50;

		for (int i = 0; i < mChallengesStrings.Length; ++i)
		{
			int prevSize2 = GUI.skin.box.fontSize;
			TextAnchor prevAlignment2 = GUI.skin.box.alignment;
			GUI.skin.box.alignment = TextAnchor.MiddleCenter;
			GUI.skin.box.fontSize = 25;
			GUI.Box(new Rect(lXPos, lYPos, 500, 50), mChallengesStrings[i]);

			if (menuMode)
			{
				if (GUI.Button(new Rect(lXPos + 500, lYPos, 60, 50), "Skip"))
				{
					// This skips the challenge at this row's index, then refreshes the strings
					// from the controller's active challenges.
					SkipChellengeHack(i);
				}
			}

			GUI.skin.box.fontSize = prevSize2;
			GUI.skin.box.alignment = prevAlignment2;
			lYPos += 50;
		}

		if (menuMode)
		{
			if (GUI.Button(new Rect(Screen.width - 200 - 20, Screen.height - 50 - 20, 200, 50), "Back"))
			{
				if (SwitchToMainWindow != null)
					SwitchToMainWindow();
			}
		}
	}

	public void DisplayChallenges(Challenge[] iChallenges)
	{
		mChallengesStrings = new string[iChallenges.Length];

		for (int i = 0; i < iChallenges.Length; ++i)
		{
			// Each line is the description key followed by either a green rich-text "Completed" or
			// plain "InProgress".
			mChallengesStrings[i] = iChallenges[i].descriptionKey + " : " + (iChallenges[i].completed ? "<color=green>Completed</color>" : "InProgress");
		}
	}

	private void SkipChellengeHack(int iIndex)
	{
		CommonObjects.challengeController.SkipChallenge(iIndex);
		DisplayChallenges(CommonObjects.challengeController.activeChallenges);
	}
}
