/*
 * Draws a single status box that reports whether the event server accepted a contribution. Callers
 * store the outcome with Set, and OnGUI renders it on every GUI pass.
 */
using Assets.Scripts.Network;
using UnityEngine;

public class Debug_EventServerContributionDisplay : MonoBehaviour
{
    private const int ButtonWidth = ( 300 * 2 );
    private const int ButtonHeight = 40;

    private bool mSucces;
    private int mContribution;

    void OnGUI()
    {
        int lYpos = 30;
        int lXpos = 50;

        int lFontSize = GUI.skin.box.fontSize;
        TextAnchor lAnchor = GUI.skin.box.alignment;

        // The box style belongs to the shared skin, so its alignment and font size are saved above
        // and restored at the end, which keeps other GUI drawing unchanged.
        GUI.skin.box.alignment = TextAnchor.MiddleCenter;
        GUI.skin.box.fontSize = 20;

        if (mSucces)
        {
            GUI.Box(new Rect(lXpos, lYpos, 225 * 2, 40), "Event Server Accepted contribution: " + mContribution);
        }
        else
        {
            GUI.Box(new Rect(lXpos, lYpos, 300, 40), "Event Server contribution Error");
        }

        lYpos += 45;

        GUI.skin.box.fontSize = lFontSize;
        GUI.skin.box.alignment = lAnchor;
    }

    public void Set(bool iSucces, int iContribution)
    {
        mSucces = iSucces;
        mContribution = iContribution;
    }
}
