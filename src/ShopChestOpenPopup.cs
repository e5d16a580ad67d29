using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Shows an opened chest and the rewards it gave, in a row of resource icons. The close and OK
/// buttons dismiss it, then call onCompleted.
/// </summary>
public class ShopChestOpenPopup : NotificationPopup
{
    private const float RewardIconsSpacing = 0.05f;

    private GameObject mChestPicture;
    private GuiPriceIcon[] mRewardIcons;

    protected override string popupName
    {
        get { return "Chest Opened"; }
    }

    protected override float backplateHeight
    {
        get { return 0.55f; }
    }

    public ShopChestOpenPopup(Camera iGuiCamera, ChestType iChestType, CastleManager.PriceConstructor[] iRewards, Action iOnCompleted)
        : base(iGuiCamera, string.Empty, iOnCompleted)
    {
        mChestPicture = AssamblePlaneGameObject(0.3f, GetChestTextureLocation(iChestType), "Popup Chest Picture");

        mRewardIcons = iRewards.Select(_reward => new GuiPriceIcon(mRoot, _reward.resourceType, _reward.value)).ToArray();

        UpdateGuiPositions();
    }

    protected override void UpdateContentPositions(Vector2 iBackPlateSize)
    {
        // The base constructor lays the popup out before the chest and rewards exist.
        if (mRewardIcons == null)
        {
            return;
        }

        mChestPicture.transform.position = new Vector3(0, iBackPlateSize.y * 0.15f, -0.6f);

        // The rewards sit in one centred row below the chest, RewardIconsSpacing apart.
        float totalWidth = mRewardIcons.Sum(_icon => _icon.bounds.size.x) + RewardIconsSpacing * Math.Max(0, mRewardIcons.Length - 1);
        float x = -totalWidth * 0.5f;
        foreach (GuiPriceIcon icon in mRewardIcons)
        {
            icon.position = new Vector3(x + icon.bounds.extents.x, -iBackPlateSize.y * 0.15f, -0.6f);
            x += icon.bounds.size.x + RewardIconsSpacing;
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
