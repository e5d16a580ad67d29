/*
 * Yes/No popup showing a message. Pressing Yes closes it and then runs the supplied action, while
 * pressing No only closes it. On each layout the message is shrunk to fit the view width, and the
 * backplate height is built from the message and button heights so that both buttons sit on its
 * bottom edge.
 */
using System;
using UnityEngine;

public class ConfirmationPopup : GuiPopup
{
    /// <summary>
    /// May be null, in which case Yes behaves like No.
    /// </summary>
    private readonly Action mOnPressedOk;
    private TextMesh mButtonText;
    private TextMesh mHeaderText;
    private TextMesh mMessageText;

    private GuiComplexButton mAcceptButton;
    private GuiComplexButton mDeclineButton;

    protected override string popupName
    {
        get { return "Confirmation"; }
    }

    public ConfirmationPopup(Camera iGuiCamera, string iText, Action iOnPressedOk)
        : base(iGuiCamera)
    {
        mOnPressedOk = iOnPressedOk;
        CreateBackground();

        mMessageText = CreateTextMesh();
        mMessageText.anchor = TextAnchor.MiddleCenter;
        mMessageText.transform.localScale = Vector3.one *0.024f;
        mMessageText.text = iText;


        mAcceptButton = new GuiComplexButton(mRoot, ButtonTexture.Green, new TextElement(TextManager.GetText("Button_YES")));
        mDeclineButton = new GuiComplexButton(mRoot, ButtonTexture.Green, new TextElement(TextManager.GetText("Button_NO")));

        UpdateGuiPositions();
    }

    public override void UpdateGuiPositions()
    {
        base.UpdateGuiPositions();

        Vector3 bottomLeftViewportPoint = mGuiCamera.ViewportToWorldPoint(new Vector3(0, 0, 0));
        Vector3 topRightViewportPoint = mGuiCamera.ViewportToWorldPoint(new Vector3(1, 1, 0));
        float width = Mathf.Abs(bottomLeftViewportPoint.x - topRightViewportPoint.x);

        // The text is placed before its renderer bounds are read. A zero-width measurement, such
        // as from empty text, skips scaling so the division below never uses zero.
        mMessageText.transform.position = new Vector3(0, 0, -0.6f);
        var messageBounds = mMessageText.GetComponent<MeshRenderer>().bounds;
        if (Mathf.Abs(messageBounds.size.x) > 0f)
        {
            if (messageBounds.size.x > width - 0.1f)
            {
                // The scale is multiplied, so text that already fits is left alone. Example: with
                // a view width of 10 and a 12-unit-wide message, the factor is 9.9 / 12 = 0.825,
                // leaving a 0.05 margin on each side.
                mMessageText.transform.localScale *= (width - 0.1f) / messageBounds.size.x;
            }
        }


        // The bounds are read again because the rescale above may have changed the text's height.
        var textBounds = mMessageText.GetComponent<MeshRenderer>().bounds;
      
        // The plate is tall enough for the text plus one button and a small margin; the buttons
        // are then centered on its bottom edge.
        Vector2 backPlateSize = new Vector2(width, textBounds.size.y + mAcceptButton.bounds.size.y + 0.05f);

        
        mBackplate.transform.position = backPlateSize * 0.5f;
        mBackplate.transform.position += new Vector3(0, 0, -0.5f);
        mBackplateMeshFilter.mesh = GenerateBackplateMesh(backPlateSize);

        

        // Each button is inset 27% of the view width from its side; a width of 10 puts them at x
        // -2.3 and +2.3.
        float buttonGap = width * 0.27f;

        mAcceptButton.position = new Vector3(-backPlateSize.x*0.5f + buttonGap, -backPlateSize.y * 0.5f, -0.6f);
        mDeclineButton.position = new Vector3(backPlateSize.x*0.5f - buttonGap, -backPlateSize.y * 0.5f, -0.6f);
    }

    protected override void OnInputClick(Ray iTouchRay)
    {
        if (mAcceptButton.Raycast(iTouchRay))
        {
            // The popup is closed before the action runs, so the action sees this popup already
            // unregistered and destroyed.
            Disable();
            
            if (mOnPressedOk != null)
            {
                mOnPressedOk();
            }
        }

        if (mDeclineButton.Raycast(iTouchRay))
        {
            Disable();
        }
    }
}
