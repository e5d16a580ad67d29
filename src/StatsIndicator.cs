using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The run's stats panel on the run GUI camera: the score at the top centre, the coins and the
/// distance at the top right, the pause button at the top left and, under it, one icon per active
/// boost that drains as the boost runs out.
/// </summary>
public class StatsIndicator
{
	/// <summary>
	/// Must match the run GUI camera culling mask (1 &lt;&lt; 5) set in NewRunGui.
	/// </summary>
	private const int Layer = 5;

	private const string PauseButtonTextureLocation = "Gui/Prorotype/Buttons/Button_Pause_Inactive";

	/// <summary>
	/// Vertical step between two boost icons; BoostDisplay draws them 0.15 high.
	/// </summary>
	private const float BoostSpacing = 0.17f;

	private readonly float mScale = 1.0f;

	private readonly Camera mGuiCamera;
	private readonly Action OnPause;
	private readonly GameObject mRoot;

	private GuiButton mPauseButton;
	private TextMeshShadow mScoreText;
	private GameObject mCoinIcon;
	private TextMesh mCoinText;
	private GameObject mDistanceIcon;
	private TextMesh mDistanceText;

	/// <summary>
	/// Indexed by BoostDisplay.Boost.
	/// </summary>
	private BoostDisplay[] mBoostDisplays;

	/// <summary>
	/// -1 never equals a real value, so the first Update always writes the texts.
	/// </summary>
	private int mDisplayedScore = -1;
	private int mDisplayedCoins = -1;
	private int mDisplayedDistance = -1;

	public StatsIndicator(Camera iGuiCamera, Action iOnPause)
	{
		mGuiCamera = iGuiCamera;
		OnPause = iOnPause;

		mRoot = CreateRoot(iGuiCamera);

		mPauseButton = LoadButton(mRoot, 0.15f * mScale, PauseButtonTextureLocation);
		mPauseButton.buttonName = "Gui Stats Indicator Pause Button";
		mPauseButton.colliderSizeMuliplyer = 1.3f;

		mScoreText = new TextMeshShadow("Gui/Font/GOTHICB HiRes");
		mScoreText.layer = Layer;
		mScoreText.parent = mRoot.transform;
		mScoreText.localScale = Vector3.one * 0.019f * mScale;
		mScoreText.alignment = TextAlignment.Center;
		mScoreText.anchor = TextAnchor.UpperCenter;

		mCoinIcon = CreateIcon(mRoot, "Gui/Prorotype/Icons/Icon_Potion", "Stats Indicator PotionIcon");
		mCoinText = CreateTextMesh(mRoot, "Stats Indicator CoinCountTM");
		mCoinText.color = new Color32(255, 239, 56, 255);

		mDistanceIcon = CreateIcon(mRoot, "Gui/Prorotype/Icons/Icon_Distance", "Stats Indicator DistanceIcon");
		mDistanceText = CreateTextMesh(mRoot, "Stats Indicator DistanceTM");

		mBoostDisplays = new BoostDisplay[]
		{
			new BoostDisplay(mRoot, BoostDisplay.Boost.Shield),
			new BoostDisplay(mRoot, BoostDisplay.Boost.Magnet),
			new BoostDisplay(mRoot, BoostDisplay.Boost.Enchanter),
			new BoostDisplay(mRoot, BoostDisplay.Boost.Multiplier),
		};

		displayedScore = 0;
		displayedCoins = 0;
		displayedDistance = 0;
	}

	private int displayedScore
	{
		set
		{
			// Equal values are skipped so the text mesh is not rebuilt every frame.
			if (mDisplayedScore == value)
			{
				return;
			}
			mDisplayedScore = value;

			// Spaces group the digits whatever the device locale, as on the pause and end game
			// screens: 1234567 shows as "1 234 567".
			NumberFormatInfo lFormat = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
			lFormat.NumberGroupSeparator = " ";
			mScoreText.text = value.ToString("#,0", lFormat);
		}
	}

	private int displayedCoins
	{
		set
		{
			if (mDisplayedCoins == value)
			{
				return;
			}
			mDisplayedCoins = value;
			mCoinText.text = value.ToString();
		}
	}

