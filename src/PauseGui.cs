/*
 * Builds and runs a pause screen drawn by its own orthographic camera, which renders only objects
 * on the Layer layer. The constructor creates the camera, then a root under it, then every panel
 * element, and lays them all out once. Setting enable shows or hides the whole camera; when
 * showing, it first refreshes the score and distance from activeSessionStats. The owner calls
 * Update each frame, which redoes the layout one call after a screen size change. The owner also
 * feeds touches to ProcessInput, which turns a short tap into a button action through the
 * callbacks given to the constructor.
 */
using System;
using System.Globalization;
using UnityEngine;

public class PauseGui
{
	/// <summary>
	/// Every object built here is put on this layer, and the camera's culling mask admits only this
	/// layer, so objects on other layers are not drawn by the pause camera.
	/// </summary>
	private const int Layer = 5;
	/// <summary>
	/// Largest distance, in viewport units (0 to 1 across the screen), between touch start and end
	/// that still counts as a tap; 0.075 is 7.5% of the screen width or height.
	/// </summary>
	private const float InputMapClickPositionTolerance = 0.075f;

	private readonly float Scale = 1.0f;
	/// <summary>
	/// Width and height of the backplate in world units; the generated mesh, the button placement
	/// and the narrow-screen shrink all derive from it.
	/// </summary>
	private readonly Vector2 BackplateSize = new Vector2(1.03f, 1.12f);

	private readonly RoadRunner mRunner;
	private readonly RunSuperState mRunSuperState;
	private readonly Action SwitchStateToRun;
	private readonly Action mSwitchStateToMainMenu;
	private readonly Action mSwitchToDebugMode;

	private Camera mGuiCamera;

	// Input
	private Vector2 mInitialTouchPosition;
	/// <summary>
	/// Set on the first Began touch and cleared on Ended or Canceled, so a later Began touch does
	/// not overwrite the start point of a touch already in progress.
	/// </summary>
	private bool mTouchBegan;

	private Vector2 mLastScreenSize;
	/// <summary>
	/// Set by Update when the screen size changes and consumed on the next Update call, so the
	/// layout follows a resize one call later.
	/// </summary>
	private bool mUpdateGuiElementsPositions;

	private GameObject mRoot;
	private GameObject mBackgroundGO;
	private GameObject mMaskedBackgroundGO;
	private GuiSoundButtons mSoundButtons;
	private GuiButton mDebugModeButton;

	private GuiComplexButton mExitToMenuButton;
	private GuiComplexButton mContinueButton;

	private TextMesh mPausedText;
	private TextMesh mScoreText;
	/// <summary>
	/// The score and the distance start at -1, which is never shown, so their first values, 0 too,
	/// set their texts.
	/// </summary>
	private int mDisplayedScore = -1;

	private TextMesh mScoreHeaderText;

	private TextMesh mDistanceText;
	private int mDisplayedDistance = -1;

	private GameObject mDistanceIcon;

	private PauseMonsterIndicatorGui mMonsterIndicator;

