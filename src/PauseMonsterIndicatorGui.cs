/*
 * Builds a monster-charge panel under a given root. It holds circle and lightning indicators for
 * the charge count, a recharge timer, a purchase button priced by the shop, and a text shown in
 * place of the timer and button at maximum charges. The owner calls Update each frame, which reads
 * the charge count from the runner controller, rebuilds the purchase button when that count
 * changes, and refreshes the timer while not full. The owner also passes taps to
 * RaycastBuyCharges.
 */
using UnityEngine;

public class PauseMonsterIndicatorGui
{
	private const int Layer = 5;

	private GameObject mRoot;
	private GameObject mBackground;

	private GuiComplexButton mBuyCharges;
	private GuiTimer mChargeTimer;
	private MonsterCircleIndicator mCircleIndicator;
	private MonsterLightningIndicator mLightningIndicator;

	private bool mFullyCharged;

	private readonly Vector2 Size = new Vector2(0.94f, 0.37f);

	/// <summary>
	/// Starting at -1 makes the first UpdateBuyButton call run for any non-negative charge count.
	/// </summary>
	private int mDisplayedCharges = -1;

	private TextMesh mChargedText;

	public PauseMonsterIndicatorGui(GameObject iRoot)
	{
		mRoot = CreateRoot(iRoot);

		mChargeTimer = new GuiTimer(mRoot);
		mCircleIndicator = new MonsterCircleIndicator(mRoot);
		mCircleIndicator.ready = true;
		mCircleIndicator.size = 0.85f;

		mLightningIndicator = new MonsterLightningIndicator(mRoot);

		// The backplate width is Size.x minus the circle's half-width. UpdateGuiPosition shifts it
		// right by half that amount, so its right edge still lands at Size.x / 2.
		mBackground = LoadBackground(mRoot, new Vector2(Size.x - mCircleIndicator.bounds.extents.x, Size.y));

		mChargedText = CreateTextMesh("Gui/Font/GOTHICB HiRes");
		mChargedText.text = TextManager.GetText("Pause_ChargesMax");
		mChargedText.color = new Color32(0x6D, 0xE3, 0x50, 0xFF);
		mChargedText.alignment = TextAlignment.Center;
		mChargedText.anchor = TextAnchor.MiddleCenter;
		mChargedText.transform.localScale = Vector3.one * 0.01440445f;

		// The text is fitted while it is still active: an inactive renderer has no bounds to
		// measure.
		UpdateGuiPosition();
		mChargedText.gameObject.SetActive(false);
	}

	public Vector3 localPosition
	{
		get
		{
			return mRoot.transform.localPosition;
		}
		set
		{
			mRoot.transform.localPosition = value;
		}
	}

	private bool fullyCharged
	{
		get { return mFullyCharged; }
		// Switching shows the max-charges text in place of the timer, or back again; an unchanged
		// value does nothing.
		set
		{
			if (mFullyCharged == value)
			{
				return;
			}
			mFullyCharged = value;
			mChargeTimer.enabled = !value;
			mChargedText.gameObject.SetActive(value);
		}
	}

	public void Update(float iDeltaTime)
	{
		// Charges are read on each call from the shared runner controller rather than passed in.
		int lCharges = CommonObjects.runnerController.mMonsterComponent.charges;

		mCircleIndicator.charges = lCharges;
		mLightningIndicator.displayedCharges = lCharges;

		UpdateBuyButton();
		// The timer only updates while charges are below the maximum.
		if (!fullyCharged)
		{
			mChargeTimer.displayedTimeSpan = TimeManager.monsterRechargeTimeLeft;
		}
	}

	public void UpdateBuyButton()
	{
		if (mDisplayedCharges == CommonObjects.runnerController.mMonsterComponent.charges)
		{
			return;
		}

		// The old button is destroyed before a new one is made. At maximum charges no new button
		// is built, and RaycastBuyCharges returns false without touching the destroyed one.
		if (mBuyCharges != null)
		{
			mBuyCharges.Destroy();	
		}
		mDisplayedCharges = CommonObjects.runnerController.mMonsterComponent.charges;
		fullyCharged = CommonObjects.runnerController.mMonsterComponent.charges == MonsterComponent.MaxCharges;

		if (fullyCharged)
		{
			return;
		}

		mBuyCharges = new GuiComplexButton(mRoot,
				ButtonTexture.OrangeWide,
				0.115f,
				new ButtonConstructionElement[]
				{
					new IconElement(IconElement.IconType.Gem),
					new TextElement(ShopManager.GetMonsterFullRechargePrice().ToString()) { scale = 0.013f, positionAdjustment = new Vector3(-0.025f, 0f, 0f) },
				});

		// Layout runs again because the new button's bounds decide where it and the timer go.
		UpdateGuiPosition();
	}

	public bool RaycastBuyCharges(Ray iRay)
	{
		if (fullyCharged)
		{
			return false;
		}
		return mBuyCharges.Raycast(iRay);
	}

