/*
 * Builds a button from a textured backplate plus a row of icon and text elements, all parented
 * under one root object on layer 5. The constructor creates the root, then the backplate, then one
 * instance per construction element, and finally lays them out. Layout reads the backplate's
 * bounds, so the backplate must exist first. Layout spreads elements across the backplate width
 * with equal gaps and shrinks rescalable elements when they would not fit. Position, visibility
 * and destruction act through the shared root, and transparency is pushed to the backplate and
 * each element instance.
 */
using System;
using System.Linq;
using UnityEngine;

public class GuiComplexButton
{
	private const float MinSpaceWidth = 0.012f;
	private const float DefaultSize = 0.14f;
	private const int GuiLayer = 5;

	/// <summary>
	/// Fixed at construction; it picks alpha-capable materials for the elements and gates the
	/// public transparency property.
	/// </summary>
	private readonly bool mUseAlphaShader;

	private GameObject mRoot;
	private GuiButton mButton;
	/// <summary>
	/// Stays null when the constructor gets a null or empty element array, in which case no layout
	/// is done.
	/// </summary>
	private InstanceElement[] mInstanceElements;


	public GuiComplexButton(GameObject iRoot, ButtonTexture iBackpalte, params ButtonConstructionElement[] iConstructionElements)
		:this(iRoot, iBackpalte, DefaultSize, iConstructionElements)
	{ }

	public GuiComplexButton(GameObject iRoot, ButtonTexture iBackpalte, float iSize, params ButtonConstructionElement[] iConstructionElements)
		:this(iRoot, iBackpalte, iSize, false, iConstructionElements)
	{ }