	/// <summary>
	/// Order matters: the camera must exist before the root, and the root before any element,
	/// because CreateMaskedBackground and CreateTextMesh parent to mRoot; the closing
	/// UpdateGuiPositions needs every element already built.
	/// </summary>
	public PauseGui(RoadRunner iRunner, RunSuperState iRunSuperState, Action iSwitchStateToRun, Action iSwitchStateToMainMenu, Action iSwitchToDebugMode)
	{
		mRunner = iRunner;
		mRunSuperState = iRunSuperState;
		SwitchStateToRun = iSwitchStateToRun;
		mSwitchStateToMainMenu = iSwitchStateToMainMenu;
		mSwitchToDebugMode = iSwitchToDebugMode;

		mGuiCamera = SetupGuiCamera();
		mRoot = CreateRoot(mGuiCamera.gameObject);

		mMaskedBackgroundGO = CreateMaskedBackground(mRoot);
		mBackgroundGO = LoadBackground(mRoot);

		// Each text sets its own scale after CreateTextMesh, replacing that method's default
		// scale.
		mPausedText = CreateTextMesh("Gui/Font/GOTHICB HiRes");
		mPausedText.text = TextManager.GetText("Pause_Header");
		mPausedText.color = new Color32(0xFB, 0xD4, 0x4E, 0xFF);
		mPausedText.alignment = TextAlignment.Center;
		mPausedText.anchor = TextAnchor.UpperCenter;
		mPausedText.transform.localScale = Vector3.one * 0.022f;

		mScoreText = CreateTextMesh("Gui/Font/GOTHICB HiRes");
		mScoreText.color = Color.white;
		mScoreText.alignment = TextAlignment.Center;
		mScoreText.anchor = TextAnchor.MiddleCenter;
		mScoreText.transform.localScale = Vector3.one * 0.023f;

		mScoreHeaderText = CreateTextMesh();
		mScoreHeaderText.color = new Color32(0xA6, 0xFF, 0x47, 0xFF);
		mScoreHeaderText.alignment = TextAlignment.Right;
		mScoreHeaderText.anchor = TextAnchor.MiddleRight;
		mScoreHeaderText.text = TextManager.GetText("Pause_NewScore");
		mScoreHeaderText.transform.localScale = Vector3.one * 0.014f;

		mDistanceText = CreateTextMesh();
		mDistanceText.color = new Color32(0x86, 0x40, 0xBA, 0xFF);
		mDistanceText.alignment = TextAlignment.Center;
		mDistanceText.anchor = TextAnchor.MiddleCenter;
		mDistanceText.transform.localScale = Vector3.one * 0.0238f;

		mDistanceIcon = CreateDistanceIcon(mRoot);

		// The debug button exists only in debug builds, so every later use checks it for null.
		if (Debug.isDebugBuild)
		{
			mDebugModeButton = LoadButton(mRoot, 0.125f * Scale, "Gui/Prorotype/Buttons/Button_Debug_Inactive");
		}

		mSoundButtons = new GuiSoundButtons(mRoot);

		mExitToMenuButton = new GuiComplexButton(mRoot, ButtonTexture.Pink,
			0.137f, new ButtonConstructionElement[]
			{
				new TextElement(TextManager.GetText("Button_MENU")) { scale = 0.0115f },
			});
		mContinueButton = new GuiComplexButton(mRoot, ButtonTexture.OrangeSuperWide,
			0.137f, new ButtonConstructionElement[]
			{
				new TextElement(TextManager.GetText("Button_CONTINUE")) { scale = 0.0115f },
			});

		mMonsterIndicator = new PauseMonsterIndicatorGui(mRoot);
		mMonsterIndicator.localPosition = new Vector3(-0.015f, -0.2323f, -0.1f);

		UpdateGuiPositions();
	}

	private GameObject CreateDistanceIcon(GameObject iRoot)
	{
		GameObject lIconGO = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Icons/Icon_Distance", ResourceUtils.MaterialType.Gui, "Pause Distance Icon");
		lIconGO.layer = Layer;
		lIconGO.transform.parent = iRoot.transform;
		// Multiplies the scale the plane was built with instead of replacing it.
		lIconGO.transform.localScale *= 0.11f;
		return lIconGO;
	}

	/// <summary>
	/// The setter returns early on an unchanged value, so the text is rebuilt only when the number
	/// differs.
	/// </summary>
	private int displayedScore
	{
		get { return mDisplayedScore; }
		set
		{
			if (value == mDisplayedScore)
			{
				return;
			}
			mDisplayedScore = value;

			// The invariant culture's format info is read-only, so it is cloned before its
			// separator is changed. With a space as the group separator, 1234567 becomes "1 234
			// 567" and 0 becomes "0".
			NumberFormatInfo nfi = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
			nfi.NumberGroupSeparator = " ";
			mScoreText.text = value.ToString("#,0", nfi);
		}
	}

