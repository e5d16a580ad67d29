/*
 * Draws a resource icon with a count in its lower-right corner, both under one root on layer 5.
 * The constructor builds the root, an icon plane scaled by iScale and a text mesh scaled from the
 * same factor. It then sets the count and, in alpha mode, starts fully transparent. Text placement
 * is computed once from the icon's bounds at the end of construction. Transparency drives the text
 * alpha and the icon material together.
 */
using System;
using UnityEngine;

public class GuiPriceIcon
{
	public const float DefaultScale = 0.15f;
	private const int GuiLayer = 5;
	public readonly Resource mResource;
	
	private GameObject mRoot;
	private GameObject mIconBackplate;
	private TextMeshShadow mTextMesh;
	private MeshRenderer mIconRenderer;

	private float mTransparency = 0.01f;		/* Non-zero initial value so that a first assignment of 0 is applied */
	private bool mEnable = true;
	/// <summary>
	/// Starts at -1, so the constructor's assignment writes the text for any other value.
	/// </summary>
	private int mDisplayedValue = -1;

	public GuiPriceIcon(GameObject iRoot, Resource iResource, int iValue, float iScale = DefaultScale, bool iAlphaShader = false)
	{
		mResource = iResource;
		mRoot = CreateRoot(iRoot);
		mIconBackplate = LoadIcon(mRoot, iResource, iScale, iAlphaShader, out mIconRenderer);
		mTextMesh = CreateTextMesh(mRoot, iScale);
		displayedValue = iValue;

		// An icon built with the alpha shader stays invisible until transparency is raised.
		if (iAlphaShader)
			transparency = 0;
		
		UpdateGuiPositions();
	}

	public bool enable
	{
		get { return mEnable; }
		set
		{
			if (mEnable == value)
				return;

			mEnable = value;
			// Deactivating the root hides the icon and the count together.
			mRoot.SetActive(value);
		}
	}

	public Bounds bounds
	{
		// World-space bounds of the icon plane only; the count text is not included.
		get { return mIconRenderer.bounds; }
	}

	public Vector3 position
	{
		get { return mRoot.transform.position; }
		set { mRoot.transform.position = value; }
	}

	public Vector3 localPosition
	{
		get { return mRoot.transform.localPosition; }
		set { mRoot.transform.localPosition = value; }
	}

	public int displayedValue
	{
		get { return mDisplayedValue; }
		set
		{
			if (mDisplayedValue == value)
				return;

			mDisplayedValue = value;
			mTextMesh.text = value.ToString();
		}
	}

	public bool displayedAsUnavailable
	{
		// Write-only and applied on every assignment with no change check: dark red for
		// unavailable, white otherwise.
		set
		{
			if (value)
				mTextMesh.color = new Color(0.7f, 0f, 0f);
			else
				mTextMesh.color = Color.white;
		}
	}

	public float transparency
	{
		get { return mTransparency; }
		set
		{
			// Clamped to 0..1 and compared with the stored value, so an unchanged result skips
			// both writes.
			float curTransparency = Mathf.Clamp01(value);
			
			if (mTransparency == curTransparency)
				return;

			mTransparency = curTransparency;
			mTextMesh.alpha = curTransparency;
			mIconRenderer.material.SetFloat("_Alpha", curTransparency);
		}
	}

	public Vector3 scale
	{
		get { return mRoot.transform.localScale; }
		// Replaces the root's scale outright; it multiplies with the iScale already applied to the
		// icon and text at construction.
		set { mRoot.transform.localScale = value; }
	}

	public void Destroy()
	{
		UnityEngine.Object.Destroy(mRoot);
	}

