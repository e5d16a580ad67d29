using UnityEngine;

/// <summary>
/// The monster charge circle of the pause screen: the monster button's charge image with its
/// readiness image on top, for display only (no collider).
/// </summary>
public class MonsterCircleIndicator
{
	private const int Layer = 5;
	private const float StatusToChargesTextureProportion = 0.6f;

	private readonly GameObject mRoot;
	private readonly MeshRenderer mChargesRenderer;
	private readonly MeshRenderer mStatusRenderer;
	private readonly Texture2D[] mChargesTextures;
	private readonly Texture2D[] mStateTextures;

	private bool mReady;
	/// <summary>
	/// -1 never equals a charge count, so the first assignment always sets the texture.
	/// </summary>
	private int mCharges = -1;

	public MonsterCircleIndicator(GameObject iRoot)
	{
		mRoot = new GameObject("Monster Circle Indicator")
		{
			transform =
			{
				parent = iRoot.transform
			},
			layer = Layer
		};

		mStateTextures = new[]
		{
			Resources.Load("Gui/Prorotype/Run Gui/MonsterBtnState_0") as Texture2D,
			Resources.Load("Gui/Prorotype/Run Gui/MonsterBtnState_1") as Texture2D,
		};
		mChargesTextures = new[]
		{
			Resources.Load("Gui/Prorotype/Run Gui/MonsterBtn_0") as Texture2D,
			Resources.Load("Gui/Prorotype/Run Gui/MonsterBtn_1") as Texture2D,
			Resources.Load("Gui/Prorotype/Run Gui/MonsterBtn_2") as Texture2D,
			Resources.Load("Gui/Prorotype/Run Gui/MonsterBtn_3") as Texture2D,
			Resources.Load("Gui/Prorotype/Run Gui/MonsterBtn_4") as Texture2D,
			Resources.Load("Gui/Prorotype/Run Gui/MonsterBtn_5") as Texture2D,
		};

		mChargesRenderer = CreatePlane(mRoot, mChargesTextures[0], "Monster Circle Charges", 0f);
		// The readiness image sits just in front of the charge image.
		mStatusRenderer = CreatePlane(mRoot, mStateTextures[0], "Monster Circle Status", -0.01f);

		size = 1f;
		charges = 0;
	}

	/// <summary>
	/// Size 1 matches the run screen's monster button.
	/// </summary>
	public float size
	{
		set
		{
			mChargesRenderer.transform.localScale = Vector3.one * value * 0.3f;
			mStatusRenderer.transform.localScale = Vector3.one * value * 0.3f * StatusToChargesTextureProportion;
		}
	}

	public bool ready
	{
		set
		{
			if (mReady == value)
			{
				return;
			}
			mReady = value;
			// Index 0 is the not-ready texture and 1 is ready.
			mStatusRenderer.material.SetTexture("_MainTex", value ? mStateTextures[1] : mStateTextures[0]);
		}
	}

	public int charges
	{
		set
		{
			if (mCharges == value)
			{
				return;
			}
			mCharges = value;
			// Clamped to the six textures, as on the monster button.
			mChargesRenderer.material.SetTexture("_MainTex", mChargesTextures[Mathf.Clamp(value, 0, mChargesTextures.Length - 1)]);
		}
	}

	public Bounds bounds
	{
		get { return mChargesRenderer.bounds; }
	}

	public Vector3 localPosition
	{
		set { mRoot.transform.localPosition = value; }
	}

	private MeshRenderer CreatePlane(GameObject iRoot, Texture2D iTexture, string iName, float iDepth)
	{
		GameObject lPlane = ResourceUtils.AssemblePlaneGOFromTexture(iTexture, ResourceUtils.MaterialType.GuiAlpha, iName);
		lPlane.layer = Layer;
		lPlane.transform.parent = iRoot.transform;
		lPlane.transform.localPosition = new Vector3(0f, 0f, iDepth);
		return lPlane.GetComponent<MeshRenderer>();
	}
}