	/// <summary>
	/// The two shorter overloads supply a size of 0.14 and no alpha shader; this form takes a plain
	/// array, which may be null.
	/// </summary>
	public GuiComplexButton(GameObject iRoot, ButtonTexture iBackpalte, float iSize, bool iUseAlphaShader, ButtonConstructionElement[] iConstructionElements)
	{
		mUseAlphaShader = iUseAlphaShader;

		mRoot = CreateRoot(iRoot);
		mButton = AssembleButton(mRoot, iBackpalte, iSize);

		if (iConstructionElements != null && iConstructionElements.Length > 0)
		{
			// Instances are created in array order, which is also their left-to-right order in the
			// layout.
			mInstanceElements = iConstructionElements.Select(_constElement => InstanceElement.Create(mRoot, _constElement, iUseAlphaShader)).ToArray();
			CalculateElementPositions();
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

	public Bounds bounds { get { return mButton.bounds; } }

	/// <summary>
	/// Toggling deactivates the whole root, so the backplate and every element hide together;
	/// assigning the current value again does nothing.
	/// </summary>
	private bool mEnabled = true;
	public bool enabled
	{
		get { return mEnabled; }
		set
		{
			if (mEnabled == value)
				return;

			mEnabled = value;
			mRoot.SetActive(value);
		}
	}

	private float mButtonTransparency = 1;
	private float mTransparency = 1;
	public float transparency
	{
		get
		{
			// Without the alpha shader the button reports itself fully opaque and refuses changes,
			// logging instead of throwing.
			if (!mUseAlphaShader)
				return 1;

			return mTransparency;
		}
		set
		{
			if (!mUseAlphaShader)
			{
				Debug.Log("ComplexButton: Trying to set transparency when UseAlphaShader is disabled.");
				return;
			}

			// Values are clamped to 0..1, so 1.5 is stored as 1; an unchanged result skips all
			// material writes.
			float curTransparency = Mathf.Clamp01(value);
			if (mTransparency == curTransparency)
				return;

			mTransparency = curTransparency;
			buttonTransparency = curTransparency;
			if (mInstanceElements != null)
			{
				foreach (InstanceElement el in mInstanceElements)
					el.transparency = curTransparency;
			}
		}
	}

	public bool Raycast(Ray iRay)
	{
		return mButton.Raycast(iRay);
	}

	/// <summary>
	/// Destroying the root also removes the backplate and element objects parented under it.
	/// </summary>
	public void Destroy()
	{
		UnityEngine.Object.Destroy(mRoot);
	}

	/// <summary>
	/// Tracks the backplate alpha on its own; the backplate material is loaded as GuiAlpha whatever
	/// mUseAlphaShader is set to.
	/// </summary>
	private float buttonTransparency
	{
		get { return mButtonTransparency; }
		set
		{
			float clampedValue = Mathf.Clamp01(value);
			if (mButtonTransparency == clampedValue)
				return;

			mButtonTransparency = clampedValue;
			mButton.material.SetFloat("_Alpha", clampedValue);
		}
	}

	private GameObject CreateRoot(GameObject iRoot)
	{
		// The nested initializer sets parent on the new object's existing transform rather than
		// assigning a new transform.
		return new GameObject("Gui Complex Button") {layer = GuiLayer, transform = {parent = iRoot.transform}};
	}

	/// <summary>
	/// The texture, size and proportional sizing applied here determine the bounds that
	/// CalculateElementPositions measures the button width from.
	/// </summary>
	private GuiButton AssembleButton(GameObject iRoot, ButtonTexture iTextureType, float iSize)
	{
		string textureLocation = GetButtonTexture(iTextureType);
		Texture2D texture = ResourceUtils.LoadTexture(textureLocation);

		GuiButton button = new GuiButton(iRoot);
		button.material = ResourceUtils.LoadMaterial(ResourceUtils.MaterialType.GuiAlpha);
		button.material.SetFloat("_Alpha", 1);	/* Setting default alpha */
		button.texture = texture;
		button.size = iSize;
		button.ApplyTextureProportionalSize();
		button.localPosition = Vector3.zero;

		return button;
	}

	/// <summary>
	/// Maps each backplate variant to its resource path; an enum value without a case throws
	/// ArgumentOutOfRangeException.
	/// </summary>
	private string GetButtonTexture(ButtonTexture iTextureType)
	{
		switch (iTextureType)
		{
			case ButtonTexture.Green:
				return "Gui/Prorotype/Buttons/Button_New_Green";
			case ButtonTexture.GreenWide:
				return "Gui/Prorotype/Buttons/Button_New_GreenWide";
			case ButtonTexture.GreenExtraWide:
				return "Gui/Prorotype/Buttons/Button_New_GreenExtraWide";
			case ButtonTexture.GreenExtraSuperWide:
				return "Gui/Prorotype/Buttons/Button_New_GreenExtraSuperWide";
			case ButtonTexture.Blue:
				return "Gui/Prorotype/Buttons/Button_New_Blue";
			case ButtonTexture.BlueExtraWide:
				return "Gui/Prorotype/Buttons/Button_New_BlueExtraWide";
			case ButtonTexture.OrangeWide:
				return "Gui/Prorotype/Buttons/Button_New_OrangeWide";
			case ButtonTexture.OrangeSuperWide:
				return "Gui/Prorotype/Buttons/Button_New_OrangeSuperWide";
			case ButtonTexture.Pink:
				return "Gui/Prorotype/Buttons/Button_New_Pink";
			default:
				throw new ArgumentOutOfRangeException("iTextureType", iTextureType, null);
		}
	}

	/// <summary>
	/// Lays elements out left to right across the backplate with equal gaps. If the fixed-size
	/// elements alone are wider than the button, it logs an error and returns without setting any
	/// element positions.
	/// </summary>
	private void CalculateElementPositions()
	{
		float buttonWidth = mButton.bounds.size.x;
		float allElementsWidth = mInstanceElements.Sum(_item => _item.bounds.size.x);
		// Widths are split by rescale permission so that shrinking is applied only to elements
		// that allow it.
		float unrescaledElementsWidth = mInstanceElements.Where(_item => !_item.isRescaleAllowed).Sum(_item => _item.bounds.size.x);
		float rescaledElementsWidth = mInstanceElements.Where(_item => _item.isRescaleAllowed == true).Sum(_item => _item.bounds.size.x);

		if (buttonWidth < unrescaledElementsWidth)
		{
			Debug.LogError("GuiComplexButton: Unable to assemble button; Width of unscaled elements exceeds the width of a button.");
			return;
		}

		int spaceCount = 3 + mInstanceElements.Length; /* Minimum space between elements. Left, Right and middle spaces. */
		// With two elements the minimum padding is 5 * 0.012 = 0.06.
		float totalMinSpaceWidth = spaceCount * MinSpaceWidth;
		// Example: a 1.0-wide button holding a fixed 0.3 element and a rescalable 0.9 element
		// needs 1.2, but only 0.94 is left after padding, so rescaling runs.
		bool shouldRescaleElements = buttonWidth - totalMinSpaceWidth < allElementsWidth;
		if (shouldRescaleElements)
		{
			// Never below zero, as fixed elements may leave less than the minimum padding.
			float availableSpaceAfterPadding = Math.Max(0f, buttonWidth - totalMinSpaceWidth - unrescaledElementsWidth);
			// Continuing the example, (1.0 - 0.06 - 0.3) / 0.9 ≈ 0.711. If bounds grow linearly
			// with scale, the rescalable element shrinks to 0.64 and the gaps come out at exactly
			// the 0.012 minimum. The multiplier applies to each element's current scale.
			float rescaleMult = availableSpaceAfterPadding / rescaledElementsWidth;

			foreach (InstanceElement el in mInstanceElements.Where(_item => _item.isRescaleAllowed == true))
				el.scale *= rescaleMult;

			// Widths are measured again because the scale change resized the bounds that the
			// spacing depends on.
			allElementsWidth = mInstanceElements.Sum(_item => _item.bounds.size.x);
			unrescaledElementsWidth = mInstanceElements.Where(_item => !_item.isRescaleAllowed).Sum(_item => _item.bounds.size.x); /* recalculating */
		}

		float freeSpaceWidth = buttonWidth - allElementsWidth;
		// Gaps are spread over n + 3 slots: two before the first element, one between each pair
		// and two after the last.
		float spaceBetweenElements = freeSpaceWidth / spaceCount;

		float progressPosition = -buttonWidth * 0.5f + spaceBetweenElements + spaceBetweenElements; /* From left aligned begining, we add left free space */

		/* Assigning the elements */
		foreach (InstanceElement element in mInstanceElements)
		{
			// Example: a 1.0-wide button with elements 0.3 and 0.2 gives a gap of 0.5 / 5 = 0.1
			// and a start of -0.3. The centres land at -0.15 and 0.2, and the last right edge at
			// 0.3, which leaves two gaps before the right border.
			element.adjustedLocalPosition = new Vector3(progressPosition + element.bounds.extents.x, 0, -0.01f); /* slightly in front of the button backplate */
			progressPosition += element.bounds.size.x + spaceBetweenElements; /* increasing relative position */
		}
	}

	public abstract class InstanceElement
	{
		/// <summary>
		/// Chooses the instance type from the runtime type of the description; any other
		/// ButtonConstructionElement subclass yields null.
		/// </summary>
		public static InstanceElement Create(GameObject iRoot, ButtonConstructionElement iConstructionElement, bool iUseAlphaShader = false)
		{
			if (iConstructionElement is IconElement)
				return new IconInstance(iRoot, (IconElement) iConstructionElement, iUseAlphaShader);
			if (iConstructionElement is TextElement)
				return new TextInstance(iRoot, (TextElement) iConstructionElement, iUseAlphaShader);

			return null;
		}

		public abstract Vector3 adjustedLocalPosition { set; }
		public abstract bool isRescaleAllowed { get; }
		public abstract float scale { get; set; }
		public abstract Bounds bounds { get; }
		public abstract float transparency { get; set; }
	}

	/// <summary>
	/// Scene-side counterpart of an IconElement: a textured plane whose scale is applied relative
	/// to the plane's original size.
	/// </summary>
	public class IconInstance : InstanceElement
	{
		private readonly IconElement mElement;
		private readonly bool mUseAlphaShader;
		private readonly GameObject mGameObject;
		private MeshRenderer mRenderer;
		
		private Vector3 mOriginalScale;

		private float mScale;
		private float mTransparency = 1;

		public IconInstance(GameObject iRoot, IconElement iElement, bool iUseAlphaShader = false)
		{
			mElement = iElement;
			mUseAlphaShader = iUseAlphaShader;
			
			// CreateIcon must run before the scale assignment, since it records mOriginalScale and
			// the renderer that the scale setter and bounds rely on. Because mScale starts at 0,
			// any non-zero element scale is applied here.
			mGameObject = CreateIcon(iRoot, iElement, iUseAlphaShader);
			scale = iElement.scale;
		}

		public override float transparency
		{
			get
			{
				if (!mUseAlphaShader)
					return 1;

				return mTransparency;
			}
			set
			{
				// Clamped to 0..1 and written to the icon material's _Alpha; the getter still
				// reports 1 when the alpha shader is off.
				float curTransparency = Mathf.Clamp01(value);
				if (mTransparency == curTransparency)
					return;
				
				mTransparency = curTransparency;
				mRenderer.material.SetFloat("_Alpha", curTransparency);
			}
		}

		public override Vector3 adjustedLocalPosition
		{
			// Adds GetIconAdjustment's offset, which is Vector3.zero for every icon type.
			set { mGameObject.transform.localPosition = value + GetIconAdjustment(mElement.iconType); }
		}

		private Vector3 GetIconAdjustment(IconElement.IconType iElementIconType)
		{
			switch (iElementIconType)
			{
				case IconElement.IconType.Potion:
					break;
				case IconElement.IconType.Gem:
					break;
				case IconElement.IconType.Key:
					break;
				default:
					break;
			}

			return Vector3.zero;
		}

		public override bool isRescaleAllowed
		{
			get { return mElement.allowRescale; }
		}

		public override float scale
		{
			get { return mScale; }
			set
			{
				if (value == mScale)
					return;
				
				mScale = value;
				// The value multiplies the plane's original local scale, not the current one, so
				// setting 0.5 after 2 gives half the original size rather than one times it.
				mGameObject.transform.localScale = mOriginalScale * value;
			}
		}

		public override Bounds bounds
		{
			// World-space renderer bounds, which the layout uses for widths and which follow any
			// parent scaling.
			get { return mRenderer.bounds; }
		}

		private GameObject CreateIcon(GameObject iRoot, IconElement iElement, bool iUseAlphaShader)
		{
			GameObject icon = ResourceUtils.AssemblePlaneGOFromTexture(GetIconTextureLocation(iElement.iconType), iUseAlphaShader ? ResourceUtils.MaterialType.GuiAlpha : ResourceUtils.MaterialType.Gui, iName: "Resource Icon");
			icon.layer = GuiLayer;
			icon.transform.parent = iRoot.transform;

			mRenderer = icon.GetComponent<MeshRenderer>();
			mOriginalScale = icon.transform.localScale;
			return icon;
		}

		/// <summary>
		/// An icon type without a case throws ArgumentOutOfRangeException rather than falling back
		/// to a default texture.
		/// </summary>
		private string GetIconTextureLocation(IconElement.IconType iIcon)
		{
			switch (iIcon)
			{
				case IconElement.IconType.Potion:
					return "Gui/Prorotype/Icons/Icon_Potion_Whiteframe";
				case IconElement.IconType.Gem:
					return "Gui/Prorotype/Icons/Icon_Gem_Whiteframe";
				case IconElement.IconType.Key:
					return "Gui/Prorotype/Icons/Icon_Key_Whiteframe";
				case IconElement.IconType.Movie:
					return "Gui/Prorotype/Icons/Icon_Movie";
				case IconElement.IconType.NoWiFi:
					return "Gui/Prorotype/Icons/Icon_NoWiFi";
				default:
					throw new ArgumentOutOfRangeException("iIcon", iIcon, null);
			}
		}

	}

	/// <summary>
	/// Scene-side counterpart of a TextElement, built on a shadowed text mesh that is centred on
	/// its position.
	/// </summary>
	public class TextInstance : InstanceElement
	{
		private readonly TextElement mElement;
		private readonly bool mUseAlphaShader;
		private readonly TextMeshShadow mTextMesh;
		/// <summary>
		/// A fixed upward nudge added on every placement, together with the element's own
		/// positionAdjustment.
		/// </summary>
		private readonly Vector3 mBaseAdjustment = new Vector3(0,0.005f,0);

		private float mScale;
		private float mTransparency = 1;

		public TextInstance(GameObject iRoot, TextElement iElement, bool iUseAlphaShader = false)
		{
			mElement = iElement;
			mUseAlphaShader = iUseAlphaShader;

			mTextMesh = CreateTextMesh(iRoot, iElement);
			// As with icons, the text mesh must exist before the scale setter touches it; mScale
			// starts at 0, so any non-zero scale is applied.
			scale = iElement.scale;
		}

		public override float transparency
		{
			get
			{
				if (!mUseAlphaShader)
					return 1;

				return mTransparency;
			}
			set
			{
				float curTransparency = Mathf.Clamp01(value);
				if (mTransparency == curTransparency)
					return;
				
				mTransparency = curTransparency;
				// Alpha is handed to the text mesh object rather than written to a material here.
				mTextMesh.alpha = curTransparency;
			}
		}

		public override Vector3 adjustedLocalPosition
		{
			set { mTextMesh.localPosition = value + mBaseAdjustment + mElement.positionAdjustment; }
		}

		public override bool isRescaleAllowed
		{
			get { return mElement.allowRescale; }
		}

		public override float scale
		{
			get { return mScale; }
			set
			{
				if (value == mScale)
					return;
				
				mScale = value;
				// Unlike icon scale, text scale is absolute: a value of 0.016 sets localScale to
				// (0.016, 0.016, 0.016).
				mTextMesh.localScale = Vector3.one * value;
			}
		}

		public override Bounds bounds
		{
			get { return mTextMesh.bounds; }
		}

		private TextMeshShadow CreateTextMesh(GameObject iRoot, TextElement iElement)
		{
			// Centre alignment and a middle-centre anchor put the text's middle at its local
			// position, matching the centre positions the layout assigns.
			TextMeshShadow textMesh = new TextMeshShadow("Gui/Font/GOTHICB HiRes")
			{
				layer = GuiLayer,
				parent = iRoot.transform,
				alignment = TextAlignment.Center,
				anchor = TextAnchor.MiddleCenter,
				text = iElement.text,
				color = iElement.color
			};

			return textMesh;
		}
	}
}