	private GameObject LoadIcon(GameObject iRoot, Resource iResource, float iScale, bool iAlphaShader, out MeshRenderer outMeshRenderer)
	{
		GameObject meshObject = ResourceUtils.AssemblePlaneGOFromTexture(GetIconTexture(iResource), iAlphaShader ? ResourceUtils.MaterialType.GuiAlpha : ResourceUtils.MaterialType.Gui, iName: "Gui Price Icon Backpalte");
		meshObject.layer = GuiLayer;
		meshObject.transform.parent = iRoot.transform;
		meshObject.transform.localPosition = Vector3.zero;
		// Multiplies the plane's own scale; with the default 0.15 the icon is 15% of its built
		// size.
		meshObject.transform.localScale *= iScale;
		
		outMeshRenderer = meshObject.GetComponent<MeshRenderer>();
		return meshObject;
	}

	private GameObject CreateRoot(GameObject iRoot)
	{
		return new GameObject("Gui Price Icon") {layer = GuiLayer, transform = {parent = iRoot.transform}};
	}

	private Texture2D GetIconTexture(Resource iIcon)
	{
		string iconTexture;

		switch (iIcon)
		{
			case Resource.Coins:
				iconTexture = "Gui/Prorotype/Icons/Icon_Potion_Whiteframe";
				break;
			case Resource.Gems:
				iconTexture = "Gui/Prorotype/Icons/Icon_Gem_Whiteframe";
				break;
			case Resource.Keys:
				iconTexture = "Gui/Prorotype/Icons/Icon_Key_Whiteframe";
				break;
			case Resource.Wood:
				iconTexture = "Gui/Prorotype/Icons/Resources/ZR2-resource-wood-t";
				break;
			case Resource.Stone:
				iconTexture = "Gui/Prorotype/Icons/Resources/ZR2-resource-stone-t";
				break;
			case Resource.Oil:
				iconTexture = "Gui/Prorotype/Icons/Resources/ZR2-resource-potion-t";
				break;
			case Resource.Cobweb:
				iconTexture = "Gui/Prorotype/Icons/Resources/ZR2-resource-cobweb-t";
				break;
			case Resource.Bone:
				iconTexture = "Gui/Prorotype/Icons/Resources/ZR2-resource-bone-t1";
				break;
			case Resource.Amber:
				iconTexture = "Gui/Prorotype/Icons/Resources/ZR2-resource-amber-t";
				break;
			case Resource.Eye:
				iconTexture = "Gui/Prorotype/Icons/Resources/ZR2-resource-eye-t";
				break;
			case Resource.Heart:
				iconTexture = "Gui/Prorotype/Icons/Resources/ZR2-resource-heart-t";
				break;
			case Resource.Brain:
				iconTexture = "Gui/Prorotype/Icons/Resources/ZR2-resource-brain-t2";
				break;
			default:
				// A resource without a case throws ArgumentOutOfRangeException.
				throw new ArgumentOutOfRangeException("iIcon", iIcon, null);
		}

		if (string.IsNullOrEmpty(iconTexture))
		{
			Debug.LogError("Price Element: Unable to get icon texture location for " + iIcon);
			return null;
		}

		Texture2D texture = ResourceUtils.LoadTexture(iconTexture);
		return texture;
	}

	private TextMeshShadow CreateTextMesh(GameObject iRoot, float iScale, string iFontLocation = null)
	{
		// Text scale is 0.1 of iScale, so the default 0.15 gives 0.015; lower-right anchoring
		// makes the count grow leftward from its position.
		TextMeshShadow textMesh = new TextMeshShadow(iFontLocation)
		{
			layer = GuiLayer,
			parent = iRoot.transform,
			alignment = TextAlignment.Right,
			anchor = TextAnchor.LowerRight,
			localScale = Vector3.one * 0.1f * iScale
		};

		return textMesh;
	}

	private void UpdateGuiPositions()
	{
		Vector2 textPosOffset = new Vector2(-0.015f, 0.013f);
		// The text's lower-right corner goes 0.015 in from the icon's right edge and 0.013 up from
		// its bottom, read from the extents of the icon bounds.
		mTextMesh.localPosition = new Vector3(bounds.extents.x + textPosOffset.x, -bounds.extents.y + textPosOffset.y, -0.05f);	/* positioning yet another z order up */
	}
}
