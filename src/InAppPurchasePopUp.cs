/*
 * Background-only popup that stays open while a purchase is in progress. The owner calls
 * TryEndPopup with the resulting product, which runs the completion callback and closes the popup
 * only when the product matches. Update closes it without the callback after MaxTime seconds.
 */
using System;
using UnityEngine;

public class InAppPurchasePopUp : GuiPopup
{
    /// <summary>
    /// In seconds; it is compared against mTimer, which adds up the frame deltas passed to Update.
    /// </summary>
    private const float MaxTime = 12;
    private readonly Action mOnCompletionCallback;
    private InAppProduct iProduct;

    private float mTimer;

    protected override string popupName
    {
        get { return "InApp Purchase"; }
    }

    public InAppPurchasePopUp(Camera iGuiCamera, InAppProduct iProduct, Action iOnCompletionCallback) : base(iGuiCamera)
    {
        this.iProduct = iProduct;
        mOnCompletionCallback = iOnCompletionCallback;
        

        CreateBackground();
    }

    public override void Update(float iDletaTime)
    {
        base.Update(iDletaTime);

        mTimer += iDletaTime;

        if (mTimer >= MaxTime)
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogError("InAppPurchasePopUp: Disabling on timeout. Product result hasten been received in time");
            }

            ErrorEnd();
        }
    }

    public bool TryEndPopup(InAppProduct iProduct)
    {
        // With no stored product, any result ends the popup. Otherwise the platform-specific
        // metadata must be equal.
        if (this.iProduct != null && !this.iProduct.platformSpecificMeta.Equals(iProduct.platformSpecificMeta))
        {
            return false;
        }

        if (mOnCompletionCallback != null)
        {
            mOnCompletionCallback();
        }

        Disable();
        return true;
    }

    public void ErrorEnd()
    {
        Disable();
    }
}
