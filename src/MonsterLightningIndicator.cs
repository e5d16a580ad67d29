using UnityEngine;

/// <summary>
/// A row of lightning icons, one per monster charge up to MonsterComponent.MaxCharges: the first
/// displayedCharges are full, the rest empty.
/// </summary>
public class MonsterLightningIndicator
{
	private const int Layer = 5;
	private const float IconScale = 0.075f;
	private const float IconSpacing = 0.085f;

	private readonly GameObject mRoot;
	private readonly MeshRenderer[] mIconRenderers;
	private readonly Texture2D mFullTexture;
	private readonly Texture2D mEmptyTexture;

	/// <summary>
	/// -1 never equals a charge count, so the first assignment always sets the icons.
	/// </summary>
	private int mDisplayedCharges = -1;

	public MonsterLightningIndicator(GameObject iRoot)
	{
		mRoot = new GameObject("Monster Lightning Indicator")
		{
			transform =
			{
				parent = iRoot.transform
			},
			layer = Layer
		};

		mFullTexture = ResourceUtils.LoadTexture("Gui/Prorotype/Run Gui/StatusIndicators/StatusIndicator_Lightning_Full");
		mEmptyTexture = ResourceUtils.LoadTexture("Gui/Prorotype/Run Gui/StatusIndicators/StatusIndicator_Lightning_Empty");

		// The row is centred on the root.
		mIconRenderers = new MeshRenderer[MonsterComponent.MaxCharges];
		for (int i = 0; i < mIconRenderers.Length; ++i)
		{
			GameObject lIcon = ResourceUtils.AssemblePlaneGOFromTexture(mEmptyTexture, ResourceUtils.MaterialType.GuiAlpha, "Monster Lightning Icon");
			lIcon.layer = Layer;
			lIcon.transform.parent = mRoot.transform;
			lIcon.transform.localScale *= IconScale;
			lIcon.transform.localPosition = new Vector3((i - (mIconRenderers.Length - 1) * 0.5f) * IconSpacing, 0f, 0f);
			mIconRenderers[i] = lIcon.GetComponent<MeshRenderer>();
		}

		displayedCharges = 0;
	}

	public int displayedCharges
	{
		set
		{
			if (mDisplayedCharges == value)
			{
				return;
			}
			mDisplayedCharges = value;

			for (int i = 0; i < mIconRenderers.Length; ++i)
			{
				mIconRenderers[i].material.SetTexture("_MainTex", i < value ? mFullTexture : mEmptyTexture);
			}
		}
	}

	public Vector3 localPosition
	{
		set { mRoot.transform.localPosition = value; }
	}
}
