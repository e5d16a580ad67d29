/*
 * Builds and maintains a top-of-screen resource bar parented to a GUI camera. The bar holds three
 * icon-and-counter pairs laid out left to right, plus a close button pinned to the upper-right
 * corner. The constructor creates every object and then hides everything, and turning enable on
 * snaps the counters to the profile's coins, gems and keys. After that, each Update call steps the
 * shown counts toward the profile values and eases the close button toward its extended or hidden
 * height. Each change to a shown count re-runs UpdateGuiPositions, because a counter's text width
 * decides where the next icon goes, and OnInputRelease turns a ray hitting the enabled close
 * button into the cancel callback.
 */
using System;
using UnityEngine;

/// <summary>
/// Displays different resources (coints and gems) and key count.
/// And contains close button.
/// </summary>
public class MenuResourceIndicator
{
    /// <summary>
    /// Every icon, text mesh and the close button is put on this layer, so they render only on
    /// cameras whose culling mask includes it.
    /// </summary>
    private const int Layer = 5;

    private readonly Camera mGuiCamera;
    private readonly Action mOnCancelPress;
    /// <summary>
    /// Multiplies icon, text and button sizes and the layout spacing; it is fixed at 1, so the
    /// sizes stand as written.
    /// </summary>
    private readonly float mScale = 1.0f;

    private bool mEnable = true;
    private GameObject mPotionIcon;
    private GameObject mGemIcon;
    private GameObject mKeyIcon;
    private GameObject mRoot;
    private TextMesh mCointCounterTM;
    private TextMesh mGemsCounterTM;
    private TextMesh mKeyCounterTM;
	private MeshRenderer mCointCounterRenderer;
	private MeshRenderer mGemsCounterRenderer;
	private MeshRenderer mKeyCounterRenderer;
    /// <summary>
    /// The count currently shown, which trails the profile value while Update animates it; it
    /// starts at 0, matching the "0" each text mesh is created with.
    /// </summary>
    private int mLastDisplayedCoins;
    private int mLastDisplayedGem;
    private int mLastDisplayedKey;
    private GuiButton mCloseButton;
    /// <summary>
    /// Amounts subtracted from the shown coin and key counts before they are written as text; the
    /// stored display values stay unreduced.
    /// </summary>
    private int mObscuredCoinsValue;
    private int mObscuredKeysValue;

    public MenuResourceIndicator(Camera iGuiCamera, Action iOnCancelPress)
    {
        mGuiCamera          = iGuiCamera;
        mOnCancelPress = iOnCancelPress;

        // The icons and text meshes become children of this root, so one SetActive on it shows or
        // hides them all; the close button is built on the camera's GameObject instead and is
        // toggled separately.
        mRoot       = CreateRoot(iGuiCamera);
        mPotionIcon = CreatePotionIcon(mRoot);
        mGemIcon    = CreateGemIcon(mRoot);
        mKeyIcon    = CreateKeyIcon(mRoot);

        mCointCounterTM      = CreateTextMesh(mRoot);
        mCointCounterTM.name = "Stats Indicator CoinCountTM";
		mCointCounterTM.anchor = TextAnchor.MiddleLeft;
		mCointCounterRenderer = mCointCounterTM.GetComponent<MeshRenderer>();

        mGemsCounterTM      = CreateTextMesh(mRoot);
        mGemsCounterTM.name = "Stats Indicator GemsCountTM";
		mGemsCounterTM.anchor = TextAnchor.MiddleLeft;
		mGemsCounterRenderer = mGemsCounterTM.GetComponent<MeshRenderer>();

        mKeyCounterTM      = CreateTextMesh(mRoot);
        mKeyCounterTM.name = "Stats Indicator KeysCountTM";
		mKeyCounterTM.anchor = TextAnchor.MiddleLeft;
		mKeyCounterRenderer = mKeyCounterTM.GetComponent<MeshRenderer>();

        mCloseButton = LoadButton(mGuiCamera,
                                  0.15f * mScale,
                                  "Gui/Prorotype/Buttons/Button_Close_Inactive");

		mCloseButton.colliderSizeMuliplyer = 1.3f;

		// mEnable starts true, so this assignment really runs the setter and deactivates the root
		// and the close button.
		// Setting it to true here would do nothing.
		enable = false;
    }