	private int displayedDistance
	{
		get { return mDisplayedDistance; }
		set
		{
			if (mDisplayedDistance == value)
			{
				return;
			}
			mDisplayedDistance = value;

			// For 250 this gives "250 <size=22>M</size> ", so the unit is drawn through a
			// rich-text size tag at a different size from the number.
			mDistanceText.text = value + " " + "<size=22>" + "M" + "</size>" + " ";
		}
	}

	/// <summary>
	/// Creates the root on the pause layer as a child of the camera object, so deactivating that
	/// object also hides everything beneath the root.
	/// </summary>
	private GameObject CreateRoot(GameObject iRoot)
	{
		return new GameObject("Pause Root")
		{
			transform =
			{
				parent = iRoot.transform,
			},
			layer = Layer,
		};
	}

	/// <summary>
	/// Starts true, so the panel is visible right after construction, and setting enable to true
	/// before any false does nothing.
	/// </summary>
	private bool mEnable = true;

	public bool enable
	{
		get { return mEnable; }
		set
		{
			if (mEnable == value)
			{
				return;
			}
			mEnable = value;

			// Only showing refreshes the texts and the layout; hiding just switches objects off.
			if (value)
			{
				OnEnable();
			}
			
			// Deactivating the camera object also hides the root and every element parented under
			// it.
			mGuiCamera.gameObject.SetActive(value);
			mGuiCamera.enabled = value;
			mBackgroundGO.SetActive(value);
			mSoundButtons.enabled = value;
			if (mDebugModeButton != null)
			{
				mDebugModeButton.enabled = value;
			}
		}
	}

	/// <summary>
	/// Source of the score and distance shown on enable; when it is null, the texts keep their last
	/// values.
	/// </summary>
	public SessionStats activeSessionStats { get; set; }

	public void Update(float iDeltaTime)
	{
		if (mUpdateGuiElementsPositions)
		{
			mUpdateGuiElementsPositions = false;
			UpdateGuiPositions();
		}
		mMonsterIndicator.Update(iDeltaTime);

		// mLastScreenSize starts at zero, so on a nonzero screen the first call sees a change and
		// schedules a layout.
		if (CheckScreenResize())
		{
			mUpdateGuiElementsPositions = true;
		}
	}

	public void ProcessInput(Touch iTouch)
	{
		if (iTouch.phase == TouchPhase.Began && !mTouchBegan)
		{
			mInitialTouchPosition = mGuiCamera.ScreenToViewportPoint(iTouch.position);
			mTouchBegan = true;
		}
		else if (iTouch.phase == TouchPhase.Ended)
		{
			mTouchBegan = false;
			Vector3 lEndTouchPos = mGuiCamera.ScreenToViewportPoint(iTouch.position);
			// A touch that moved farther than the tolerance is treated as a drag and ignored. For
			// example, a touch starting at (0.50, 0.50) and ending at (0.55, 0.55) moves about
			// 0.071, so it still counts as a tap.
			if ((mInitialTouchPosition - new Vector2(lEndTouchPos.x, lEndTouchPos.y)).magnitude > InputMapClickPositionTolerance)
			{
				return;
			}

			// Each button is tested in turn with the same ray, and none of the first three tests
			// returns early.
			Ray lRay = GetGuiRay(iTouch.position);
			if (mContinueButton.Raycast(lRay) && SwitchStateToRun != null)
			{
				SwitchStateToRun();
			}

			if (mExitToMenuButton.Raycast(lRay) && mSwitchStateToMainMenu != null)
			{
				// Exit goes through a confirmation popup, which receives the main-menu callback,
				// instead of switching at once.
				new ConfirmationPopup(mGuiCamera, "Are you sure you want\nto end Run?", mSwitchStateToMainMenu);
			}

			if (mDebugModeButton != null && mDebugModeButton.Raycast(lRay) && mSwitchToDebugMode != null)
			{
				mSwitchToDebugMode();
			}

			// A hit on the sound buttons ends processing before the buy-charges test.
			if (mSoundButtons.Raycast(lRay))
			{
				return;
			}

			if (mMonsterIndicator.RaycastBuyCharges(lRay))
			{
				OnBuyChargesPress();
			}
		}
		else if (iTouch.phase == TouchPhase.Canceled)
		{
			// A cancelled touch only clears the flag, so no button fires.
			mTouchBegan = false;
		}
	}

