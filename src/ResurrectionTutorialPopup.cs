using UnityEngine;

/// <summary>
/// The resurrection screen's one-time tutorial: a notification with the tutorial text.
/// </summary>
public class ResurrectionTutorialPopup : NotificationPopup
{
    protected override string popupName
    {
        get { return "Resurrection Tutorial"; }
    }

    public ResurrectionTutorialPopup(Camera iGuiCamera, string iText)
        : base(iGuiCamera, iText)
    {
    }
}