	private int displayedDistance
	{
		set
		{
			if (mDisplayedDistance == value)
			{
				return;
			}
			mDisplayedDistance = value;
			mDistanceText.text = value + "m";
		}
	}

	public void Update(SessionStats iSessionStats, float iDeltaTime)
	{
		if (iSessionStats != null)
		{
			displayedScore = iSessionStats.totalScore;
			displayedCoins = iSessionStats.coins;
			// The distance is shown in whole meters, truncated.
			displayedDistance = (int)iSessionStats.distance;
		}

		UpdateBoosts();
	}

	/// <summary>
	/// Called with the ray of a tap; the pause callback fires when it hits the pause button.
	/// </summary>
	public void ProcessInput(Ray iRay)
	{
		if (mPauseButton.Raycast(iRay))
		{
			if (OnPause != null)
			{
				OnPause();
			}
		}
	}

	/// <summary>
	/// Lays the panel out against the top edge of the camera view; call it after a screen resize.
	/// </summary>
	public void UpdateGuiPositions()
	{
		Vector2 lBorderSpace = new Vector2(0.05f, 0.06f) * mScale;
		float lTextSpace = 0.01f * mScale;
		float lRowHeight = 0.085f * mScale;

		Vector3 lUpperLeft = mGuiCamera.ViewportToWorldPoint(new Vector3(0.0f, 1.0f, 0.0f));
		Vector3 lUpperCenter = mGuiCamera.ViewportToWorldPoint(new Vector3(0.5f, 1.0f, 0.0f));
		Vector3 lUpperRight = mGuiCamera.ViewportToWorldPoint(new Vector3(1.0f, 1.0f, 0.0f));

		// The pause button is pinned by its own extents to the top-left corner, with a small inset.
		Bounds lButtonBounds = mPauseButton.bounds;
		mPauseButton.position = new Vector3(lUpperLeft.x + lButtonBounds.extents.x + 0.015f * mScale,
											lUpperLeft.y - lButtonBounds.extents.y - 0.015f * mScale,
											-0.1f);

		mScoreText.position = new Vector3(lUpperCenter.x, lUpperCenter.y - lBorderSpace.y * 0.5f, -0.1f);

		// Icons sit against the right edge and the right-anchored texts end just left of them, so
		// a longer number grows to the left without a new layout.
		Bounds lCoinIconBounds = mCoinIcon.GetComponent<MeshRenderer>().bounds;
		mCoinIcon.transform.position = new Vector3(lUpperRight.x - lBorderSpace.x - lCoinIconBounds.extents.x,
													lUpperRight.y - lBorderSpace.y,
													-0.1f);
		mCoinText.transform.position = new Vector3(mCoinIcon.transform.position.x - lCoinIconBounds.extents.x - lTextSpace,
													mCoinIcon.transform.position.y,
													-0.1f);

		Bounds lDistanceIconBounds = mDistanceIcon.GetComponent<MeshRenderer>().bounds;
		mDistanceIcon.transform.position = new Vector3(lUpperRight.x - lBorderSpace.x - lDistanceIconBounds.extents.x,
														mCoinIcon.transform.position.y - lRowHeight,
														-0.1f);
		mDistanceText.transform.position = new Vector3(mDistanceIcon.transform.position.x - lDistanceIconBounds.extents.x - lTextSpace,
														mDistanceIcon.transform.position.y,
														-0.1f);

		UpdateBoostPositions();
	}

	/// <summary>
	/// The lowest point of the panel (score, coins, distance and pause button), so notices can be
	/// laid out below it. The boost icons come and go and are not counted.
	/// </summary>
	public float GetMinYBound()
	{
		Bounds lBounds = mPauseButton.bounds;
		lBounds.Encapsulate(mScoreText.bounds);
		lBounds.Encapsulate(mCoinIcon.GetComponent<MeshRenderer>().bounds);
		lBounds.Encapsulate(mCoinText.GetComponent<MeshRenderer>().bounds);
		lBounds.Encapsulate(mDistanceIcon.GetComponent<MeshRenderer>().bounds);
		lBounds.Encapsulate(mDistanceText.GetComponent<MeshRenderer>().bounds);
		return lBounds.min.y;
	}