	/// <summary>
	/// Parents to mRoot rather than to its argument, so mRoot must be assigned first. It sits at z
	/// 0.1, farther from the camera than the elements placed at z -0.05.
	/// </summary>
	protected GameObject CreateMaskedBackground(GameObject iGuiCameraGameObject)
	{
		string lTextureLocation = "Gui/Prorotype/Menu Gui/AvatarSelectionTransparentBackground";
		GameObject go = ResourceUtils.AssemblePlaneGOFromTexture(lTextureLocation, ResourceUtils.MaterialType.Gui, "Masked Background");
		go.transform.parent = mRoot.transform;
		go.layer = Layer;
		go.transform.position = new Vector3(0, 0, 0.1f);
		return go;
	}

	private void OnBuyChargesPress()
	{
		ShopManager.TryPurchaseMonsterCharges();
	}

	private void UpdateGuiPositions()
	{
		// The scale is reset to one first for two reasons. The world-space bounds read below then
		// match local sizes, and the shrink at the end does not compound over repeated calls.
		mRoot.transform.localScale = Vector3.one;

		Vector3 lBackgroundUpperLeftCorner = mBackgroundGO.transform.position + new Vector3(-BackplateSize.x, BackplateSize.y, 0) * 0.5f;

		// Mask
		Vector3 lUpperRightAsWorldPoint = mGuiCamera.ViewportToWorldPoint(new Vector3(1, 1, 0));
		// The camera object is created at the origin, so the viewport's upper-right world point
		// holds the view's half-width and half-height. Doubled and enlarged by 1%, the mask covers
		// the whole view; a 16:9 screen gives (1.78, 1) and a scale of about (3.59, 1, 2.02). The
		// world height goes into the z scale.
		mMaskedBackgroundGO.transform.localScale = new Vector3(lUpperRightAsWorldPoint.x, 1, lUpperRightAsWorldPoint.y) * 2.0f * 1.01f;

		// Background
		mBackgroundGO.transform.position = new Vector3(0, 0.045f, 0f);

		// Exit button
		Vector3 lBackgroundLowerLeftCorner = mBackgroundGO.transform.position + new Vector3(-BackplateSize.x, -BackplateSize.y, 0) * 0.5f;
		// With the backplate at (0, 0.045) and a size of 1.03 by 1.12, its lower-left corner is
		// (-0.515, -0.515). The exit button's left edge lines up with that corner, and its top
		// sits lCornerMargin below the backplate.
		float lCornerMargin = 0.01f;

		mExitToMenuButton.localPosition = new Vector3(
				lBackgroundLowerLeftCorner.x + mExitToMenuButton.bounds.extents.x,
				lBackgroundLowerLeftCorner.y - mExitToMenuButton.bounds.extents.y - lCornerMargin,
				-0.05f);

		// Mirrors the exit button's x about zero, so its right edge meets the backplate's right
		// edge while the backplate is centred at x = 0.
		mContinueButton.localPosition = new Vector3(
				-lBackgroundLowerLeftCorner.x - mContinueButton.bounds.extents.x,
				lBackgroundLowerLeftCorner.y - mExitToMenuButton.bounds.extents.y - lCornerMargin,
				-0.05f);

		// Paused mesh
		float lPausedMeshTopMargin = 0.03f;
		mPausedText.transform.localPosition = new Vector3(
			0,
			lBackgroundUpperLeftCorner.y - lPausedMeshTopMargin,
			-0.05f);

		// Score
		float lScoreHeight = 0.36f;
		mScoreText.transform.localPosition = new Vector3(
			0,
			lBackgroundUpperLeftCorner.y - lScoreHeight,
			-0.05f);

		float newScoreOffset = lScoreHeight - 0.09f;
		mScoreHeaderText.transform.localPosition = new Vector3(
			0.35f,
			lBackgroundUpperLeftCorner.y - newScoreOffset,
			-0.05f);

		float lTopElementsOffset = 0.53f;
		float lIconToDistanceMargin = 0.01f;
		// Renderer bounds are in world space; they equal local sizes here only because the root
		// scale was reset to one above.
		float lDistanceIconWidth = mDistanceIcon.gameObject.GetComponent<MeshRenderer>().bounds.size.x;
		float lDistanceTextWidth = mDistanceText.GetComponent<MeshRenderer>().bounds.size.x;
		float lWholeDistanceWidth = lIconToDistanceMargin + lDistanceIconWidth + lDistanceTextWidth;
		// Icon, margin and text are centred as one row. An icon 0.1 wide and text 0.3 wide make a
		// row 0.41 wide, so the row starts at -0.205, the icon centre is at -0.155 and the text
		// centre is at 0.055.
		float lDistanceLeftOffset = -lWholeDistanceWidth * 0.5f;

		mDistanceIcon.transform.localPosition = new Vector3(
			lDistanceLeftOffset + lDistanceIconWidth * 0.5f,
			lBackgroundUpperLeftCorner.y - lTopElementsOffset + 0.01f,
			-0.05f);
		mDistanceText.transform.localPosition = new Vector3(
			lDistanceLeftOffset + lDistanceIconWidth + lIconToDistanceMargin + lDistanceTextWidth * 0.5f,
			lBackgroundUpperLeftCorner.y - lTopElementsOffset,
			-0.05f);
		
		float lSoundsSeparation = 0.14f;
		Vector3 lOriginOrientationShift = new Vector3(0.03f, -0.12f, 0f);
		// The music and sound buttons, and in debug builds the debug button, stack down from the
		// backplate's upper-left corner in steps of lSoundsSeparation, all shifted by
		// lOriginOrientationShift.
		mSoundButtons.musicButtonPosition = new Vector3(	lBackgroundUpperLeftCorner.x, lBackgroundUpperLeftCorner.y, -0.05f) + lOriginOrientationShift;
		mSoundButtons.soundButtonPosition = new Vector3(	lBackgroundUpperLeftCorner.x, lBackgroundUpperLeftCorner.y - lSoundsSeparation, -0.05f) + lOriginOrientationShift;
		if (mDebugModeButton != null)
		{
			mDebugModeButton.localPosition = new Vector3(	lBackgroundUpperLeftCorner.x, lBackgroundUpperLeftCorner.y - lSoundsSeparation * 2f, -0.05f) + lOriginOrientationShift;
		}

		// Scale
		Vector3 lBackgroundWordRightUpperCorner = mGuiCamera.ViewportToWorldPoint(new Vector3(1, 1, 0));
		// On views whose half-width is less than half the backplate plus 0.03, the root shrinks to
		// fit; a half-width of 0.5 gives a scale of 0.5 / 0.545 ≈ 0.917.
		if (BackplateSize.x * 0.5f + 0.03f > lBackgroundWordRightUpperCorner.x)
		{
			float lIdealScale = lBackgroundWordRightUpperCorner.x / (BackplateSize.x * 0.5f + 0.03f);
			mRoot.transform.localScale *= lIdealScale;
			// The mask is a child of the root, so it is enlarged threefold to keep covering the
			// view after the shrink.
			mMaskedBackgroundGO.transform.localScale *= 3f;
		}
	}