	public CloseButtonState closeButtonState
	{
		get
		{
			return (mCloseButtonState);
		}
		set 
		{
			// Only the stored state changes here; Update reads it on each call and animates the
			// button toward an offset of 0 for Extended or CloseButtonHiddenOffset for Hidden.
			if(mCloseButtonState == value)
			{
				return;
			}

			mCloseButtonState = value;

		}
	}

	public enum CloseButtonState
	{
		Extended,
		Hidden
	}
    public bool enable
    {
        get { return mEnable; }
        set
        {
            if (mEnable == value)
                return;

            // The root and button are toggled first; on enabling, Update runs with its default
            // delta of 0, so the close button offset does not move, and the counters are then set
            // straight to the profile values so they appear at their final numbers instead of
            // counting up from the last shown ones.
            mEnable           = value;
            mRoot.SetActive(value);
            mCloseButton.enabled = value;

            if (value)
            {
                Update();
                coinDisplay = ProfileManager.profile.coins;
                gemDisplay  = ProfileManager.profile.gems;
                keyDisplay  = ProfileManager.profile.keys;
            }
        }
    }

    public bool cancelButtonEnabled
    {
        get { return mCloseButton.enabled; }
        set { mCloseButton.enabled = value; }
    }

	int mTargetCoinDisplay = 0;
	int mTargetGemDisplay = 0;
	int mTargetKeyDisplay = 0;
    private int coinDisplay
    {
        get { return (mLastDisplayedCoins); }
        set
        {
            // Skipping equal values avoids rewriting the text and redoing the layout on every
            // Update once the count has reached its target.
            if (value == mLastDisplayedCoins)
                return; 
            
            mLastDisplayedCoins         = value;
            // The text shows the value minus the obscured amount, e.g. 500 with 100 obscured reads
            // "400".
            mCointCounterTM.text = (value - mObscuredCoinsValue).ToString();
            // A new number can change the text width, which shifts the gem and key groups, so the
            // layout is redone.
            UpdateGuiPositions();
        }
    }

    private int gemDisplay
    {
        get { return (mLastDisplayedGem); }
        set
        {
            if (value == mLastDisplayedGem)
                return; 
            
            mLastDisplayedGem         = value;
            // Gems have no obscured amount and are shown as they are.
            mGemsCounterTM.text = value.ToString();
            UpdateGuiPositions();
        }
    }

    private int keyDisplay
    {
        get { return (mLastDisplayedKey); }
        set
        {
            if (value == mLastDisplayedKey)
                return; 
            
            mLastDisplayedKey         = value;
            mKeyCounterTM.text = (value - mObscuredKeysValue).ToString();

            UpdateGuiPositions();
        }
    }

	public float iconBoundY
	{
		get
		{
			// Subtracting the current vertical offset gives the button's lower edge as it would be
			// at its anchor, so the value does not drift while the button slides between states.
			return(mCloseButton.bounds.min.y - mCloseButtonStateYModification);
		}
	}

    public int obscuredCoins
    {
        get { return (mObscuredCoinsValue); }
        set
        {
            if (mObscuredCoinsValue == value)
                return;

            mObscuredCoinsValue = value;
            // Recomputed from the last shown coins so the text changes at once, without waiting
            // for the displayed count to move.
            mCointCounterTM.text      = (mLastDisplayedCoins - value).ToString();
        }
    }

	public int obscuredKeys
	{
		get
		{ 
			return(mObscuredKeysValue); 
		}
		set
		{
			if(mObscuredKeysValue == value)
			{
				return;
			}

			mObscuredKeysValue = value;
			mKeyCounterTM.text = (mLastDisplayedKey - value).ToString();
		}
	}

