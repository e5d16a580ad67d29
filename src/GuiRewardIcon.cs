/*
 * Builds a small reward icon under a given parent: a root object on the GUI layer holds a plane
 * whose texture is picked from the kind of NodeEffect, plus an optional Plus or Check badge. The
 * constructor does all the assembly. Afterwards the properties move, scale, show or hide the root
 * as one unit, and Destroy removes the root together with everything parented to it.
 */
using static CastleManager;
using UnityEngine;

public class GuiRewardIcon
{
	public enum Indication
	{
		None,
		Plus,
		Check
	}

	/// <summary>
	/// Size factor for the backplate. The badge uses it too, multiplied by its own factor.
	/// </summary>
	public const float DefaultScale = 0.15f;

	private NodeEffect mEffect;
	private GameObject mRoot;
	private GameObject mIconBackplate;
	private MeshRenderer mIconRenderer;
	/// <summary>
	/// Null when the icon was built with Indication.None.
	/// </summary>
	private GameObject mIndicationIcon;

	/// <summary>
	/// Mirrors the active state last set through enable. It starts true because new GameObjects are
	/// active.
	/// </summary>
	private bool mEnable = true;

	public GuiRewardIcon(GameObject iRoot, NodeEffect iEffect, Indication iIndication, float iScale = DefaultScale)
	{
		mEffect = iEffect;
		// The root must exist before LoadIcon runs, since LoadIcon parents the backplate to it.
		mRoot = CreateRoot(iRoot);
		mIconBackplate = LoadIcon(mRoot, iEffect, iScale, false, out mIconRenderer);
		// Badge scale is iScale times a per-badge factor. With the default 0.15, Plus gets 0.054
		// and Check gets 0.075 of the texture plane's own scale.
		if ((iIndication == Indication.Plus) || (iIndication == Indication.Check))
		{
			if (iIndication == Indication.Plus)
			{
				mIndicationIcon = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Castle Gui/RewardIcons/RewardIcon_Plas", ResourceUtils.MaterialType.Gui, "Gui Node");
				mIndicationIcon.transform.localScale *= iScale * 0.36f;
				mIndicationIcon.transform.localPosition = new Vector3(-0.0406f, -0.0263f, -0.0098f);
			}
			else
			{
				mIndicationIcon = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Castle Gui/RewardIcons/RewardIcon_Check", ResourceUtils.MaterialType.Gui, "Gui Node");
				mIndicationIcon.transform.localScale *= iScale * 0.5f;
				mIndicationIcon.transform.localPosition = new Vector3(-0.0885f, -0.033f, -0.0224f);
			}
			mIndicationIcon.layer = (int)Layers.GUI;
			mIndicationIcon.transform.parent = mRoot.transform;
		}
	}

	public bool enable
	{
		get
		{
			return mEnable;
		}

		set
		{
			// The early return keeps repeated assignments of the same value from touching the
			// GameObjects.
			if (mEnable == value)
			{
				return;
			}
			mEnable = value;
			mRoot.SetActive(value);
			// The badge is a child of the root, so deactivating the root already hides it. Setting
			// its own flag as well keeps its activeSelf matching enable.
			if (mIndicationIcon != null)
			{
				mIndicationIcon.SetActive(value);
			}
		}
	}

	public Bounds bounds
	{
		get
		{
			// Covers only the backplate renderer, not the badge.
			return mIconRenderer.bounds;
		}
	}

	public Vector3 position
	{
		get
		{
			return mRoot.transform.position;
		}

		set
		{
			mRoot.transform.position = value;
		}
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

	public Vector3 scale
	{
		get
		{
			return mRoot.transform.localScale;
		}

		set
		{
			mRoot.transform.localScale = value;
		}
	}

	public void Destroy()
	{
		// Destroying the root also destroys the backplate and the badge, because both are parented
		// to it.
		Object.Destroy(mRoot);
	}

	private GameObject CreateRoot(GameObject iRoot)
	{
		// The root is parented to iRoot, so localPosition and scale are relative to that parent.
		return new GameObject("Gui Reward Icon")
		{
			layer = (int)Layers.GUI,
			transform = { parent = iRoot.transform }
		};
	}

	private GameObject LoadIcon(GameObject iRoot, NodeEffect iEffect, float iScale, bool iAlphaShader, out MeshRenderer outMeshRenderer)
	{
		// iAlphaShader selects the GuiAlpha material. The constructor always passes false, so the
		// Gui material is used.
		GameObject meshObject = ResourceUtils.AssemblePlaneGOFromTexture(GetIconTexture(iEffect), (!iAlphaShader) ? ResourceUtils.MaterialType.Gui : ResourceUtils.MaterialType.GuiAlpha, "Gui Price Icon Backpalte");
		meshObject.layer = (int)Layers.GUI;
		meshObject.transform.parent = iRoot.transform;
		meshObject.transform.localPosition = Vector3.zero;
		// Scaling happens after parenting, so iScale multiplies the plane's local scale relative
		// to the root.
		meshObject.transform.localScale *= iScale;
		// The renderer is handed back so that bounds can read the backplate's extent.
		outMeshRenderer = meshObject.GetComponent<MeshRenderer>();
		return meshObject;
	}

	/// <summary>
	/// Maps the effect to a texture path. AddBoostLevel picks one of four boost icons and
	/// AddMultiplier has its own icon. Anything else falls back to the Unknown icon, including a
	/// null effect or a boost value outside the four cases.
	/// </summary>
	private Texture2D GetIconTexture(NodeEffect iEffect)
	{
		string textureLocation = string.Empty;
		if (iEffect is AddBoostLevel)
		{
			AddBoostLevel addBoostLevel = (AddBoostLevel)iEffect;
			switch (addBoostLevel.mBoost)
			{
				case AddBoostLevel.Boost.Magnet:
					textureLocation = "Gui/Prorotype/Castle Gui/RewardIcons/RewardIcon_Magnet";
					break;
				case AddBoostLevel.Boost.Enchanter:
					textureLocation = "Gui/Prorotype/Castle Gui/RewardIcons/RewardIcon_Enchanter";
					break;
				case AddBoostLevel.Boost.Shield:
					textureLocation = "Gui/Prorotype/Castle Gui/RewardIcons/RewardIcon_Shield";
					break;
				case AddBoostLevel.Boost.Score:
					textureLocation = "Gui/Prorotype/Castle Gui/RewardIcons/RewardIcon_Score";
					break;
			}
		}
		else if (iEffect is AddMultiplier)
		{
			textureLocation = "Gui/Prorotype/Castle Gui/RewardIcons/RewardIcon_Multiplier";
		}
		if (string.IsNullOrEmpty(textureLocation))
		{
			textureLocation = "Gui/Prorotype/Castle Gui/RewardIcons/RewardIcon_Unknown";
		}
		return ResourceUtils.LoadTexture(textureLocation);
	}
}