	/// <summary>
	/// Called by enable only when turning on. Update(0) applies any pending resize layout and
	/// refreshes the monster indicator before a full layout pass.
	/// </summary>
	private void OnEnable()
	{
		if (activeSessionStats != null)
		{
			displayedScore = activeSessionStats.totalScore;
			displayedDistance = (int)activeSessionStats.distance;
		}

		Update(0);
		UpdateGuiPositions();
	}

	private Camera SetupGuiCamera()
	{
		GameObject go = new GameObject()
		{
			name = "Pause Gui",
		};
		Camera guiCamera = go.AddComponent<Camera>();
		guiCamera.clearFlags = CameraClearFlags.SolidColor;
		guiCamera.backgroundColor = new Color(0, 0, 0, 0);
		guiCamera.orthographic = true;
		// An eventMask of 0 stops Unity from sending mouse events through this camera, so input
		// reaches the panel only through ProcessInput.
		guiCamera.cullingMask = (1 << Layer);
		guiCamera.eventMask = 0;
		// An orthographic size of 1 makes the view 2 world units tall, the unit all positions here
		// use. The near plane at -1 also draws objects slightly behind the camera's z.
		guiCamera.orthographicSize = 1f;
		guiCamera.farClipPlane = 1.1f;
		guiCamera.nearClipPlane = -1f;
		guiCamera.depth = 1;
		return guiCamera;
	}

