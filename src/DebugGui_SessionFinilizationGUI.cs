/*
 * Draws a single Ok button low on the screen that invokes SwitchToMenuiAction when pressed, if
 * that action is set.
 */
using System;
using UnityEngine;

public class DebugGui_SessionFinilizationGUI : MonoBehaviour
{
	public Action SwitchToMenuiAction;

	private void OnGUI()
	{
		int lPositionX = Mathf.FloorToInt(Screen.width * 0.5f);
		int lPositionY = Mathf.FloorToInt(Screen.height * 0.8f);

		if (GUI.Button(new Rect(lPositionX - 40, lPositionY, 220, 80), "Ok"))
		{
			if (SwitchToMenuiAction != null)
			{
				SwitchToMenuiAction();
			}
		}
	}
}