	public Vector3 keyPosition
	{
		get
		{
			// World position of the key icon, meaningful once UpdateGuiPositions has placed it.
			return(mKeyIcon.transform.position);
	   	}
	}

	private CloseButtonState mCloseButtonState = CloseButtonState.Extended;
	private float mCloseButtonStateYModification = 0;
	private Vector3 mCloseButtonAnchorPosition;
    public void Update(float iDeltaTime = 0)
    {
        if (ProfileManager.profile == null)
            return;

		mTargetCoinDisplay = ProfileManager.profile.coins;
		mTargetGemDisplay = ProfileManager.profile.gems;
		mTargetKeyDisplay = ProfileManager.profile.keys;

		// The step per call grows with the gap: a gap of 3000 coins moves 52 per call, so 0 shown
		// with 3000 owned reads 52, then 104, and so on; MoveTowards never overshoots, so the last
		// step lands exactly on the target.
		if(Mathf.Abs(mTargetCoinDisplay - coinDisplay) <= 1000)
		{
			coinDisplay = (int)Mathf.MoveTowards(coinDisplay, mTargetCoinDisplay, 21);
		}
		else if(Mathf.Abs(mTargetCoinDisplay - coinDisplay) <= 5000)
		{
			coinDisplay = (int)Mathf.MoveTowards(coinDisplay, mTargetCoinDisplay, 52);
		}
		else if(Mathf.Abs(mTargetCoinDisplay - coinDisplay) <= 10000)
		{
			coinDisplay = (int)Mathf.MoveTowards(coinDisplay, mTargetCoinDisplay, 103);
		}
		else
		{
			coinDisplay = (int)Mathf.MoveTowards(coinDisplay, mTargetCoinDisplay, 304);
		}

		// Gems use smaller steps by the same scheme: a gap of 50 moves 2 per call, and a gap of 30
		// or less moves 1.
		if(Mathf.Abs(mTargetGemDisplay - gemDisplay) <= 30)
		{
			gemDisplay = (int)Mathf.MoveTowards(gemDisplay, mTargetGemDisplay, 1);
		}
		else if(Mathf.Abs(mTargetGemDisplay - gemDisplay) <= 100)
		{
			gemDisplay = (int)Mathf.MoveTowards(gemDisplay, mTargetGemDisplay, 2);
		}
		else if(Mathf.Abs(mTargetGemDisplay - gemDisplay) <= 500)
		{
			gemDisplay = (int)Mathf.MoveTowards(gemDisplay, mTargetGemDisplay, 4);
		}
		else if(Mathf.Abs(mTargetGemDisplay - gemDisplay) <= 1000)
		{
			gemDisplay = (int)Mathf.MoveTowards(gemDisplay, mTargetGemDisplay, 8);
		}
		else
		{
			gemDisplay = (int)Mathf.MoveTowards(gemDisplay, mTargetGemDisplay, 16);
		}

		// Keys always move by one per call, whatever the gap.
		keyDisplay = (int)Mathf.MoveTowards(keyDisplay, mTargetKeyDisplay, 1);

		float lTargetCloseButtonStateYMod = closeButtonState == CloseButtonState.Extended ? 0 : CloseButtonHiddenOffset;
		if(lTargetCloseButtonStateYMod != mCloseButtonStateYModification)
		{
			// Lerp with t = iDeltaTime * 6 covers that fraction of the remaining gap per call,
			// e.g. about 9.6 percent of the way toward 0.3 at a delta of 0.016; the button is
			// placed relative to the anchor stored by UpdateGuiPositions, not its current
			// position.
			mCloseButtonStateYModification = Mathf.Lerp(mCloseButtonStateYModification, lTargetCloseButtonStateYMod, iDeltaTime * 6.0f);
			mCloseButton.position = mCloseButtonAnchorPosition + new Vector3(0, mCloseButtonStateYModification, 0);
		}
    }