	private Ray GetGuiRay(Vector2 iClickPos)
	{
		return mGuiCamera.ScreenPointToRay(iClickPos);
	}

	private GuiButton LoadButton(GameObject iRoot, float iSize, string iTextureLocation)
	{
		// A failed load is logged, and the button is still built with a null texture.
		Texture2D lTexture = Resources.Load(iTextureLocation, typeof( Texture2D )) as Texture2D;
		if (lTexture == null)
		{
			Debug.LogError("RunGui: Unable to load Button texture at " + iTextureLocation);
		}
		
		GuiButton lButtonGO = new GuiButton(iRoot.gameObject, null)
			{
				texture = lTexture,
				size = iSize,
				layer = Layer,
			};
		lButtonGO.ApplyTextureProportionalSize();
		return lButtonGO;
	}

	private GameObject LoadBackground(GameObject iRoot)
	{
		GameObject lGameObject = new GameObject("Pause Backpalte");
		lGameObject.transform.parent = iRoot.transform;
		lGameObject.layer = Layer;

		MeshFilter meshFilter = lGameObject.AddComponent<MeshFilter>();
		MeshRenderer meshRenderer = lGameObject.AddComponent<MeshRenderer>();

		Material lGuiMaterial = ResourceUtils.LoadMaterial(ResourceUtils.GetMaterialLocation(ResourceUtils.MaterialType.Gui));
		if (lGuiMaterial != null)
		{

			// Reading meshRenderer.material returns a per-renderer copy of the material, so the
			// texture goes on that copy and not on the shared asset.
			meshRenderer.material = lGuiMaterial;
			Texture2D popupBackplateTexture = ResourceUtils.LoadTexture("Gui/Prorotype/Popup Gui/Popup Backpate");
			if (popupBackplateTexture != null)
			{
				meshRenderer.material.SetTexture("_MainTex", popupBackplateTexture);
			}
		}
		// The mesh is built even when the material failed to load; a failed mesh load leaves
		// sharedMesh null.
		meshFilter.sharedMesh = GenerateBackplateMesh(BackplateSize);

		return lGameObject;
	}

	/// <summary>
	/// Stretches a source mesh to iSize. Vertices are scaled to 60% and shifted; those with a red
	/// vertex colour above 0.99 then move in x by the size difference, those with green above 0.99
	/// move in y, and all are shifted by half of iSize. For a source spanning -0.5 to 0.5 in x and
	/// iSize.x of 1.03, an unflagged vertex at 0.5 ends at 0.515 and a red one at -0.5 ends at
	/// -0.515.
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
		// The mesh must have one colour per vertex, since colours are indexed with the vertex
		// index.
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
	/// Returns true once per size change and stores the new size, so a steady screen returns false.
	/// </summary>
	private bool CheckScreenResize()
	{
		if (mLastScreenSize != new Vector2(Screen.width, Screen.height))
		{
			mLastScreenSize = new Vector2(Screen.width, Screen.height);
			return true;
		}

		return false;
	}

	/// <summary>
	/// A null or empty location falls back to the GOTHICB font. The text is parented to mRoot, so
	/// mRoot must exist, and its 0.0155 scale is a default that callers may replace.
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
