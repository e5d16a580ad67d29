using UnityEngine;

/// <summary>
/// One challenge on a backplate: its description and progress, and the key it rewards. A completed
/// challenge shown with the push button lets the player pick its key up: the button hides and the
/// key flies off from where it was drawn.
/// </summary>
public class GuiChallengeDisplay
{
	private const int Layer = 5;
	private const float BackplateScale = 0.19f;
	private const float IconScale = 0.13f;
	private const float PickUpButtonSize = 0.15f;
	private const float AppearanceTime = 0.5f;
	/// <summary>
	/// Texts wider than this are scaled down to fit the backplate beside the key.
	/// </summary>
	private const float MaxTextWidth = 0.5f;

	/// <summary>
	/// The icon curve is static and loaded once, then shared by every display.
	/// </summary>
	private static AnimationCurve mIconScaleAnimation;

	private readonly GameObject mRoot;
	private readonly GameObject mBackplate;
	private readonly MeshRenderer mBackplateRenderer;
	private readonly GameObject mIcon;
	private readonly MeshRenderer mIconRenderer;
	private readonly TextMeshShadow mDescriptionText;
	private readonly TextMeshShadow mValueText;
	private readonly GuiButton mPickUpButton;

	private float mBackplateGroupTransparency = -1f;
	private float mIconTransparency = -1f;
	private float mTextTransparency = -1f;
	private float mAppearanceTime;
	private Vector3 mIconScale;

	/// <summary>
	/// In the end game the display starts hidden and fades in over its first Updates, which the
	/// callers delay to stagger several displays; otherwise it shows at once.
	/// </summary>
	public GuiChallengeDisplay(GameObject iRoot, Challenge iChallenge, bool _inEndGame, bool _enablePushButton)
	{
		if (mIconScaleAnimation == null)
		{
			mIconScaleAnimation = CurveConfig.LoadCurveConfig("Gui/Prorotype/Challange Display/Challange Display IconAnimation");
		}

		mRoot = CreateRoot(iRoot);

		mBackplate = CreatePlane(mRoot, "Gui/Prorotype/Challange Display/Challange Display Backpalte", "Challenge Display Backplate", BackplateScale, out mBackplateRenderer);
		mIcon = CreatePlane(mRoot, "Gui/Prorotype/Challange Display/Icon Key", "Challenge Display Key Icon", IconScale, out mIconRenderer);
		// The appearance pulse multiplies this scale, so the key keeps its proportions.
		mIconScale = mIcon.transform.localScale;

		mDescriptionText = CreateText(mRoot, 0.011f);
		mDescriptionText.text = TextManager.GetText(iChallenge.descriptionKey);

		mValueText = CreateText(mRoot, 0.013f);
		mValueText.text = iChallenge.valueText;
		if (iChallenge.completed)
		{
			mValueText.color = new Color32(0x6D, 0xE3, 0x50, 0xFF);
		}

		// Only a completed challenge has a key to pick up.
		pickUpButtonEnabled = _enablePushButton && iChallenge.completed;
		if (pickUpButtonEnabled)
		{
			mPickUpButton = new GuiButton(mRoot, null);
			mPickUpButton.buttonName = "Challenge Display PickUp Button";
			mPickUpButton.material = ResourceUtils.LoadMaterial(ResourceUtils.MaterialType.GuiAlpha);
			mPickUpButton.texture = Resources.Load("Gui/Prorotype/Buttons/Button_SmallGreen_Inactive") as Texture2D;
			mPickUpButton.size = PickUpButtonSize;
			mPickUpButton.layer = Layer;
			mPickUpButton.ApplyTextureProportionalSize();
		}

		UpdateGuiPositions();

		animateAppearance = _inEndGame;
		float lTransparency = animateAppearance ? 0f : 1f;
		backpalteGroupTransparency = lTransparency;
		iconTransparency = lTransparency;
		textTransparency = lTransparency;
	}

	public Vector3 localPosition
	{
		get { return mRoot.transform.localPosition; }
		set { mRoot.transform.localPosition = value; }
	}

	public Bounds bounds
	{
		get { return mBackplateRenderer.bounds; }
	}

	/// <summary>
	/// The backplate and the pick-up button. Values are clamped to 0..1.
	/// </summary>
	public float backpalteGroupTransparency
	{
		get { return mBackplateGroupTransparency; }
		set
		{
			float lValue = Mathf.Clamp01(value);
			if (mBackplateGroupTransparency == lValue)
			{
				return;
			}
			mBackplateGroupTransparency = lValue;
			mBackplateRenderer.material.SetFloat("_Alpha", lValue);
			if (mPickUpButton != null)
			{
				mPickUpButton.material.SetFloat("_Alpha", lValue);
			}
		}
	}

	public float iconTransparency
	{
		get { return mIconTransparency; }
		set
		{
			float lValue = Mathf.Clamp01(value);
			if (mIconTransparency == lValue)
			{
				return;
			}
			mIconTransparency = lValue;
			mIconRenderer.material.SetFloat("_Alpha", lValue);
		}
	}

