/*
 * Shows a price as a currency icon followed by a number, both under one root on layer 5. The root,
 * icon and text must be created before the first value assignment. Setting the value rewrites the
 * text and reruns the layout, which puts the icon at the root's left edge and the text just to its
 * right. The reported width comes from that layout multiplied by the current scale.
 */
using System;
using UnityEngine;

public class GuiPriceElement
{
	private static int Layer = 5;

	private GameObject mRoot;
	private GameObject mIconGo;
	private TextMesh mTextMesh;

	/// <summary>
	/// Starts at -1, so any other starting value writes the text; a starting value of -1 leaves the
	/// text unset until textOverride is used or the value changes.
	/// </summary>
	private int mValue = -1;
	private float mWidth;
	private float mScale = 1;
	private bool mColorizedAsAvailable = true;

	public GuiPriceElement(GameObject iRoot, Resource iIcon, int iValue)
	{
		iconType = iIcon;
		mRoot = CreateRoot(iRoot);
		mIconGo = CreateIcon(mRoot, iIcon);
		mTextMesh = CreateTextMesh(mRoot);
		
		value = iValue;
		UpdateGuiPosition();
	}

	public Resource iconType { get; private set; }

	public int value
	{
		get { return mValue; }
		set
		{
			if (mValue == value)
				return;

			mValue = value;
			mTextMesh.text = value.ToString();
			UpdateGuiPosition();
		}
	}

	public float scale
	{
		get { return mScale; }
		set
		{
			if (mScale == value)
				return;

			mScale = value;
			// Only the root scale changes and the layout is not rerun; width follows by
			// multiplying the stored unscaled width.
			mRoot.transform.localScale = Vector3.one * value;
		}
	}

	public string textOverride
	{
		set
		{
			// Replaces the shown text without touching mValue, so a later assignment equal to the
			// current value is skipped and leaves the override in place.
			mTextMesh.text = value;
			UpdateGuiPosition();
		}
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

	/// <summary>
	/// Width is measured in the root's own units at layout time and then multiplied by the current
	/// scale.
	/// </summary>
	public float width { get { return mWidth * mScale; } private set { mWidth = value; } }

	public bool colorizedAsAvailable
	{
		get { return mColorizedAsAvailable; }
		set
		{
			if (value == mColorizedAsAvailable)
				return;

			mColorizedAsAvailable = value;
			
			// White when affordable, red otherwise; assigning the current value again skips the
			// write.
			if (value)
				mTextMesh.color = Color.white;
			else
				mTextMesh.color = Color.red;
		}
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

	private GameObject CreateIcon(GameObject iRoot, Resource iIcon)
	{
		GameObject icon = ResourceUtils.AssemblePlaneGOFromTexture(GetIconTexture(iIcon), ResourceUtils.MaterialType.Gui, iName: "PriceTag CurrencyIcon");

		icon.layer = Layer;
		icon.transform.parent = iRoot.transform;
		icon.transform.localPosition = new Vector3(0.255f, 0.107f, 0.009f); /* hardcoded per gui measurements */
		// Multiplies the plane's own scale, so the icon ends up at 5% of the size the plane was
		// built with.
		icon.transform.localScale *= 0.05f;

		return icon;
	}

	private GameObject CreateRoot(GameObject iRoot)
	{
		GameObject root = new GameObject() { name = "Price Element" };
		root.transform.parent = iRoot.transform;
		root.layer = Layer;

		return root;
	}

	private TextMesh CreateTextMesh(GameObject iRoot, string iFontLocation = null)
	{
		TextMesh textMesh;
		// A null or empty location falls back to the default font.
		if (string.IsNullOrEmpty(iFontLocation))
			textMesh = ResourceUtils.CreateTextMesh("Gui/Font/GOTHICB");
		else
			textMesh = ResourceUtils.CreateTextMesh(iFontLocation);

		textMesh.gameObject.layer = Layer;
		textMesh.transform.parent = iRoot.transform;

		textMesh.alignment = TextAlignment.Left;
		// The middle-left anchor makes the text's local position its left edge, which
		// UpdateGuiPosition relies on to start the number right after the icon.
		textMesh.anchor = TextAnchor.MiddleLeft;
		textMesh.transform.localScale = Vector3.one * 0.0155f; /* Same as default scale small font */

		return textMesh;
	}

	private void UpdateGuiPosition()
	{
		Bounds iconBounds = mIconGo.GetComponent<MeshRenderer>().bounds;
		Bounds textBounds = mTextMesh.GetComponent<MeshRenderer>().bounds;
		// World bounds include the root's scale; the layout below is in the root's own units.
		iconBounds.size /= mScale;
		textBounds.size /= mScale;
		float foreheadGap = 0.01f;
		float textTopGap = 0.005f;
		// Example: at scale 1, an icon 0.04 wide and text 0.1 wide give a width of 0.15. The icon
		// centre sits at 0.02, and the text starts at 0.02 + 0.02 + 0.005 = 0.045.
		float elementFullSize = iconBounds.size.x + textBounds.size.x + foreheadGap;
		width = elementFullSize;

		mIconGo.transform.localPosition = new Vector3(iconBounds.extents.x, -0.003f, -0.01f); /* moving icon y by 0.003f to align with font in the middle */
		mTextMesh.transform.localPosition = new Vector3(mIconGo.transform.localPosition.x + iconBounds.extents.x + textTopGap, mIconGo.transform.localPosition.y, mIconGo.transform.localPosition.z);
	}
}
