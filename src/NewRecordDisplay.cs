using UnityEngine;

/// <summary>
/// The "new record" banner of the end game screen: hidden until Animate, which shows it and pops
/// it in through the icon curve while it fades in.
/// </summary>
public class NewRecordDisplay
{
	private const int Layer = 5;
	private const float AnimationTime = 0.5f;
	private const float TextScale = 0.02f;

	/// <summary>
	/// The pop curve is static and loaded once, then shared by every display.
	/// </summary>
	private static AnimationCurve mScaleAnimation;

	private readonly Camera mGuiCamera;
	private readonly GameObject mRoot;
	private readonly TextMeshShadow mText;

	private bool mEnabled = true;
	private bool mAnimated;
	private float mAnimationTime;

	public NewRecordDisplay(Camera iGuiCamera)
	{
		if (mScaleAnimation == null)
		{
			mScaleAnimation = CurveConfig.LoadCurveConfig("Gui/Prorotype/Challange Display/Challange Display IconAnimation");
		}

		mGuiCamera = iGuiCamera;
		mRoot = CreateRoot(iGuiCamera);

		mText = new TextMeshShadow("Gui/Font/GOTHICB HiRes");
		mText.text = TextManager.GetText("EndGame_NewRecord");
		mText.layer = Layer;
		mText.parent = mRoot.transform;
		mText.localScale = Vector3.one * TextScale;
		mText.localPosition = Vector3.zero;
		mText.color = new Color32(0xA6, 0xFF, 0x47, 0xFF);
		mText.alignment = TextAlignment.Center;
		mText.anchor = TextAnchor.MiddleCenter;

		// mEnabled starts true, so this really hides the banner.
		enabled = false;
	}

	/// <summary>
	/// Shows or hides the banner; hiding also stops its animation.
	/// </summary>
	public bool enabled
	{
		get { return mEnabled; }
		set
		{
			if (mEnabled == value)
			{
				return;
			}
			mEnabled = value;
			mRoot.SetActive(value);
			if (!value)
			{
				mAnimated = false;
			}
		}
	}

	/// <summary>
	/// Shows the banner and starts its pop-in from nothing.
	/// </summary>
	public void Animate()
	{
		enabled = true;
		mAnimated = true;
		mAnimationTime = 0f;
		ApplyAnimation(0f);
	}

	public void Update(float iDeltaTime)
	{
		if (!mAnimated)
		{
			return;
		}

		mAnimationTime += iDeltaTime;
		float lProgress = Mathf.Clamp01(mAnimationTime / AnimationTime);
		ApplyAnimation(lProgress);

		if (lProgress >= 1f)
		{
			mAnimated = false;
		}
	}

	/// <summary>
	/// Centres the banner horizontally at the height iPositionY.
	/// </summary>
	public void UpdateGuiPositions(float iPositionY)
	{
		Vector3 lCenter = mGuiCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 0f));
		mRoot.transform.position = new Vector3(lCenter.x, iPositionY, -0.1f);
	}

	private void ApplyAnimation(float iProgress)
	{
		mText.alpha = iProgress;
		mText.localScale = Vector3.one * TextScale * mScaleAnimation.Evaluate(iProgress);
	}

	private GameObject CreateRoot(Camera iGuiCamera)
	{
		return new GameObject("Gui New Record Root")
		{
			transform =
			{
				parent = iGuiCamera.transform
			},
			layer = Layer
		};
	}
}