	private void UpdateGuiPosition()
	{
		mBackground.transform.localPosition = new Vector3(mCircleIndicator.bounds.extents.x * 0.5f, 0, -0.1f);
		// The circle's left edge sits 0.005 inside the panel's left side; with a half-width of
		// 0.1, its centre is at -0.47 + 0.1 + 0.005 = -0.365.
		mCircleIndicator.localPosition = new Vector3(-Size.x * 0.5f + mCircleIndicator.bounds.extents.x + 0.005f, 0, -0.1f);
		mLightningIndicator.localPosition = new Vector3(0.1177f, 0.0712f, -0.1f);

		Vector2 lBuyChargesMargin = new Vector2(0.035f, 0.035f);
		if (mBuyCharges != null)
		{
			// The buy button sits in the lower-right corner, inset by the margin. The timer's
			// right edge ends one margin, less 0.005, to the left of the button.
			mBuyCharges.localPosition = new Vector3(Size.x * 0.5f - mBuyCharges.bounds.extents.x - lBuyChargesMargin.x, -Size.y * 0.5f + mBuyCharges.bounds.extents.y + lBuyChargesMargin.y, -0.1f);
			mChargeTimer.localPosition = new Vector3(Size.x * 0.5f - mBuyCharges.bounds.size.x - lBuyChargesMargin.x * 2f - mChargeTimer.bounds.extents.x + 0.005f, -Size.y * 0.5f + mChargeTimer.bounds.extents.y + lBuyChargesMargin.y, -0.1f);
		}

		mChargedText.transform.localPosition = new Vector3(0.121f, -0.077f, -0.1f);

		// Fit text if needed
		Bounds lChargedTextBounds = mChargedText.GetComponent<MeshRenderer>().bounds;
		// Text wider than 0.6 is scaled down to exactly 0.6; a width of 0.8 multiplies the scale
		// by 0.75. Because the scale is multiplied, it keeps earlier fits, and while the text is
		// hidden its bounds measure zero and nothing changes.
		if (lChargedTextBounds.size.x > 0.6f)
		{
			float lScaleAdjustment = 0.6f / lChargedTextBounds.size.x;
			mChargedText.transform.localScale *= lScaleAdjustment;
		}
	}

	private GameObject CreateRoot(GameObject iRoot)
	{
		return new GameObject("Monster Indicator Root")
		{
			transform =
			{
				parent = iRoot.transform
			},
			layer = Layer
		};
	}

	private GameObject LoadBackground(GameObject iRoot, Vector2 iSize)
	{
		GameObject lGameObject = new GameObject("Pause Backpalte");
		lGameObject.transform.parent = iRoot.transform;
		lGameObject.layer = Layer;
		
		MeshFilter meshFilter = lGameObject.AddComponent<MeshFilter>();
		MeshRenderer meshRenderer = lGameObject.AddComponent<MeshRenderer>();
		
		Material lGuiMaterial = ResourceUtils.LoadMaterial(ResourceUtils.GetMaterialLocation(ResourceUtils.MaterialType.Gui));
		if (lGuiMaterial != null)
		{
			
			meshRenderer.material = lGuiMaterial;
			// The texture is set on the renderer's own material copy.
			Texture2D popupBackplateTexture = ResourceUtils.LoadTexture("Gui/Prorotype/Pause Gui/PauseMonsterChargerBackground");
			if (popupBackplateTexture != null)
			{
				meshRenderer.material.SetTexture("_MainTex", popupBackplateTexture);
			}
		}
		meshFilter.sharedMesh = GenerateBackplateMesh(iSize);
		
		return lGameObject;
	}
	
	/// <summary>
	/// Same stretch as the pause backplate: flagged vertices move by the size difference so that
	/// the mesh matches iSize. Here iSize is the panel width minus the circle's half-width, by
	/// 0.37.
	/// </summary>
	protected Mesh GenerateBackplateMesh(Vector2 iSize)
	{
		Mesh lSourceMesh = ResourceUtils.LoadMesh("Gui/Prorotype/Popup Gui/Mesh/Popup Backplate Mesh");
		if (lSourceMesh == null)
		{
			Debug.LogError("Gui Popup Screen: Unable to load Mesh at " + "Gui/Prorotype/Popup Gui/Mesh/Popup Backplate Mesh");
			return null;
		}
		
		Vector3 lMarginSize = lSourceMesh.bounds.size * 0.6f;
		
		Vector2 lSizeMeshAdjustment = iSize - new Vector2(lMarginSize.x, lMarginSize.y);
		
		Vector3[] lVertices = lSourceMesh.vertices;
		// Requires one vertex colour per vertex.
		Color[] lColors = lSourceMesh.colors;
		
		for (int i = 0; i < lVertices.Length; ++i)
		{
			lVertices[i] *= 0.6f;
			lVertices[i] -= new Vector3(lMarginSize.x, lMarginSize.y, 0) * 0.5f;
			if (lColors[i].r > 0.99f)
			{
				lVertices[i] -= new Vector3(lSizeMeshAdjustment.x, 0, 0);
			}
			if (lColors[i].g > 0.99f)
			{
				lVertices[i] -= new Vector3(0, lSizeMeshAdjustment.y, 0);
			}
			
			lVertices[i] += new Vector3(iSize.x, iSize.y, 0) * 0.5f;
		}
		
		Mesh lNewMesh = new Mesh()
		{
			name = "Generated Pause Backpalte Mesh",
			vertices = lVertices,
			triangles = lSourceMesh.triangles,
			uv = lSourceMesh.uv
		};
		
		return lNewMesh;
	}

	/// <summary>
	/// Falls back to GOTHICB for a null or empty location and parents to mRoot, which the
	/// constructor sets before calling this.
	/// </summary>
	protected TextMesh CreateTextMesh(string iFontLocation = null)
	{
		TextMesh lTextMesh;

		if (string.IsNullOrEmpty(iFontLocation))
		{
			lTextMesh = ResourceUtils.CreateTextMesh("Gui/Font/GOTHICB");
		}
		else
		{
			lTextMesh = ResourceUtils.CreateTextMesh(iFontLocation);
		}
		lTextMesh.gameObject.layer = Layer;
		lTextMesh.transform.parent = mRoot.transform;
		lTextMesh.transform.localScale = Vector3.one * 0.0155f;
		return lTextMesh;
	}
}