	private readonly float CloseButtonHiddenOffset = 0.3f;
    /// <summary>
    /// Lays the groups out left to right from the camera's upper-left viewport corner: each icon
    /// sits lIconsAdditionalOffset past the current x, its text a further offset plus lTextSpace,
    /// and the next group starts after the text's rendered width plus lSpace; for a text 0.05 wide,
    /// x advances 0.038 * 2 + 0.010 + 0.05 + 0.035 = 0.171.
    /// </summary>
    public void UpdateGuiPositions(float iDepthModification = 0.0f)
    {
        float lSpace     = 0.035f * mScale;
        float lTextSpace = 0.010f;
        Vector2 lBorderSpace      = new Vector2(0.05f, 0.06f) * mScale;

        // Viewport points (0,1) and (1,1) are the top corners, so the layout follows the camera's
        // view rather than fixed world coordinates.
        Vector3 lUpperLeft     = mGuiCamera.ViewportToWorldPoint(new Vector3(0.0f, 1.0f, 0.0f));
        Vector3 lUpperRight    = mGuiCamera.ViewportToWorldPoint(new Vector3(1.0f, 1.0f, 0.0f));

        float lIconsAdditionalOffset = 0.038f;

        float lCurrentPositionX = lUpperLeft.x + lBorderSpace.x;

        mPotionIcon.transform.position = new Vector3(
				                                     lCurrentPositionX + lIconsAdditionalOffset,
                                                     lUpperLeft.y - lBorderSpace.y,
				                                     -0.1f + iDepthModification);

        // Counter texts sit 0.034 below the icons' height and use the middle-left anchor set in
        // the constructor, so they grow rightward from this point.
        mCointCounterTM.transform.position  = new Vector3(
				                                          lCurrentPositionX + lIconsAdditionalOffset * 2 + lTextSpace,
                                                          mPotionIcon.transform.position.y - 0.034f,
				                                          -0.1f + iDepthModification);

		// Reads the renderer's bounds, so the text must already hold its new value; the display
		// setters set the text before calling this method.
		lCurrentPositionX += lIconsAdditionalOffset * 2 + lTextSpace + mCointCounterRenderer.bounds.size.x;

		lCurrentPositionX += lSpace;
        mGemIcon.transform.position = new Vector3(
				                                  lCurrentPositionX + lIconsAdditionalOffset,
                                                  lUpperLeft.y - lBorderSpace.y,
				                                  -0.1f + iDepthModification);

        mGemsCounterTM.transform.position = new Vector3(
				                                        lCurrentPositionX + lIconsAdditionalOffset * 2 + lTextSpace,
                                                        mPotionIcon.transform.position.y - 0.034f,
				                                        -0.1f + iDepthModification);

		lCurrentPositionX += lIconsAdditionalOffset * 2 + lTextSpace + mGemsCounterRenderer.bounds.size.x;

		lCurrentPositionX += lSpace;
		mKeyIcon.transform.position = new Vector3(
				                                  lCurrentPositionX + lIconsAdditionalOffset,
                                                  lUpperLeft.y - lBorderSpace.y,
				                                  -0.1f + iDepthModification);

		mKeyCounterTM.transform.position = new Vector3(
				                                        lCurrentPositionX + lIconsAdditionalOffset * 2 + lTextSpace,
                                                        mPotionIcon.transform.position.y - 0.034f,
				                                        -0.1f + iDepthModification);


		Bounds  lOffsetBounds              =  mCloseButton.bounds;
		Vector3 lButton_CloseSizeOffset = new Vector3(-0.015f, -0.015f, 0.0f) * mScale;

		// Offsetting by the button's half-extents puts its upper-right edge at the corner, then it
		// moves in by 0.015 on both axes; its z becomes the corner's z minus 0.1, plus
		// iDepthModification.
		mCloseButton.position = lUpperRight - 
			new Vector3(lOffsetBounds.extents.x, lOffsetBounds.extents.y, 0.1f - iDepthModification)
				+ lButton_CloseSizeOffset;

		// The un-offset position is kept as the anchor so Update can apply the sliding offset
		// without accumulating it; the current offset is then reapplied so a layout pass does not
		// snap a hidden button back.
		mCloseButtonAnchorPosition = mCloseButton.position; 

		mCloseButton.position = mCloseButtonAnchorPosition + new Vector3(0, mCloseButtonStateYModification, 0);
    }

