using UnityEngine;

/// <summary>
/// Count badge shown on a button's corner: a green backplate with a number, which can pulse once
/// to draw the eye.
/// </summary>
public class GuiButtonIndicator
{
    private const int Layer = 5;
    /// <summary>
    /// Backplate height at scale 1; scale 1.6 gives the 0.12 of the shop button's badge.
    /// </summary>
    private const float BackplateSize = 0.075f;
    private const float TextScale = 0.015f;
    private const float PulseAnimationLength = 0.5f;
    private const float PulseScaleIncrease = 0.3f;

    private readonly GameObject mRoot;
    private readonly TextMesh mText;
    private readonly float mScale;

    private int mDisplayedInt;
    private bool mAnimatePulse;
    private float mPulseAnimationTime;

    public GuiButtonIndicator(GameObject iParent, float iScale)
    {
        mScale = iScale;
        mRoot = new GameObject("Gui Button Indicator") {layer = Layer};
        mRoot.transform.SetParent(iParent.transform, false);
        mRoot.transform.localScale = Vector3.one * iScale;

        GameObject lBackplate = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Buttons/Button_IndicatorGreen_Backplate", ResourceUtils.MaterialType.Gui, "Indicator Backplate");
        lBackplate.layer = Layer;
        lBackplate.transform.SetParent(mRoot.transform, false);
        lBackplate.transform.localScale *= BackplateSize;

        mText = TextMeshCreator.Create("Gui/Font/GOTHICB HiRes");
        mText.gameObject.layer = Layer;
        mText.transform.SetParent(mRoot.transform, false);
        mText.transform.localScale = Vector3.one * TextScale;
        // Slightly toward the camera so the number draws over the backplate.
        mText.transform.localPosition = new Vector3(0, 0, -0.01f);
        mText.text = mDisplayedInt.ToString();
    }

    public bool enabled
    {
        get { return mRoot.activeSelf; }
        set { mRoot.SetActive(value); }
    }

    public Vector3 position
    {
        get { return mRoot.transform.position; }
        set { mRoot.transform.position = value; }
    }

    public int displayedInt
    {
        get { return mDisplayedInt; }
        set
        {
            mDisplayedInt = value;
            mText.text = value.ToString();
        }
    }

    /// <summary>
    /// Starts one pulse: the badge swells by 30% and settles back over 0.5 s.
    /// </summary>
    public void AnimatePulse()
    {
        mAnimatePulse = true;
        mPulseAnimationTime = 0f;
    }

    public void Update(float iDeltaTime)
    {
        if (!mAnimatePulse)
        {
            return;
        }

        mPulseAnimationTime += iDeltaTime;
        if (mPulseAnimationTime >= PulseAnimationLength)
        {
            mAnimatePulse = false;
            mPulseAnimationTime = PulseAnimationLength;
        }

        float lPulse = Mathf.Sin(Mathf.PI * mPulseAnimationTime / PulseAnimationLength);
        mRoot.transform.localScale = Vector3.one * mScale * (1f + lPulse * PulseScaleIncrease);
    }
}
