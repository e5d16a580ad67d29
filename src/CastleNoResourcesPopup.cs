/*
 * Popup telling the player that a castle node can't be afforded, listing each resource in the
 * node's price as the player's amount against the required amount. The constructor builds the
 * background, close and OK buttons, header, message and price elements under the popup root,
 * colors each price line, then lays everything out once through UpdateGuiPositions. The layout
 * sizes a backplate to the full view width and part of its height, anchors the buttons and texts
 * to its edges, and stacks the price lines downward. Both buttons only close the popup.
 */
using System;
using UnityEngine;

public class CastleNoResourcesPopup : GuiPopup
{
    private GuiButton mOkBtn;
    private TextMesh mButtonText;
    private TextMesh mHeaderText;
    private TextMesh mMessageText;
    private GuiPriceElement[] mPriceElements;

    protected override string popupName
    {
        get { return "Castle No Resources"; }
    }

    public CastleNoResourcesPopup(Camera iGuiCamera, CastleManager.Node iNode)
        : base(iGuiCamera)
    {
        CreateBackground();
        CreateCloseButton();

        mOkBtn = LoadButton(.15f, "Gui/Prorotype/Buttons/Button_SmallGreen_Inactive");

        mHeaderText = CreateTextMesh("Gui/Font/GOTHICB HiRes");
        mHeaderText.text = popupName;
        mHeaderText.anchor = TextAnchor.UpperCenter;
        mHeaderText.transform.localScale = Vector3.one * 0.01349906f;


        mMessageText = CreateTextMesh();
        mMessageText.anchor = TextAnchor.MiddleCenter;
        mMessageText.transform.localScale = Vector3.one * 0.02205726f;
        mMessageText.text = "Not enough resources";

        mButtonText = CreateTextMesh("Gui/Font/GOTHICB HiRes");
        mButtonText.anchor = TextAnchor.MiddleCenter;
        mButtonText.transform.localScale = Vector3.one * 0.01370632f;
        mButtonText.text = "OK";
        mButtonText.color = new Color32(83, 137, 1, 255);

        // The price elements come from the node's price and are parented under mRoot;
        // UpdateGuiPositions later positions every entry of this array.
        mPriceElements = iNode.price.CreatePriceElements(mRoot);

        if (mPriceElements != null && mPriceElements.Length > 0)
        {
            for (int i = 0; i < mPriceElements.Length; i++)
            {
                GuiPriceElement element = mPriceElements[i];
                PlayerProfile localProfile = ProfileManager.profile;
                CastleManager.Price localPrice = iNode.price;

                int totalAmmount;
                int requeriedAmmount;

                // The element's icon type picks which profile amount and which price field are
                // compared; any other type throws and aborts construction of the popup.
                switch (element.iconType)
                {
                    case Resource.Coins:
                        totalAmmount = localProfile.coins;
                        requeriedAmmount = localPrice.coins;
                        break;
                    case Resource.Gems:
                        totalAmmount = localProfile.gems;
                        requeriedAmmount = localPrice.gems;
                        break;
                    case Resource.Wood:
                        totalAmmount = localProfile.resourcesWood;
                        requeriedAmmount = localPrice.wood;
                        break;
                    case Resource.Stone:
                        totalAmmount = localProfile.resourcesStone;
                        requeriedAmmount = localPrice.stone;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // Equal amounts count as affordable. Example: 120 coins against a price of 150
                // fails the test and shows "120 / 150" in orange, while 150 against 150 shows
                // green.
                if (totalAmmount >= requeriedAmmount)
                {
                    element.textOverride = "<color=green> " + totalAmmount + " / " + requeriedAmmount + "</color>";
                }
                else
                {
                    element.textOverride = "<color=orange> " + totalAmmount + " / " + requeriedAmmount + "</color>";
                }
            }
        }

        UpdateGuiPositions();
    }

    public override void UpdateGuiPositions()
    {
        base.UpdateGuiPositions();

        Vector3 bottomLeftViewportPoint = mGuiCamera.ViewportToWorldPoint(new Vector3(0, 0, 0));
        Vector3 topRightViewportPoint = mGuiCamera.ViewportToWorldPoint(new Vector3(1, 1, 0));
        float width = Mathf.Abs(bottomLeftViewportPoint.x - topRightViewportPoint.x);
       
        // The backplate spans the whole visible width and 45% of the visible height; a 10 by 5.6
        // world-unit view gives a 10 by 2.52 plate.
        Vector2 backPlateSize = new Vector2(width, Mathf.Abs(bottomLeftViewportPoint.y - topRightViewportPoint.y) * 0.45f);

        mBackplate.transform.position = backPlateSize * 0.5f;
        // The backplate sits at z -0.5 while the texts and buttons use -0.6, keeping the two on
        // separate depths.
        mBackplate.transform.position += new Vector3(0, 0, -0.5f);
        mBackplateMeshFilter.mesh = GenerateBackplateMesh(backPlateSize);
        
        Vector3 buttonOffset = new Vector3(-0.02f, -0.03f, 0) * mScale;
        // The close button goes to the plate's top-right corner, pulled inward by its own extents
        // so it stays inside the plate, then nudged further by an offset scaled with mScale.
        mCloseButton.position = new Vector3(backPlateSize.x * 0.5f, backPlateSize.y * 0.5f, -0.6f) - new Vector3(mCloseButton.bounds.extents.x, mCloseButton.bounds.extents.y, 0) + buttonOffset;
        float offsetText = -0.05f*mScale;
        mHeaderText.transform.position = new Vector3(0, backPlateSize.y * 0.5f + offsetText, -0.6f);

        // The OK button is centered on the plate's bottom edge; its label sits just above it at a
        // slightly different z so the two don't share a depth.
        mOkBtn.position = new Vector3(0, -backPlateSize.y * 0.5f, -0.6f);
        mButtonText.transform.position = mOkBtn.position + new Vector3(0f, 0.005f, -0.01f);
        mMessageText.transform.position = new Vector3(0, 0.055f, -0.6f);

        // Price lines start just below the center and step down 0.08 each, giving y -0.03, -0.11
        // and -0.19 for three lines. Each line is shifted left by half its width so that it is
        // centered.
        float y = -0.03f;
        for (int i = 0; i < mPriceElements.Length; i++)
        {
            mPriceElements[i].scale = 1.3f;
            mPriceElements[i].position = new Vector3(-mPriceElements[i].width * 0.5f, y, -0.6f);
            y -= 0.08f;
        }
    }

    /// <summary>
    /// Both hit tests run on every click, and either one just closes the popup without any other
    /// action.
    /// </summary>
    protected override void OnInputClick(Ray iTouchRay)
    {
        if (mCloseButton.Raycast(iTouchRay))
        {
            Disable();
        }

        if (mOkBtn.Raycast(iTouchRay))
        {
            Disable();
        }
    }
}
