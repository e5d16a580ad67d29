/*
 * Lets a tester edit the active player profile directly. Each resource row shows its value with
 * plus and minus buttons, and the returned value is written straight back to the profile on every
 * GUI pass. Further buttons cycle the tutorial state, clear purchased avatars or built castle
 * nodes, and save the profile. Rows are laid out by a running y coordinate: 50 pixels per resource
 * row, with extra 30-pixel gaps between groups.
 */
using System;
using UnityEngine;

public class Debug_ProfileEditorGui : MonoBehaviour
{
    public System.Action SwitchToMainWindow;

    /// <summary>
    /// Reads ProfileManager.profile on each access instead of caching it, so edits land on
    /// whichever profile is currently active.
    /// </summary>
    private PlayerProfile profile
    {
        get { return ProfileManager.profile; }
    }

    void OnGUI()
    {
        GUI.Box(new Rect(10, 10, 400, 600), string.Empty);

        int lFontSize = GUI.skin.box.fontSize;
        TextAnchor lAnchor = GUI.skin.box.alignment;

        GUI.skin.box.alignment = TextAnchor.MiddleLeft;
        GUI.skin.box.fontSize = 25;

        int lYCoord = 20;
        int lXCoord = 20;

        // Each row steps by its own increment; for example, pressing + on Coins at 250 gives 1250,
        // and pressing - then gives 250 again.
        profile.coins = DrawResourceIndicator(profile.coins, 1000, "Coins", lXCoord, lYCoord);
        lYCoord += 50;
        profile.gems = DrawResourceIndicator(profile.gems, 10, "Gems", lXCoord, lYCoord);
        lYCoord += 50;
        profile.keys = DrawResourceIndicator(profile.keys, 1, "Keys", lXCoord, lYCoord);
        lYCoord += 50;
        lYCoord += 30;

        profile.resourcesWood = DrawResourceIndicator(profile.resourcesWood, 50, "Wood", lXCoord, lYCoord);
        lYCoord += 50;
        profile.resourcesStone = DrawResourceIndicator(profile.resourcesStone, 50, "Stone", lXCoord, lYCoord);
        lYCoord += 50;
        profile.resourcesOil = DrawResourceIndicator(profile.resourcesOil, 20, "Oil", lXCoord, lYCoord);
        lYCoord += 50;
        profile.resourcesCobweb = DrawResourceIndicator(profile.resourcesCobweb, 20, "Cobweb", lXCoord, lYCoord);
        lYCoord += 50;
        profile.resourcesBone = DrawResourceIndicator(profile.resourcesBone, 20, "Bone", lXCoord, lYCoord);
        lYCoord += 50;
        profile.resourcesAmber = DrawResourceIndicator(profile.resourcesAmber, 10, "Amber", lXCoord, lYCoord);
        lYCoord += 50;
        profile.resourcesEye = DrawResourceIndicator(profile.resourcesEye, 10, "Eye", lXCoord, lYCoord);
        lYCoord += 50;
        profile.resourcesHeart = DrawResourceIndicator(profile.resourcesHeart, 10, "Heart", lXCoord, lYCoord);
        lYCoord += 50;
        profile.resourcesBrain = DrawResourceIndicator(profile.resourcesBrain, 10, "Brain", lXCoord, lYCoord);
        lYCoord += 50;
        lYCoord += 30;

        profile.monsterCharges = DrawResourceIndicator(profile.monsterCharges, 1, "Monster Charges", lXCoord, lYCoord);
        lYCoord += 80;

        if (GUI.Button(new Rect(lXCoord, lYCoord, 200, 46), "Tutorial State:\n" + (profile.tutorialState)))
        {
            // Cycles the state forward and wraps back to Controls once the next value would be
            // above Completed.
            if ((int)(profile.tutorialState + 1) > (int)TutorialController.TutorialState.Completed)
            {
                profile.tutorialState = TutorialController.TutorialState.Controls;
            }
            else
            {
                profile.tutorialState = (TutorialController.TutorialState)((int)profile.tutorialState + 1);
            }
        }
        lYCoord += 56;

        if (GUI.Button(new Rect(lXCoord, lYCoord, 200, 46), "Reset Avatars"))
        {
            profile.purchasedAvatars = null;
        }
        lYCoord += 56;

        if (GUI.Button(new Rect(lXCoord, lYCoord, 200, 46), "Reset Castle"))
        {
            // The node list is cleared before CastleManager.UpdateNodeStatus runs, so the refresh
            // sees the reset state.
            profile.builtNodes = null;
            CastleManager.UpdateNodeStatus();
        }
        lYCoord += 56;

        if (GUI.Button(new Rect(lXCoord, lYCoord, 200, 46), "Save Profile"))
        {
            // This is the only control here that calls SaveActiveProfile; the other buttons just
            // assign profile fields.
            ProfileManager.SaveActiveProfile();
        }
        lYCoord += 56;

        //Restore Gui Values
        GUI.skin.box.alignment = lAnchor;
        GUI.skin.box.fontSize = lFontSize;

        if (GUI.Button(new Rect(Screen.width - 200 - 20, Screen.height - 46 - 20, 200, 46), "Back"))
        {
            if (SwitchToMainWindow != null) SwitchToMainWindow();
        }
    }

    /// <summary>
    /// Draws a label showing the value, with 35-pixel + and - buttons to its right. The int is
    /// passed by value, so the caller must assign the returned result for a click to take effect.
    /// </summary>
    private int DrawResourceIndicator(int iValue, int iIncrement, string iName, int iXpos, int iYpos)
    {
        GUI.Label(new Rect(iXpos, iYpos, 200, 80), "<size=25> " + iName + ": " + (iValue) + "</size>");
        if (GUI.Button(new Rect(iXpos + 150 + 30, iYpos, 35, 35), "<size=28> + </size>"))
        {
            iValue += iIncrement;
        }
        if (GUI.Button(new Rect(iXpos + 150 + 65 + 30, iYpos, 35, 35), "<size=28> - </size>"))
        {
            iValue -= iIncrement;
        }
        // Clamps the value at zero from below; for example, Gems at 5 minus 10 gives -5, which is
        // returned as 0.
        return Mathf.Clamp(iValue, 0, int.MaxValue);
    }
}
