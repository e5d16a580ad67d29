using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Shows an opened chest and the rewards it gave, in a row of resource icons. The close and OK
/// buttons dismiss it, then call onCompleted.
/// </summary>
public class ShopChestOpenPopup : GuiPopup
{
    private const float RewardIconsSpacing = 0.05f;

    private readonly Action mOnCompleted;
    private GuiButton mOkBtn;
    private TextMesh mButtonText;
    private TextMesh mHeaderText;
    private GameObject mChestPicture;
    private GuiPriceIcon[] mRewardIcons;

    protected override string popupName
    {
        get { return "Chest Opened"; }
    }

    public ShopChestOpenPopup(Camera iGuiCamera, ChestType iChestType, CastleManager.PriceConstructor[] iRewards, Action iOnCompleted)
        : base(iGuiCamera)
    {
        mOnCompleted = iOnCompleted;
        CreateBackground();
        CreateCloseButton();

        mOkBtn = LoadButton(0.15f, "Gui/Prorotype/Buttons/Button_SmallGreen_Inactive");

        mHeaderText = CreateTextMesh("Gui/Font/GOTHICB HiRes");
        mHeaderText.text = popupName;
        mHeaderText.anchor = TextAnchor.UpperCenter;
        mHeaderText.transform.localScale = Vector3.one * 0.01349906f;

        mButtonText = CreateTextMesh("Gui/Font/GOTHICB HiRes");
        mButtonText.anchor = TextAnchor.MiddleCenter;
        mButtonText.transform.localScale = Vector3.one * 0.01370632f;
        mButtonText.text = "OK";
        mButtonText.color = new Color32(83, 137, 1, 255);

        mChestPicture = AssamblePlaneGameObject(0.3f, GetChestTextureLocation(iChestType), "Popup Chest Picture");

        mRewardIcons = iRewards.Select(_reward => new GuiPriceIcon(mRoot, _reward.resourceType, _reward.value)).ToArray();

        UpdateGuiPositions();
    }

    public override void UpdateGuiPositions()
    {
        base.UpdateGuiPositions();

        Vector3 leftTopViewportPoint = mGuiCamera.ViewportToWorldPoint(new Vector3(0, 0, 0));
        Vector3 rightDownViewportPoint = mGuiCamera.ViewportToWorldPoint(new Vector3(1, 1, 0));
        float width = Mathf.Abs(leftTopViewportPoint.x - rightDownViewportPoint.x);

        // The backplate spans the full screen width and 55% of the screen height.
        Vector2 backPlateSize = new Vector2(width, Mathf.Abs(leftTopViewportPoint.y - rightDownViewportPoint.y) * 0.55f);

        mBackplate.transform.position = backPlateSize * 0.5f;
        mBackplate.transform.position += new Vector3(0, 0, -0.5f);
        mBackplateMeshFilter.mesh = GenerateBackplateMesh(backPlateSize);

        Vector3 buttonOffset = new Vector3(-0.02f, -0.03f, 0) * mScale;
        mCloseButton.position = new Vector3(backPlateSize.x * 0.5f, backPlateSize.y * 0.5f, -0.6f) - new Vector3(mCloseButton.bounds.extents.x, mCloseButton.bounds.extents.y, 0) + buttonOffset;
        mHeaderText.transform.position = new Vector3(0, backPlateSize.y * 0.5f - 0.05f * mScale, -0.6f);

        mChestPicture.transform.position = new Vector3(0, backPlateSize.y * 0.15f, -0.6f);

        // The rewards sit in one centred row below the chest, RewardIconsSpacing apart.
        float totalWidth = mRewardIcons.Sum(_icon => _icon.bounds.size.x) + RewardIconsSpacing * Math.Max(0, mRewardIcons.Length - 1);
        float x = -totalWidth * 0.5f;
        foreach (GuiPriceIcon icon in mRewardIcons)
        {
            icon.position = new Vector3(x + icon.bounds.extents.x, -backPlateSize.y * 0.15f, -0.6f);
            x += icon.bounds.size.x + RewardIconsSpacing;
        }

        mOkBtn.position = new Vector3(0, -backPlateSize.y * 0.5f, -0.6f);
        mButtonText.transform.position = mOkBtn.position + new Vector3(0f, 0.005f, -0.01f);
    }

    protected override void OnInputClick(Ray iTouchRay)
    {
        if (mCloseButton.Raycast(iTouchRay) || mOkBtn.Raycast(iTouchRay))
        {
            // Closed before the callback runs, so the callback may open another popup.
            Disable();

            if (mOnCompleted != null)
            {
                mOnCompleted();
            }
        }
    }

    private static string GetChestTextureLocation(ChestType iChestType)
    {
        switch (iChestType)
        {
            case ChestType.Wood:
                return "Gui/Prorotype/Shop Gui/Chest_Wood";
            case ChestType.Silver:
                return "Gui/Prorotype/Shop Gui/Chest_Iron";
            case ChestType.Gold:
                return "Gui/Prorotype/Shop Gui/Chest_Gold";
            default:
                throw new ArgumentOutOfRangeException("iChestType", iChestType, null);
        }
    }
}
