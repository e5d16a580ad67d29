/*
 * Builds a notification popup. The constructor creates the backplate, the close button, the OK
 * button and three text meshes (header, message and OK label), then lays them out once.
 * UpdateGuiPositions works out every position from the GUI camera's viewport corners in world
 * units and places the plate and the base elements. It ends by calling UpdateContentPositions, so
 * subclasses can place their own items, and backplateHeight lets them resize the plate. A click
 * that hits either button disables the popup and then calls the optional callback.
 */
using System;
using UnityEngine;

/// <summary>
/// Popup showing a message with an OK button; the close and OK buttons both dismiss it, then
/// call the optional onClose.
/// </summary>
public class NotificationPopup : GuiPopup
{
    private readonly Action mOnClose;
    private GuiButton mOkBtn;
    private TextMesh mButtonText;
    private TextMesh mHeaderText;
    private TextMesh mMessageText;

    protected override string popupName
    {
        get { return "Notification"; }
    }

    public NotificationPopup(Camera iGuiCamera, string iText, Action iOnClose = null)
        : base(iGuiCamera)
    {
        mOnClose = iOnClose;
        CreateBackground();
        CreateCloseButton();

        mOkBtn = LoadButton(0.15f, "Gui/Prorotype/Buttons/Button_SmallGreen_Inactive");

        mHeaderText = CreateTextMesh("Gui/Font/GOTHICB HiRes");
        mHeaderText.text = popupName;
        mHeaderText.anchor = TextAnchor.UpperCenter;
        mHeaderText.transform.localScale = Vector3.one * 0.01349906f;

        mMessageText = CreateTextMesh();
        mMessageText.anchor = TextAnchor.MiddleCenter;
        mMessageText.transform.localScale = Vector3.one * 0.02205726f;
        mMessageText.text = iText;

        mButtonText = CreateTextMesh("Gui/Font/GOTHICB HiRes");
        mButtonText.anchor = TextAnchor.MiddleCenter;
        mButtonText.transform.localScale = Vector3.one * 0.01370632f;
        mButtonText.text = "OK";
        mButtonText.color = new Color32(83, 137, 1, 255);

        // This has to run after every text mesh exists, because the layout writes to all of them.
        // Since it is called from the constructor, a subclass's UpdateContentPositions override
        // runs before that subclass's own constructor body.
        UpdateGuiPositions();
    }

    /// <summary>
    /// The backplate's share of the screen height; it spans the full width.
    /// </summary>
    protected virtual float backplateHeight
    {
        get { return 0.45f; }
    }

    public override void UpdateGuiPositions()
    {
        base.UpdateGuiPositions();

        Vector3 bottomLeftViewportPoint = mGuiCamera.ViewportToWorldPoint(new Vector3(0, 0, 0));
        Vector3 topRightViewportPoint = mGuiCamera.ViewportToWorldPoint(new Vector3(1, 1, 0));
        float width = Mathf.Abs(bottomLeftViewportPoint.x - topRightViewportPoint.x);

        // The width is the full viewport width in world units, and the height is a backplateHeight
        // share of the viewport height. For example, corners at (-8, -5) and (8, 5) give a plate
        // of 16 by 4.5.
        Vector2 backPlateSize = new Vector2(width, Mathf.Abs(bottomLeftViewportPoint.y - topRightViewportPoint.y) * backplateHeight);

        mBackplate.transform.position = backPlateSize * 0.5f;
        mBackplate.transform.position += new Vector3(0, 0, -0.5f);
        mBackplateMeshFilter.mesh = GenerateBackplateMesh(backPlateSize);

        Vector3 buttonOffset = new Vector3(-0.02f, -0.03f, 0) * mScale;
        // Starts from the point (w/2, h/2) and steps in by the button's half extents, so the
        // button's bounds end at that point. It then nudges the button by buttonOffset, which
        // grows with mScale.
        mCloseButton.position = new Vector3(backPlateSize.x * 0.5f, backPlateSize.y * 0.5f, -0.6f) - new Vector3(mCloseButton.bounds.extents.x, mCloseButton.bounds.extents.y, 0) + buttonOffset;
        mHeaderText.transform.position = new Vector3(0, backPlateSize.y * 0.5f - 0.05f * mScale, -0.6f);

        mOkBtn.position = new Vector3(0, -backPlateSize.y * 0.5f, -0.6f);
        // Elements on the plate use z -0.6, against the plate's -0.5. The label sits a further
        // 0.01 lower in z (-0.61) and 0.005 above the button's centre.
        mButtonText.transform.position = mOkBtn.position + new Vector3(0f, 0.005f, -0.01f);
        mMessageText.transform.position = new Vector3(0, 0, -0.6f);
        UpdateContentPositions(backPlateSize);
    }

    /// <summary>
    /// Places what a subclass shows on the backplate of the given size.
    /// </summary>
    protected virtual void UpdateContentPositions(Vector2 iBackPlateSize)
    {
    }

    protected override void OnInputClick(Ray iTouchRay)
    {
        if (mCloseButton.Raycast(iTouchRay) || mOkBtn.Raycast(iTouchRay))
        {
            // Closed before the callback runs, so the callback may open another popup.
            Disable();

            if (mOnClose != null)
            {
                mOnClose();
            }
        }
    }
}
