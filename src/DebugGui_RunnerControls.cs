/*
 * Debug IMGUI panel that toggles flags on the assigned RoadRunner and its monster component,
 * saving each new value to PlayerPrefs as 1 or 0. It also cycles the scene camera's presets and
 * offers a Resume button that invokes ResumeGame. Buttons are stacked down the left edge 115 px
 * apart, with a wider gap before the camera button. The shared button font size is raised to 30
 * while drawing and restored at the end.
 */
using System;

using UnityEngine;

public class DebugGui_RunnerControls : MonoBehaviour
{
	public RoadRunner mRoadRunner;

	public Action ResumeGame;

	private void OnGUI()
	{
		int lSizeY = 110;
		int lPositionY = 10;

		int lPosition = 10;

		int prevSize = GUI.skin.button.fontSize;
        GUI.skin.button.fontSize = 30;

		if (GUI.Button(new Rect(lPosition, lPositionY, 200, lSizeY), "AutoTurn:\n" + mRoadRunner.mAutoTurn))
		{
			mRoadRunner.mAutoTurn = !mRoadRunner.mAutoTurn;

            PlayerPrefs.SetInt("Debug Gui Autoturn", mRoadRunner.mAutoTurn ? 1 : 0);
		}

        lPositionY += lSizeY + 5;

		if (GUI.Button(new Rect(lPosition, lPositionY, 200, lSizeY), "UnKillable:\n" + mRoadRunner.mUnkillable))
		{
			mRoadRunner.mUnkillable = !mRoadRunner.mUnkillable;

			PlayerPrefs.SetInt("Debug Gui UnKillable", mRoadRunner.mUnkillable ? 1 : 0);
		}

		lPositionY += lSizeY + 5;

        if (GUI.Button(new Rect(lPosition, lPositionY, 200, lSizeY), "Free\nMonster Mode\n" + mRoadRunner.mMonsterComponent.TempMonsterTransforFree))
        {
            mRoadRunner.mMonsterComponent.TempMonsterTransforFree = !mRoadRunner.mMonsterComponent.TempMonsterTransforFree;

			PlayerPrefs.SetInt("Debug Gui TempMonsterTransforFree", mRoadRunner.mMonsterComponent.TempMonsterTransforFree ? 1 : 0);
        }

		// The extra 30 px separates the camera button from the toggle buttons above it.
		lPositionY += lSizeY + 35;
		if(CommonObjects.sceneCamera != null)
		{
			SceneCamera lCamera = CommonObjects.sceneCamera;
	        // Without presets the button cycles nothing; the rest of the overlay is still drawn.
	        if (GUI.Button(new Rect(lPosition, lPositionY, 300, lSizeY), "Camera Preset:\n" + lCamera.mPresetName)
	            && lCamera.mCameraPresets != null && lCamera.mCameraPresets.Length > 0)
	        {
	            // If the current name matches no preset, FindIndex returns -1 and index + 1 picks
	            // the first preset. The last preset wraps around too: with 3 presets and index 2,
	            // 3 equals Length, so preset 0 is applied.
	            int index = Array.FindIndex(lCamera.mCameraPresets, w => w.name.Equals(lCamera.mPresetName));

	            if (index + 1 == lCamera.mCameraPresets.Length)
	            {
	                lCamera.ApplyPreset(lCamera.mCameraPresets[0]);
	            }
	            else
	            {
	                lCamera.ApplyPreset(lCamera.mCameraPresets[index + 1]);
	            }
	        }
		}

		if (GUI.Button(new Rect(Screen.width - 200, Screen.height - lSizeY, 200, lSizeY), "Resume"))
		{
			if (ResumeGame != null)
				ResumeGame();
		}

		// Restoring the font size keeps other IMGUI buttons at their own size.
		GUI.skin.button.fontSize = prevSize;
	}
}
