/*
 * Draws an immediate-mode debug panel that stacks boxes down a fixed column: network online state,
 * network and local UTC times, the active event's data when there is one, and a button that opens
 * the Google Play saved games UI. Each box advances lYpos by its height plus a 5-pixel gap. The
 * shared box style is changed while drawing and restored before the Back button, which invokes
 * SwitchToMainWindow.
 */
using System;
using UnityEngine;
using Assets.Scripts.Network;

public class Debug_NetworkStatusGui : MonoBehaviour
{
    public System.Action SwitchToMainWindow;

    void OnGUI()
    {
        const int lWSpace = 300; //display and button width

        int lYpos = 80;
        int lXpos = 230;

        //== Display Current time state ==
        int lFontSize = GUI.skin.box.fontSize;
        TextAnchor lAnchor = GUI.skin.box.alignment;

        GUI.skin.box.alignment = TextAnchor.MiddleCenter;
        GUI.skin.box.fontSize = 25;

        // isNetworkVerified chooses the label, and the color tags are rich text inside the box
        // string.
        string lNetworkStatus = (NetworkController.isNetworkVerified) ? "<color=green>Online</color>" : "<color=red>Offline</color>";
        GUI.Box(new Rect(lXpos, lYpos, lWSpace, 46), "Network Status: " + lNetworkStatus);

        lYpos += 46 + 5;
        GUI.skin.box.fontSize = 18;
        // The third value is the network UTC converted to the device's local time zone.
        GUI.Box(new Rect(lXpos, lYpos, lWSpace, 46*3), "Network UTC: \n" + NetworkController.networkTime.networkUTC + "\nLocal UTC: \n" + NetworkController.networkTime.localUTC + "\nVerified Time: \n" + NetworkController.networkTime.networkUTC.ToLocalTime());
        GUI.skin.box.fontSize = 25;

        //== Display Event Server Values ==
        lYpos += (46 * 3) + 5;

        // Event details need both an available event and profile event data; otherwise a one-line
        // placeholder is drawn instead.
        if(NetworkController.eventServerClient.eventAvalible && ProfileManager.profile.eventData != null)
        {
            GUI.skin.box.alignment = TextAnchor.MiddleLeft;
            GUI.skin.box.fontSize = 15;

            Network.Api.Data.EventData lEventData = ProfileManager.profile.eventData;

            GUI.Box(new Rect(lXpos, lYpos, lWSpace, 46*4), "Event Data:\n"
                + "ID: " + lEventData.id + "\n"
                + "Name: " + lEventData.name + "\n"
                + "Type: " + lEventData.type + "\n"
                + "Target Value: " + lEventData.eventTargetContribution + "\n"
                + "Accumulated Value: " + lEventData.eventAccumulatedContribution + "\n\n"
                + "Key: " + lEventData.contributorKey + "\n"
                + "Player Local Contribution: " + lEventData.localContribution + "\n"
                + "Player Server Contribution: " + lEventData.serverContribution);

            // Moves past the event block by six row heights plus the gap before the save button is
            // drawn.
            lYpos += (46 * 6) + 5;
            GUI.skin.box.fontSize = 25;
            GUI.skin.box.alignment = TextAnchor.MiddleCenter;
        }
        else
        {
            GUI.Box(new Rect(lXpos, lYpos, lWSpace, 46), "Event Not avalible");
            lYpos += 46 + 5;
        }

        if(GUI.Button(new Rect(lXpos, lYpos, lWSpace, 46), "Call Save Ui"))
        {
            GooglePlaySavedGamesManager.Instance.ShowSavedGamesUI("See My Saves", 5, true, true);
        }

        //Restore Gui Values
        GUI.skin.box.alignment = lAnchor;
        GUI.skin.box.fontSize = lFontSize;

        if (GUI.Button(new Rect(Screen.width - 200 - 20, Screen.height - 46 - 20, 200, 46), "Back"))
        {
            // The check is needed because nothing may have assigned the callback.
            if (SwitchToMainWindow != null) SwitchToMainWindow();
        }
    }
}
