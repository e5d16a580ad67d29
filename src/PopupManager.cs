using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the open popups as a stack: the top one is updated and gets the input. Opening the first
/// popup and closing the last one call the two callbacks given to Initialize, which move the frame
/// to the popups and back to the game.
/// </summary>
public class PopupManager
{
    private static PopupManager sInstance;

    private readonly List<GuiPopup> mPopups = new List<GuiPopup>();
    private Action mOnPopupShown;
    private Action mOnAllClosed;
    private Vector2 mLastScreenSize;

    public static PopupManager Instance
    {
        get
        {
            if (sInstance == null)
            {
                sInstance = new PopupManager();
            }
            return sInstance;
        }
    }

    public void Initialize(Action iOnPopupShown, Action iOnAllClosed)
    {
        mOnPopupShown = iOnPopupShown;
        mOnAllClosed = iOnAllClosed;
        mPopups.Clear();
    }

    /// <summary>
    /// Updates the top popup; after a screen resize every open popup is laid out again first.
    /// </summary>
    public void Update(float iDeltaTime)
    {
        if (mPopups.Count == 0)
        {
            return;
        }

        Vector2 lScreenSize = new Vector2(Screen.width, Screen.height);
        if (lScreenSize != mLastScreenSize)
        {
            mLastScreenSize = lScreenSize;
            foreach (GuiPopup lPopup in mPopups.ToArray())
            {
                lPopup.UpdateGuiPositions();
            }
        }

        mPopups[mPopups.Count - 1].Update(iDeltaTime);
    }

    /// <summary>
    /// Puts the popup on top. Called from GuiPopup's constructor, before the subclass has set its
    /// fields, so nothing of the popup is used here.
    /// </summary>
    public void EnablePopup(GuiPopup iPopup)
    {
        mPopups.Add(iPopup);

        if (mPopups.Count == 1)
        {
            mLastScreenSize = new Vector2(Screen.width, Screen.height);
            if (mOnPopupShown != null)
            {
                mOnPopupShown();
            }
        }
    }

    /// <summary>
    /// Closes the top popup. A popup closes itself before running a callback that may open the
    /// next one, so the all-closed callback can come just before the next popup is shown.
    /// </summary>
    public void DisablePopup()
    {
        if (mPopups.Count == 0)
        {
            Debug.LogError("PopupManager: DisablePopup called while no popup is open.");
            return;
        }

        mPopups.RemoveAt(mPopups.Count - 1);

        if (mPopups.Count == 0 && mOnAllClosed != null)
        {
            mOnAllClosed();
        }
    }

    /// <summary>
    /// Hands the touch to the top popup; with none open it is dropped.
    /// </summary>
    public void ProcessInput(Touch iTouch, InputProcessor.InterpretedAction iInterpretedAction, float iGyro)
    {
        if (mPopups.Count == 0)
        {
            return;
        }

        mPopups[mPopups.Count - 1].ProcessInput(iTouch, iInterpretedAction, iGyro);
    }
}