	/// <summary>
	/// Shows an icon for each boost that is running, its mask at the boost's progression, and
	/// restacks the icons when one appears or ends.
	/// </summary>
	private void UpdateBoosts()
	{
		RoadRunner lRunner = CommonObjects.runnerController;
		PickUpManager lPickUps = CommonObjects.pickupManager;

		bool lChanged = false;
		lChanged |= UpdateBoost(BoostDisplay.Boost.Shield, lRunner.isShieldBoostEnabled, lRunner.shieldBoostProgression);
		lChanged |= UpdateBoost(BoostDisplay.Boost.Magnet, lPickUps.magnetBoostEnabled, lPickUps.magnetBoostProgression);
		lChanged |= UpdateBoost(BoostDisplay.Boost.Enchanter, lPickUps.coinEnchanterEnabled, lPickUps.coinEnchanterProgression);
		lChanged |= UpdateBoost(BoostDisplay.Boost.Multiplier, lPickUps.scoreBoostEnabled, lPickUps.scoreBoostProgression);

		if (lChanged)
		{
			UpdateBoostPositions();
		}
	}

	/// <summary>
	/// Returns true when the icon was shown or hidden by this call.
	/// </summary>
	private bool UpdateBoost(BoostDisplay.Boost iBoost, bool iEnabled, float iProgression)
	{
		BoostDisplay lDisplay = mBoostDisplays[(int)iBoost];
		bool lChanged = lDisplay.enable != iEnabled;

		lDisplay.enable = iEnabled;
		if (iEnabled)
		{
			lDisplay.mask = iProgression;
		}

		return lChanged;
	}

	/// <summary>
	/// Stacks the shown icons downward under the pause button, in the order of BoostDisplay.Boost,
	/// with no gap left for hidden ones.
	/// </summary>
	private void UpdateBoostPositions()
	{
		Bounds lButtonBounds = mPauseButton.bounds;
		float lPositionY = lButtonBounds.min.y - BoostSpacing * 0.5f * mScale;

		foreach (BoostDisplay lDisplay in mBoostDisplays)
		{
			if (!lDisplay.enable)
			{
				continue;
			}
			lDisplay.position = new Vector3(lButtonBounds.center.x, lPositionY, -0.1f);
			lPositionY -= BoostSpacing * mScale;
		}
	}

	private GameObject CreateRoot(Camera iGuiCamera)
	{
		GameObject lRoot = new GameObject("Gui Stats Indicator Root");
		lRoot.transform.parent = iGuiCamera.transform;
		lRoot.layer = Layer;

		return lRoot;
	}

	private GameObject CreateIcon(GameObject iRoot, string iTextureLocation, string iName)
	{
		GameObject lIcon = ResourceUtils.AssemblePlaneGOFromTexture(iTextureLocation, ResourceUtils.MaterialType.Gui, iName);
		lIcon.layer = Layer;
		lIcon.transform.parent = iRoot.transform;
		lIcon.transform.localScale *= 0.075f * mScale;

		return lIcon;
	}

	private TextMesh CreateTextMesh(GameObject iRoot, string iName)
	{
		TextMesh lTextMesh = ResourceUtils.CreateTextMesh("Gui/Font/GOTHICB");
		lTextMesh.name = iName;
		lTextMesh.gameObject.layer = Layer;
		lTextMesh.transform.parent = iRoot.transform;
		lTextMesh.transform.localScale = Vector3.one * 0.0155f * mScale;
		lTextMesh.alignment = TextAlignment.Right;
		lTextMesh.anchor = TextAnchor.MiddleRight;

		return lTextMesh;
	}

	private GuiButton LoadButton(GameObject iRoot, float iSize, string iTextureLocation)
	{
		Texture2D lTexture = Resources.Load(iTextureLocation, typeof(Texture2D)) as Texture2D;

		if (lTexture == null)
		{
			Debug.LogError("RunGui: Unable to load Button texture at " + iTextureLocation);
		}

		GuiButton lButton = new GuiButton(iRoot, null);
		lButton.texture = lTexture;
		lButton.size = iSize;
		lButton.layer = Layer;
		lButton.ApplyTextureProportionalSize();

		return lButton;
	}
}