	public float textTransparency
	{
		get { return mTextTransparency; }
		set
		{
			float lValue = Mathf.Clamp01(value);
			if (mTextTransparency == lValue)
			{
				return;
			}
			mTextTransparency = lValue;
			mDescriptionText.alpha = lValue;
			mValueText.alpha = lValue;
		}
	}

	/// <summary>
	/// Set once the key has been sent flying by AnimateKey.
	/// </summary>
	public bool keyAnimated { get; private set; }

	/// <summary>
	/// True until the fade-in has run to its end.
	/// </summary>
	public bool animateAppearance { get; private set; }

	/// <summary>
	/// True while the key is still there to be picked up.
	/// </summary>
	public bool pickUpButtonEnabled { get; private set; }

	/// <summary>
	/// Runs the fade-in: the whole display fades in while the key pulses through the icon curve.
	/// </summary>
	public void Update(float iDeltaTime)
	{
		if (!animateAppearance)
		{
			return;
		}

		mAppearanceTime += iDeltaTime;
		float lProgress = Mathf.Clamp01(mAppearanceTime / AppearanceTime);

		backpalteGroupTransparency = lProgress;
		iconTransparency = lProgress;
		textTransparency = lProgress;
		mIcon.transform.localScale = mIconScale * mIconScaleAnimation.Evaluate(lProgress);

		if (lProgress >= 1f)
		{
			animateAppearance = false;
		}
	}

	/// <summary>
	/// Takes the key off the display: the key and the pick-up button hide, and outStartPosition is
	/// where the key was, for the flying key to start from.
	/// </summary>
	public void AnimateKey(out Vector3 outStartPosition)
	{
		outStartPosition = mIcon.transform.position;

		mIcon.SetActive(false);
		if (mPickUpButton != null)
		{
			mPickUpButton.enabled = false;
		}

		pickUpButtonEnabled = false;
		keyAnimated = true;
	}

	/// <summary>
	/// True when the ray hits the pick-up button while the key is still there.
	/// </summary>
	public bool RaycastPickUpButton(Ray iRay)
	{
		if (!pickUpButtonEnabled)
		{
			return false;
		}
		return mPickUpButton.Raycast(iRay);
	}

	public void Destroy()
	{
		GameObject.Destroy(mRoot);
	}

	/// <summary>
	/// The backplate is centred on the root; the key sits at its right end, on the pick-up button
	/// when there is one, and the texts are left-aligned in the rest.
	/// </summary>
	private void UpdateGuiPositions()
	{
		Bounds lBackplateBounds = mBackplateRenderer.bounds;
		float lHalfWidth = lBackplateBounds.extents.x;
		float lHalfHeight = lBackplateBounds.extents.y;
		Vector2 lMargin = new Vector2(0.03f, 0.02f);

		Bounds lIconBounds = mIconRenderer.bounds;
		Vector3 lIconPosition = new Vector3(lHalfWidth - lMargin.x - lIconBounds.extents.x, 0f, -0.02f);
		mIcon.transform.localPosition = lIconPosition;

		if (mPickUpButton != null)
		{
			mPickUpButton.localPosition = lIconPosition + new Vector3(0f, 0f, 0.01f);
		}

		float lTextLeft = -lHalfWidth + lMargin.x;
		mDescriptionText.localPosition = new Vector3(lTextLeft, lHalfHeight * 0.35f, -0.02f);
		mValueText.localPosition = new Vector3(lTextLeft, -lHalfHeight * 0.35f, -0.02f);

		FitText(mDescriptionText);
		FitText(mValueText);
	}

	private void FitText(TextMeshShadow iText)
	{
		float lWidth = iText.bounds.size.x;
		if (lWidth > MaxTextWidth)
		{
			iText.localScale *= MaxTextWidth / lWidth;
		}
	}

	private GameObject CreateRoot(GameObject iRoot)
	{
		return new GameObject("Gui Challenge Display Root")
		{
			transform =
			{
				parent = iRoot.transform
			},
			layer = Layer
		};
	}

	private GameObject CreatePlane(GameObject iRoot, string iTextureLocation, string iName, float iScale, out MeshRenderer outRenderer)
	{
		GameObject lPlane = ResourceUtils.AssemblePlaneGOFromTexture(iTextureLocation, ResourceUtils.MaterialType.GuiAlpha, iName);
		lPlane.layer = Layer;
		lPlane.transform.parent = iRoot.transform;
		lPlane.transform.localPosition = Vector3.zero;
		lPlane.transform.localScale *= iScale;
		outRenderer = lPlane.GetComponent<MeshRenderer>();
		return lPlane;
	}

	private TextMeshShadow CreateText(GameObject iRoot, float iScale)
	{
		TextMeshShadow lText = new TextMeshShadow("Gui/Font/GOTHICB HiRes");
		lText.layer = Layer;
		lText.parent = iRoot.transform;
		lText.localScale = Vector3.one * iScale;
		lText.alignment = TextAlignment.Left;
		lText.anchor = TextAnchor.MiddleLeft;
		return lText;
	}
}