    /// <summary>
    /// Calls the cancel callback only when the button is enabled, the ray hits it and a callback
    /// was given.
    /// </summary>
    public void OnInputRelease(Ray iRay)
    {
        if (cancelButtonEnabled)
            if (mCloseButton.Raycast(iRay))
                if (mOnCancelPress != null)
                    mOnCancelPress();
    }

    private GameObject CreatePotionIcon(GameObject iRoot)
    {
        GameObject lPotionIconGO = ResourceUtils.AssemblePlaneGOFromTexture(
                "Gui/Prorotype/Icons/Icon_Potion",
                ResourceUtils.MaterialType.Gui,
                "Stats Indicator PotionIcon");
        lPotionIconGO.layer = Layer;
        lPotionIconGO.transform.parent = iRoot.transform;
        // Multiplies the scale the assembled plane already has rather than replacing it.
        lPotionIconGO.transform.localScale   *= 0.075f * mScale;

		return(lPotionIconGO);
    }

    private GameObject CreateGemIcon(GameObject iRoot)
    {
        GameObject lGemIconGO = ResourceUtils.AssemblePlaneGOFromTexture(
				"Gui/Prorotype/Icons/Icon_Gem",
                ResourceUtils.MaterialType.Gui,
                "Stats Indicator GemIcon");        
        lGemIconGO.layer = Layer;
        lGemIconGO.transform.parent = iRoot.transform;
        lGemIconGO.transform.localScale   *= 0.075f * mScale;

		return(lGemIconGO);
    }

    private GameObject CreateKeyIcon(GameObject iRoot)
    {
        GameObject lKeyIconGO = ResourceUtils.AssemblePlaneGOFromTexture(
                "Gui/Prorotype/Icons/Icon_Key",
                ResourceUtils.MaterialType.Gui,
                "Stats Indicator GemIcon");        
        lKeyIconGO.layer = Layer;
        lKeyIconGO.transform.parent = iRoot.transform;
        lKeyIconGO.transform.localScale *= 0.075f * mScale;

		return(lKeyIconGO);
    }

    private GameObject CreateRoot(Camera iGuiCamera)
    {
        GameObject lRoot = new GameObject("Gui Stats Indicator Root");
        lRoot.transform.parent = iGuiCamera.transform;

        return lRoot;
    }

    private TextMesh CreateTextMesh(GameObject iRoot)
    {
        TextMesh lTextMesh = ResourceUtils.CreateTextMesh("Gui/Font/GOTHICB");
        lTextMesh.gameObject.layer = Layer;
        lTextMesh.transform.parent = iRoot.transform;
        lTextMesh.transform.localScale = Vector3.one * 0.0155f * mScale;
        lTextMesh.text = "0";

        return lTextMesh;
    }

    protected GuiButton LoadButton(Camera iCamera,
                                   float iSize,
                                   string iTextureLocation)
    {
        // A missing texture is logged, but the button is still built with a null texture.
        Texture2D lTexture =
            Resources.Load(iTextureLocation, typeof(Texture2D)) as Texture2D;

        if (lTexture == null)
            Debug.LogError("RunGui: Unable to load Button texture at " + iTextureLocation);

        GuiButton lButton = new GuiButton(iCamera.gameObject, null);
        lButton.texture = lTexture;
        lButton.size    = iSize;
        lButton.layer   = Layer;
        lButton.ApplyTextureProportionalSize();

        return lButton;
    }

    public void Destroy()
    {
        // Destroying the root takes the icons and text meshes with it as its children; the button
        // lives on the camera and needs its own Destroy.
        GameObject.Destroy(mRoot);
        mCloseButton.Destroy();
    }
}
