/*
 * Builds a two-plane button under a root object. A charges plane shows one of six textures chosen
 * by the charge count and carries an enlarged box collider, and a smaller status plane at the same
 * position switches between two textures for ready and not ready. The size, alpha, position and
 * enable setters apply to both planes together, and most of them skip work when the value is
 * unchanged. Raycast tests a ray against the charges collider only and reports no hit while the
 * button is disabled.
 */
using UnityEngine;

public class MonsterButton
{
	/// <summary>
	/// The status plane uses 0.6 of the charges plane's scale, so size 1 gives 0.3 and 0.18.
	/// </summary>
	private const float StatusToChargesTextureProportion = 0.6f;
	/// <summary>
	/// The collider is 1.3 times the box it is created with, so hits register a little beyond the
	/// visible edge of the texture.
	/// </summary>
	private const float ColliderMultiplier = 1.3f;

	private readonly int layer;

	private readonly GameObject mChargesGameObject;
	private readonly GameObject mStatusGameObject;

	private readonly Material mMaterial;

	private readonly Texture2D[] mChargesTextures;
	private readonly Texture2D[] mStateTextures;

	private readonly MeshRenderer mChargesRenderer;
	private readonly MeshRenderer mStatusRenderer;

	private readonly BoxCollider mCollider;

	private bool mReady;
	private int mCharges;
	/// <summary>
	/// mAlpha starts at 0, so the constructor's alpha = 1 gets past the guard and writes to both
	/// materials.
	/// </summary>
	private float mAlpha;
	private bool mEnabled = true;

	public Bounds bounds
	{
		get { return mChargesRenderer.bounds; }
	}

	public float size
	{
		set
		{
			// Both scales are recomputed from the value without a change check; the 0.3 base
			// matches the scale used at creation.
			mChargesGameObject.transform.localScale = Vector3.one * value * 0.3f;
			mStatusGameObject.transform.localScale = Vector3.one * value * 0.3f * StatusToChargesTextureProportion;
		}
	}

	public bool ready
	{
		set
		{
			if (value == mReady)
				return;

			mReady = value;

			// Texture index 1 is shown when ready and index 0 when not.
			mStatusRenderer.material.SetTexture("_MainTex", mReady ? mStateTextures[1] : mStateTextures[0]);
		}
	}

	public int charges
	{
		set
		{
			if (value == mCharges)
				return;

			mCharges = value;

			// Counts outside the six textures are clamped, so -2 shows texture 0 and 9 shows
			// texture 5, while mCharges keeps the raw value.
			int index = Mathf.Clamp(value, 0, mChargesTextures.Length - 1);

			mChargesRenderer.material.SetTexture("_MainTex", mChargesTextures[index]);
		}
	}

	public float alpha
	{
		get { return mAlpha; }
		set
		{
			if (mAlpha == value)
				return;

			mAlpha = value;

			mChargesRenderer.material.SetFloat("_Alpha", value);
			mStatusRenderer.material.SetFloat("_Alpha", value);
		}
	}

	public Vector3 position
	{
		get { return mChargesGameObject.transform.position; }
		set
		{
			// Both planes share one world position.
			mChargesGameObject.transform.position = value;
			mStatusGameObject.transform.position = value;
		}
	}

	public bool enable
	{
		get { return mEnabled; }
		set
		{
			if (mEnabled == value)
				return;

			mEnabled = value;
			mChargesGameObject.SetActive(value);
			mStatusGameObject.SetActive(value);
		}
	}

	public MonsterButton(GameObject iRoot, int iLayer, float iSize)
	{
		mChargesTextures = LoadTextures(out mStateTextures);
		mChargesGameObject = CreateChargesGO(iRoot, iLayer, out mMaterial, out mChargesRenderer, out mCollider);
		// Both create calls write mMaterial, so it ends up holding the status renderer's material.
		mStatusGameObject = CreateStatusGO(iRoot, iLayer, out mMaterial, out mStatusRenderer);
		// Setting size here applies the iSize scale on top of the fixed scales used during
		// creation.
		size = iSize;
		alpha = 1;
	}

	private Texture2D[] LoadTextures(out Texture2D[] outStateTextures)
	{
		outStateTextures = new Texture2D[2];

		outStateTextures[0] = Resources.Load("Gui/Prorotype/Run Gui/MonsterBtnState_0") as Texture2D;
		outStateTextures[1] = Resources.Load("Gui/Prorotype/Run Gui/MonsterBtnState_1") as Texture2D;

		return new[]
		{
			Resources.Load("Gui/Prorotype/Run Gui/MonsterBtn_0") as Texture2D,
			Resources.Load("Gui/Prorotype/Run Gui/MonsterBtn_1") as Texture2D,
			Resources.Load("Gui/Prorotype/Run Gui/MonsterBtn_2") as Texture2D,
			Resources.Load("Gui/Prorotype/Run Gui/MonsterBtn_3") as Texture2D,
			Resources.Load("Gui/Prorotype/Run Gui/MonsterBtn_4") as Texture2D,
			Resources.Load("Gui/Prorotype/Run Gui/MonsterBtn_5") as Texture2D,
		};
	}

	private GameObject CreateChargesGO(GameObject iRoot, int iLayer, out Material outMaterial, out MeshRenderer outRenderer, out BoxCollider outCollider)
	{
		// mCharges starts at 0, so charges = 0 is skipped by its guard; this starting texture is
		// what covers that case.
		GameObject lMonsterButton = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Run Gui/MonsterBtn_0", ResourceUtils.MaterialType.GuiAlpha, "Gui Monster Button Charges");
		lMonsterButton.layer = iLayer;
		lMonsterButton.transform.parent = iRoot.transform;
		lMonsterButton.transform.localScale = Vector3.one * 0.3f;

		outRenderer = lMonsterButton.GetComponent<MeshRenderer>();
		outMaterial = outRenderer.material;
		outCollider = lMonsterButton.AddComponent<BoxCollider>();
		outCollider.size *= ColliderMultiplier;

		return lMonsterButton;
	}

	private GameObject CreateStatusGO(GameObject iRoot, int iLayer, out Material outMaterial, out MeshRenderer outRenderer)
	{
		// mReady starts as false, which matches this state-0 texture until ready is first set to
		// true.
		GameObject lMonsterButton = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Run Gui/MonsterBtnState_0", ResourceUtils.MaterialType.GuiAlpha, "Gui Monster Button Status");
		lMonsterButton.layer = iLayer;
		lMonsterButton.transform.parent = iRoot.transform;
		lMonsterButton.transform.localScale = Vector3.one * 0.3f * StatusToChargesTextureProportion;

		outRenderer = lMonsterButton.GetComponent<MeshRenderer>();
		outMaterial = outRenderer.material;
		return lMonsterButton;
	}

	public bool Raycast(Ray iRay)
	{
		if (!mEnabled)
			return false;

		RaycastHit lHit;
		// Only this collider is tested, up to 100 units along the ray; the status plane has no
		// collider.
		return mCollider.Raycast(iRay, out lHit, 100);
	}
}
