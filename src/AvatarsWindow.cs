/*
 * Builds and runs an avatar-selection menu with two scrolling strips of avatar icons (Player
 * characters above, Mutant characters below), a 3D preview of the selected avatar drawn by its own
 * cameras, and one action button whose label follows the avatar's ownership status. The outer
 * window passes every input ray to both sliders and the display. It keeps one selected
 * CharacterData that the sliders and the display are synced to. It lays everything out top-down in
 * UpdateGuiPositions, where each slider reports its height so the backplates and the preview area
 * can be sized around it. GetAvatarStatus is the one shared ownership rule used by icons, the
 * button and the buy handler. Icons exist only after OnEnable has called LoadAvatars, and
 * OnDisable clears the selection and frees the preview model.
 */
using System;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public class AvatarsWindow : MenuWindow
{
	/// <summary>
	/// Computed only by GetAvatarStatus, which never returns None; None is just the default field
	/// value, so the first real status an icon sees always counts as a change.
	/// </summary>
	private enum AvatarStatus
	{
		None,
		AvailableForPurchase,
		Purchased,
		Active,
		RequireCastleUpgrade,
		RequireInAppPurchase,
	}

	/// <summary>
	/// Used only by OnBuyButtonPress, to focus the required upgrade after switching to the castle
	/// state.
	/// </summary>
	private readonly CastleWindow mCastleWindow;

	/// <summary>
	/// A horizontal strip of AvatarIcons with drag scrolling and decaying inertia. sliderShift is 0
	/// when the first icon sits at the left edge and grows more negative as the strip scrolls left.
	/// UpdateSliderWidth must run after LoadAvatars before positions, shift limits and the collider
	/// mean anything.
	/// </summary>
	private class AvatarSlider
	{
		private readonly float mScale;
		private GameObject mRoot;
		private GameObject mArrowRight;
		private GameObject mArrowLeft;
		/// <summary>
		/// Both alphas start at 0.01 rather than 0, so the first assignment of 0 is not skipped by
		/// the setter's equality check and really disables the renderer.
		/// </summary>
		private float mLeftArrowAlpha = 0.01f;
		private float mRightArrowAlpha = 0.01f;
		private MeshRenderer mArrowRightRenderer;
		private MeshRenderer mArrowLeftRenderer;
		private AvatarIcon[] mIcons;
		private float mYPosition;
		private float mWidth;
		private BoxCollider mCollider;

		/// <summary>
		/// World units under the GUI camera. IconMaxSize times mScale is the slot size each icon is
		/// built with, and ArrowSizeProportion times mScale scales each arrow plane.
		/// </summary>
		private const float SpaceBetweenIcons		= 0.015f;
		private const float IconMaxSize				= 0.3f;
		private const float ArrowSizeProportion 	= 0.065f;

		private bool mSliderDrag;
		private float mSliderDragInertia;
		private Vector3 mLastDragPosition;
		private float mSliderShift;
		private float mIconSize;
		private float mMaxSliderShift;
		/// <summary>
		/// Set when every icon fits in the width; UpdateIconPositions then ignores sliderShift and
		/// centres the row with mDisabledSliderOffset.
		/// </summary>
		private bool mSliderShiftDisabled;
		private float mDisabledSliderOffset;
		private float mIconWidth;
		private float mIconHeight;


		/// <summary>
		/// Clamped to [-mMaxSliderShift, 0]. With mMaxSliderShift 0.6, setting 0.2 gives 0 and
		/// setting -0.8 gives -0.6, so dragging and inertia cannot scroll past either end.
		/// </summary>
		private float sliderShift
		{
			get
			{
				return mSliderShift;
			}
			set
			{
				mSliderShift = Mathf.Clamp(value, -mMaxSliderShift, 0.0f);
			}
		}
		/// <summary>
		/// Pushes the new size to every existing icon; an unchanged value does nothing. LoadAvatars
		/// also copies the current value onto new icons.
		/// </summary>
		private float iconSize
		{
			get
			{
				return mIconSize;
			}
			set
			{
				if (mIconSize == value)
					return;

				mIconSize = value;

				if (mIcons != null)
				{
					foreach (var icon in mIcons)
						icon.size = mIconSize;
				}
			}
		}
		/// <summary>
		/// Below 0.01 the renderer is turned off entirely; the shader's _Alpha always receives the
		/// value clamped to [0, 1].
		/// </summary>
		private float leftArrowAlpha
		{
			set
			{
				if (mLeftArrowAlpha == value)
					return;

				mLeftArrowAlpha = value;
				if (mLeftArrowAlpha < 0.01f)
				{
					mArrowLeftRenderer.enabled = false;
				}
				else
				{
					mArrowLeftRenderer.enabled = true;
				}
				mArrowLeftRenderer.material.SetFloat("_Alpha", Mathf.Clamp01(value));
			}
		}
		private float rightArrowAlpha
		{
			set
			{
				if (mRightArrowAlpha == value)
					return;

				mRightArrowAlpha = value;
				if (mRightArrowAlpha < 0.01f)
				{
					mArrowRightRenderer.enabled = false;
				}
				else
				{
					mArrowRightRenderer.enabled = true;
				}
				mArrowRightRenderer.material.SetFloat("_Alpha", value);
			}
		}

		/// <summary>
		/// Both arrows use the same texture at the same scale; only the left one is rotated, and
		/// both are placed later by UpdateSliderWidth.
		/// </summary>
		public AvatarSlider(Camera iGuiCamera, float iScale)
		{
			mScale = iScale;
			mRoot = CreateRoot(iGuiCamera.gameObject, out mCollider);

			mArrowRight = CreateSliderArrow(mRoot, iScale * ArrowSizeProportion, out mArrowRightRenderer);
			mArrowLeft = CreateSliderArrow(mRoot, iScale * ArrowSizeProportion, out mArrowLeftRenderer);

			mArrowLeft.transform.eulerAngles = new Vector3(270, 0, 0);
		}

		/// <summary>
		/// Destroys any previous icons, then builds one icon per database character of the given
		/// type, in the reverse order of the dictionary's values. Each icon is built at the slot
		/// size, which fixes its defaultIconWidth, and is then set to the current mIconSize.
		/// Positions stay unset until UpdateSliderWidth or UpdateIconPositions runs.
		/// </summary>
		public void LoadAvatars(CharacterData.CharacterType iAvatarsType)
		{
			if (mIcons != null && mIcons.Length > 0)
			{
				foreach (var icon in mIcons)
					icon.Destroy();

				mIcons = null;
			}
			float slotSize = mScale * IconMaxSize;
			var avatars = Database.Characters.mCharacterDatas.Values.Where(_character => _character.type == iAvatarsType).Reverse().ToArray();

			mIcons = new AvatarIcon[avatars.Length];

			for (int i = 0; i < avatars.Length; i++)
			{
				mIcons[i] = new AvatarIcon(mRoot, slotSize, avatars[i]);
				mIcons[i].size = mIconSize;
			}
		}

		/// <summary>
		/// The root's BoxCollider covers the whole strip once UpdateSliderWidth sizes it, and every
		/// drag and click test goes through it first.
		/// </summary>
		private GameObject CreateRoot(GameObject iRoot, out BoxCollider OutCollider)
		{
			GameObject go = new GameObject("Slider Root");
			go.layer = Layer;
			go.transform.parent = iRoot.transform;

			OutCollider = go.AddComponent<BoxCollider>();

			return go;
		}

		/// <summary>
		/// Lays out the strip across iWidth. The first icon is the measuring template: its
		/// selection is cleared and Update(100) makes the Lerp factor 800, clamped to 1, so the
		/// scale snaps to unselected size before bounds are read, and the selection is restored at
		/// the end. Example: width 1.8 and defaultIconWidth 0.3 give floor(1.8 / 0.315) = 5 icons
		/// per view, size 1.8 / 5 - 0.015 - 0.015 / 5 = 0.342, and with 8 icons mMaxSliderShift = 3
		/// × 0.357 = 1.071. Does nothing, and reports height 0, while no icons are loaded.
		/// </summary>
		public void UpdateSliderWidth(float iYBound, float iWidth, out float outSliderHight, bool OffsetUp)
		{
			outSliderHight = 0.0f;

			if (mIcons == null || mIcons.Length == 0)
				return;

			AvatarIcon icon = mIcons[0];
			bool iconPreviousSelectedState = icon.selected;
			icon.selected = false;
			icon.Update(100.0f);

			mWidth = iWidth;
			int iconNumber	= Mathf.FloorToInt(mWidth / (icon.defaultIconWidth + SpaceBetweenIcons));
			float size		= mWidth / iconNumber - SpaceBetweenIcons;

			size += -SpaceBetweenIcons / iconNumber;
			iconSize = size;

			mMaxSliderShift = (mIcons.Length - iconNumber) * (size + SpaceBetweenIcons);
			mSliderShift = 0.0f;

			outSliderHight = icon.bounds.size.y;

			// In both cases mYPosition ends up as the strip's top edge: OffsetUp treats iYBound as
			// the top, otherwise iYBound is the bottom and the icon height is added.
			if (OffsetUp)
			{
				mYPosition = iYBound;
			}
			else
			{
				mYPosition = iYBound + icon.bounds.size.y;
			}

			// Example: 3 icons of 0.342 take 3 × 0.357 = 1.071, less than 1.8, so scrolling is
			// disabled and the row is shifted right by (1.8 - 1.071) / 2 = 0.3645 to centre it.
			float widthOfAllItems = mIcons.Length * (size + SpaceBetweenIcons);
			if (Mathf.Abs(widthOfAllItems) < mWidth)
			{
				mDisabledSliderOffset = (mWidth - widthOfAllItems) * 0.5f;
				mSliderShiftDisabled = true;
			}
			else
			{
				mSliderShiftDisabled = false;
			}

			// The collider spans the full width and one icon height, centred on the strip's
			// vertical middle.
			mCollider.center = new Vector3(0.0f, mYPosition - icon.bounds.extents.y, 0.0f);
			mCollider.size = new Vector3(iWidth, icon.bounds.size.y, 0);

			Bounds arrowBounds = mArrowRightRenderer.bounds;

			float arrowYPosition = mYPosition - icon.bounds.extents.y;
			// Each arrow is inset by its own half width so its outer edge touches the strip edge;
			// arrows sit at z -0.5 and icons at z -0.2.
			mArrowRight.transform.position	= new Vector3(iWidth * 0.5f - arrowBounds.extents.x, arrowYPosition, -0.5f);
			mArrowLeft.transform.position	= new Vector3(-iWidth * 0.5f + arrowBounds.extents.x, arrowYPosition, -0.5f);

			// Spacing uses the icon's rendered size after the resize above, not the computed size
			// value.
			mIconWidth = icon.bounds.size.x;
			mIconHeight = icon.bounds.size.y;

			UpdateIconPositions();
			icon.selected = iconPreviousSelectedState;
			icon.Update(100f);
		}

		/// <summary>
		/// Inertia is a displacement per call rather than per second, applied until it falls to
		/// 0.01. It decays by Lerp toward 0 with factor iDeltaTime × 8, so at 60 fps each frame
		/// keeps about 87% of it.
		/// </summary>
		public void Update(float iDeltaTime)
		{
			if (Mathf.Abs(mSliderDragInertia) > 0.01f)
			{
				sliderShift += mSliderDragInertia;
				UpdateIconPositions();
				mSliderDragInertia = Mathf.Lerp(mSliderDragInertia, 0, iDeltaTime * 8.0f);
			}

			if (mIcons != null)
			{
				foreach (var icon in mIcons)
					icon.Update(iDeltaTime);
			}
		}

		/// <summary>
		/// Icon i is centred at -width/2 + iconWidth/2 + spacing + i × (iconWidth + spacing) +
		/// shift. Example: width 1.8, iconWidth 0.342 and shift 0 put icon 0 at x = -0.714 and icon
		/// 1 at -0.357. Needs mIcons to be loaded.
		/// </summary>
		public void UpdateIconPositions()
		{
			float leftMargin = -mWidth * 0.5f;
			float shiftValue = 0.0f;
			if (!mSliderShiftDisabled)
			{
				shiftValue = sliderShift;
			}
			else
			{
				shiftValue = mDisabledSliderOffset;
			}

			float firstIconOffset = mIconWidth * 0.5f + SpaceBetweenIcons;
			for (int i = 0; i < mIcons.Length; i++)
			{
				float iconPosition = (mIconWidth + SpaceBetweenIcons) * i;
				mIcons[i].position = new Vector3(leftMargin + firstIconOffset + iconPosition + shiftValue, mYPosition - mIconHeight * 0.5f, -0.2f);
			}

			UpdateArrowIndicators();
		}

		/// <summary>
		/// Each arrow fades in over the first 0.1 units of scroll available on its side. Example:
		/// sliderShift -0.05 gives the left arrow alpha 0.5; with mMaxSliderShift 1.071 and shift
		/// -1.0 the right arrow has 0.071 left, so alpha 0.71.
		/// </summary>
		private void UpdateArrowIndicators()
		{
			float leftArrowSliderValue = -sliderShift;
			if (leftArrowSliderValue < 0.1f)
			{
				if (leftArrowSliderValue != 0)
				{
					leftArrowAlpha = leftArrowSliderValue / 0.1f;
				}
				else
				{
					leftArrowAlpha = 0;
				}
			}
			else
			{
				leftArrowAlpha = 1.0f;
			}

			// Distance still scrollable to the right; it is 0 when the last icons are in view.
			float rightArrowSliderValue = mMaxSliderShift + sliderShift;
			if (rightArrowSliderValue < 0.1f)
			{
				if (rightArrowSliderValue != 0)
				{
					rightArrowAlpha = rightArrowSliderValue / 0.1f;
				}
				else
				{
					rightArrowAlpha = 0;
				}
			}
			else
			{
				rightArrowAlpha = 1;
			}
		}

		/// <summary>
		/// Only a press inside the strip's collider, within 10 units, starts a drag, and it cancels
		/// any inertia still running.
		/// </summary>
		public void OnInputBegan(Ray iRay)
		{
			RaycastHit hit;
			if (mCollider.Raycast(iRay, out hit, 10.0f))
			{
				mSliderDragInertia = 0.0f;
				mSliderDrag = true;
				mLastDragPosition = hit.point;
			}
			else
			{
				mSliderDrag = false;
			}
		}

		/// <summary>
		/// While the ray stays on the strip, the x difference from the last reference point moves
		/// the strip and the ray origin becomes the next reference. When a drag leaves the
		/// collider, the last x difference becomes inertia and the drag ends.
		/// </summary>
		public void OnInputDrag(Ray iRay)
		{
			RaycastHit hit;
			if (mCollider.Raycast(iRay, out hit, 10.0f))
			{
				mSliderDrag = true;

				float slideDirection = -(mLastDragPosition.x - hit.point.x);
				sliderShift += slideDirection;
				mLastDragPosition = iRay.origin;

				UpdateIconPositions();
			}
			else
			{
				if (mSliderDrag)
				{
					mSliderDrag = false;

					float slideDirection = -(mLastDragPosition.x - iRay.origin.x);
					mSliderDragInertia =  slideDirection;
				}
				else
				{
					mSliderDrag = false;
				}
			}
		}

		/// <summary>
		/// Acts only on an active drag released over the strip, turning the last movement into
		/// inertia; a release elsewhere changes nothing here.
		/// </summary>
		public void OnInputEnded(Ray iRay)
		{
			if (!mSliderDrag)
				return;

			RaycastHit hit;
			if (mCollider.Raycast(iRay, out hit, 10.0f))
			{
				mSliderDrag = false;
				float slideDirection = -(mLastDragPosition.x - hit.point.x);
				mSliderDragInertia = slideDirection;
			}
		}

		/// <summary>
		/// Tests the strip collider first, then the icons in array order, and returns the first
		/// icon hit; it returns null when nothing is hit.
		/// </summary>
		public CharacterData OnInputClick(Ray iRay)
		{
			RaycastHit hit;
			if (mCollider.Raycast(iRay, out hit, 10.0f))
			{
				foreach (var icon in mIcons)
				{
					if (icon.Raycast(iRay))
					{
						return icon.mCharacterData;
					}
				}
			}

			return null;
		}

		private GameObject CreateSliderArrow(GameObject iRoot, float iScale, out MeshRenderer outRenderer)
		{
			string textureLocation = "Gui/Prorotype/Menu Gui/AvatarSelection_SliderArrow";
			GameObject arrow = ResourceUtils.AssemblePlaneGOFromTexture(textureLocation, ResourceUtils.MaterialType.GuiAlpha, "Arrow");
			arrow.transform.parent = iRoot.transform;
			arrow.layer = Layer;
			arrow.transform.localScale *= iScale;

			outRenderer = arrow.GetComponent<MeshRenderer>();
			return arrow;
		}

		/// <summary>
		/// Marks only the icon whose CharacterData is the same reference; passing null deselects
		/// every icon.
		/// </summary>
		public void Select(CharacterData iCharacterData)
		{
			foreach (var icon in mIcons)
			{
				icon.selected = icon.mCharacterData == iCharacterData;
			}
		}

		public void OnInAppProductsListUpdated(InAppProduct[] iProducts)
		{
			if (mIcons == null)
				return;

			foreach (var icon in mIcons)
			{
				icon.OnInAppProductsListUpdated(iProducts);
			}
		}
	}

	/// <summary>
	/// One avatar tile: a background plane with a collider, plus child planes for the avatar
	/// picture, the selection frame and the price tag. Its status is recomputed on every Update, so
	/// ownership changes made elsewhere show up on the next frame.
	/// </summary>
	private class AvatarIcon
	{
		/// <summary>
		/// A selected tile grows smoothly to 1.11 times its size and shrinks back when deselected.
		/// </summary>
		private const bool EnableSizeIncreaseOnSelection = true;
		private const float SizeIncreaseOnSelectionFactor = 1.11f;

		private readonly Vector3 IconProportions = new Vector3(1.0f, 0.8922153f, 0.8922153f);
		private const string DefaultAvatarTextureLocation			= "Gui/Prorotype/Menu Gui/AvatarSelection_DefaultAvatarIcon";
		private const string SelectedFrameTextureLocation 			= "Gui/Prorotype/Menu Gui/AvatarSelection_SelectedIconRectangle_Var3";

		public readonly CharacterData mCharacterData;
		private GameObject mAvatarGO;
		private GameObject mIconGO;
		private GameObject mSelectedFrameGO;
		private MeshRenderer mRenderer;
		private MeshRenderer mIconRenderer;
		private BoxCollider mCollider;
		private bool mSelected;
		private Vector3 mSize;
		private float mSelectionScale = 1.0f;

		/// <summary>
		/// Starts at -1 so the first assignment of 0 or 1 differs by at least 0.03 and reaches the
		/// material.
		/// </summary>
		private float mIconGrayscale = -1.0f;

		private AvatarStatus mAvatarStatus;
		private GameObject mPriceTagGO;

		/// <summary>
		/// The order matters: the child objects need mAvatarGO, defaultIconWidth must be read after
		/// size sets the scale, and UpdateAvatarStatus runs last because it touches the renderer,
		/// icon material and price tag created above.
		/// </summary>
		public AvatarIcon(GameObject iRoot, float iScale, CharacterData iCharacterData)
		{
			mCharacterData = iCharacterData;
			mAvatarGO = CreateAvatarGO(iRoot, out mCollider);
			mIconGO = CreateIconGO(mAvatarGO, iCharacterData, out mIconRenderer);
			mRenderer = mAvatarGO.GetComponent<MeshRenderer>();
			mSelectedFrameGO = CreateSelectedFrame(mAvatarGO);
			mPriceTagGO = LoadPriceTag(mAvatarGO, iCharacterData);

			size = iScale;

			defaultIconWidth = bounds.size.x;

			UpdateAvatarStatus();
		}

		public Vector3 position
		{
			get
			{
				return mAvatarGO.transform.position;
			}
			set
			{
				mAvatarGO.transform.position = value;
			}
		}
		public Bounds bounds
		{
			get
			{
				return mRenderer.bounds;
			}
		}
		/// <summary>
		/// Stores the unselected scale vector and applies it at once; UpdateSize with delta 0 gives
		/// Lerp factor 0, so the current selection growth is kept.
		/// </summary>
		public float size
		{
			set
			{
				mSize = IconProportions * value;

				UpdateSize(0);
			}
		}
		public float defaultIconWidth { get; private set; }

		public bool selected
		{
			get
			{
				return mSelected;
			}
			set
			{
				if (mSelected == value)
					return;

				mSelected = value;
				mSelectedFrameGO.SetActive(value);
			}
		}

		/// <summary>
		/// The visuals are only reapplied on a real change, so repeated per-frame polling costs one
		/// comparison.
		/// </summary>
		private AvatarStatus avatarStatus
		{
			get
			{
				return mAvatarStatus;
			}
			set
			{
				if (value == mAvatarStatus)
					return;

				mAvatarStatus = value;

				OnAvatarStatusChange(value);
			}
		}
		/// <summary>
		/// Changes smaller than 0.03 are ignored; this code only ever assigns 0 or 1 to the
		/// material's _Lerp value.
		/// </summary>
		private float iconGrayscale
		{
			set
			{
				if (Math.Abs(value - mIconGrayscale) < 0.03f)
					return;

				mIconGrayscale = value;
				mIconRenderer.material.SetFloat("_Lerp", value);
			}
		}

		public void Update(float iDeltaTime)
		{
			UpdateSize(iDeltaTime);
			UpdateAvatarStatus();
		}

		/// <summary>
		/// Example at 60 fps: the factor is 0.133, so a newly selected tile grows from 1.0 to about
		/// 1.0147 in one frame and keeps closing the gap toward 1.11.
		/// </summary>
		private void UpdateSize(float iDeltaTime)
		{
			mSelectionScale = Mathf.Lerp(mSelectionScale, selected ? SizeIncreaseOnSelectionFactor : 1.0f, iDeltaTime * 8.0f);
			mAvatarGO.transform.localScale = mSize * mSelectionScale;
		}

		public void Destroy()
		{
			Object.Destroy(mAvatarGO);
		}

		/// <summary>
		/// Only InApp tiles rebuild their tag, which picks up the newly listed price. The status
		/// handler is then called directly, because the avatarStatus setter would skip an unchanged
		/// status and leave the new tag's visibility unset.
		/// </summary>
		public void OnInAppProductsListUpdated(InAppProduct[] iProducts)
		{
			if (mCharacterData.priceType != CharacterData.CharacterPriceType.InApp)
				return;

			if (mPriceTagGO != null)
				Object.Destroy(mPriceTagGO);

			mPriceTagGO = LoadPriceTag(mAvatarGO, mCharacterData);
			OnAvatarStatusChange(mAvatarStatus);
		}

		/// <summary>
		/// Hit-tests this tile's collider up to 10 units along the ray.
		/// </summary>
		public bool Raycast(Ray iRay)
		{
			RaycastHit hit;
			return mCollider.Raycast(iRay, out hit, 10.0f);
		}

		private GameObject CreateAvatarGO(GameObject iRoot, out BoxCollider outBoxCollider)
		{
			// Starts with the purchased background; SetBackgroundTexture swaps it for the texture
			// of the current status.
			GameObject go = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Menu Gui/AvatarSelection_PurchasedBackground", ResourceUtils.MaterialType.Gui, "Avatar");
			go.transform.parent = iRoot.transform;
			go.layer = Layer;
			go.transform.localScale = IconProportions;

			outBoxCollider = go.AddComponent<BoxCollider>();
			return go;
		}

		/// <summary>
		/// The frame is slightly larger than the tile and offset from it, and stays hidden until
		/// selected becomes true.
		/// </summary>
		private GameObject CreateSelectedFrame(GameObject iRoot)
		{
			GameObject go = ResourceUtils.AssemblePlaneGOFromTexture(SelectedFrameTextureLocation, ResourceUtils.MaterialType.Gui, "Selected Frame");
			go.transform.parent = iRoot.transform;
			go.layer = Layer;
			go.transform.localScale = Vector3.one * 1.01f;
			go.transform.localPosition = new Vector3(0.0f, 0.1f, 0.005f);

			go.SetActive(false);

			return go;
		}

		private GameObject CreateIconGO(GameObject iRoot, CharacterData iCharacterData, out MeshRenderer outMeshRenderer)
		{
			// Falls back to the default avatar texture when the database has no icon for this
			// character name.
			Texture2D texture = Database.Characters.GetAvatarIcon(iCharacterData.characterName);

			if (texture == null)
				texture = ResourceUtils.LoadTexture(DefaultAvatarTextureLocation);

			GameObject go = ResourceUtils.AssemblePlaneGOFromTexture(texture, ResourceUtils.MaterialType.GuiGrayScale, "Avatar Icon");
			go.transform.parent = iRoot.transform;
			go.layer = Layer;
			go.transform.localScale = Vector3.one * 1.015f;
			go.transform.localPosition = new Vector3(0.0f, 0.05f, 0.005f);

			outMeshRenderer = go.GetComponent<MeshRenderer>();
			return go;
		}

		/// <summary>
		/// Builds the tag backplate and fills it by price type. InApp shows the store price, or
		/// "Unavailable" when the store is not connected; a connected store with no matching
		/// product leaves the text empty. CastleUpgrade shows the upgrade name. Coins and Gems show
		/// the amount next to a currency icon. Other price types get only the backplate.
		/// </summary>
		private GameObject LoadPriceTag(GameObject iRoot, CharacterData iCharacterData)
		{
			GameObject go = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Menu Gui/AvatarSelection_PriceTagBackplate", ResourceUtils.MaterialType.Gui, "Avatar PriceTag");
			go.transform.parent = iRoot.transform;
			go.layer = Layer;
			go.transform.localPosition = new Vector3(0.0f, -0.05f, 0.61f);
			go.transform.localScale = new Vector3(0.9086125f, 0.2269698f, 0.2269698f);

			if (iCharacterData.priceType == CharacterData.CharacterPriceType.InApp)
			{
				TextMesh priceTagTextMesh = CreateTextMesh(go);
				priceTagTextMesh.transform.localPosition = new Vector3(0.0f, 0.1f, 0.0f);

				if (ShopManager.isInAppSystemConnected)
				{
					InAppProduct product = ShopManager.GetInAppProductForCharacter(iCharacterData.inAppAndroidName);
					if (product != null)
					{
						string priceString;
						if (!string.IsNullOrEmpty(product.currencySymbol))
						{
							priceString = product.price + product.currencySymbol;
						}
						else
						{
							priceString = product.price + product.currencyCode;
						}
						priceTagTextMesh.transform.localScale = new Vector3(0.04081792f, 0.1762758f, 0.1831436f);
						priceTagTextMesh.text = priceString;
					}
				}
				else
				{
					priceTagTextMesh.transform.localScale = new Vector3(0.03187294f, 0.1376462f, 0.1430089f);
					priceTagTextMesh.text = "Unavailable";
				}
			}
			else if (iCharacterData.priceType == CharacterData.CharacterPriceType.CastleUpgrade)
			{
				TextMesh priceTagTextMesh = CreateTextMesh(go);
				priceTagTextMesh.transform.localPosition = new Vector3(0.0f, 0.1f, 0.0f);
				priceTagTextMesh.transform.localScale = new Vector3(0.03187294f, 0.1376462f, 0.1430089f);
				priceTagTextMesh.text = iCharacterData.castleUpgradeName;
			}
			else if (iCharacterData.priceType == CharacterData.CharacterPriceType.Coins || iCharacterData.priceType == CharacterData.CharacterPriceType.Gems)
			{
				TextMesh textMesh = CreateTextMesh(go);
				textMesh.transform.localScale = new Vector3(0.04081792f, 0.1762758f, 0.1831436f);
				textMesh.anchor = TextAnchor.MiddleLeft;
				textMesh.text = iCharacterData.priceType == CharacterData.CharacterPriceType.Coins ? iCharacterData.coinPrice.ToString() : iCharacterData.gemPrice.ToString();

				// Coins use the potion icon and Gems the gem icon.
				GameObject currencyIconGO = CreateCurrencyIcon(go, iCharacterData.priceType == CharacterData.CharacterPriceType.Coins ? "Gui/Prorotype/Icons/Icon_Potion_Whiteframe" : "Gui/Prorotype/Icons/Icon_Gem_Whiteframe");
				Bounds iconBounds = currencyIconGO.GetComponent<MeshRenderer>().bounds;

				// Centres the icon-plus-text pair on the tag. Example: icon width 0.04 and text
				// width 0.06 give shift 0.104, so the icon centre goes to tag.x - 0.032 and the
				// left-anchored text starts at tag.x - 0.01.
				float shift = iconBounds.size.x + textMesh.GetComponent<MeshRenderer>().bounds.size.x + 0.004f;
				currencyIconGO.transform.position = new Vector3(iconBounds.extents.x - shift * 0.5f, -0.003f , -0.01f) + go.transform.position;
				textMesh.transform.position = new Vector3(currencyIconGO.transform.position.x + iconBounds.extents.x + 0.002f, currencyIconGO.transform.position.y, currencyIconGO.transform.position.z);
			}

			return go;
		}

		private void UpdateAvatarStatus()
		{
			avatarStatus = GetAvatarStatus(mCharacterData);
		}

		/// <summary>
		/// Not-owned statuses gray the picture out. The price tag shows only for
		/// AvailableForPurchase and RequireInAppPurchase, and is hidden for RequireCastleUpgrade.
		/// </summary>
		private void OnAvatarStatusChange(AvatarStatus iStatus)
		{
			SetBackgroundTexture(iStatus);

			bool setIconGrayscale = iStatus == AvatarStatus.AvailableForPurchase || iStatus == AvatarStatus.RequireCastleUpgrade || iStatus == AvatarStatus.RequireInAppPurchase;
			iconGrayscale = setIconGrayscale ? 1 : 0;

			mPriceTagGO.SetActive(iStatus == AvatarStatus.AvailableForPurchase || iStatus == AvatarStatus.RequireInAppPurchase);
		}

		/// <summary>
		/// An unmatched status such as None leaves the current texture; each change loads the
		/// texture through Resources.
		/// </summary>
		private void SetBackgroundTexture(AvatarStatus iStatus)
		{
			string backgroundLocation = null;
			if (iStatus == AvatarStatus.Purchased)
			{
				backgroundLocation = "Gui/Prorotype/Menu Gui/AvatarSelection_PurchasedBackground";
			}
			else if (iStatus == AvatarStatus.AvailableForPurchase || iStatus == AvatarStatus.RequireCastleUpgrade || iStatus == AvatarStatus.RequireInAppPurchase)
			{
				backgroundLocation = "Gui/Prorotype/Menu Gui/AvatarSelection_NotPurchasedBackground";
			}
			else if (iStatus == AvatarStatus.Active)
			{
				backgroundLocation = "Gui/Prorotype/Menu Gui/AvatarSelection_ActiveBackground";
			}

			if (string.IsNullOrEmpty(backgroundLocation))
				return;

			Texture2D texture = Resources.Load<Texture2D>(backgroundLocation);
			mRenderer.material.SetTexture("_MainTex", texture);
		}

		/// <summary>
		/// Text is parented to the tag, so it moves and scales with the tile.
		/// </summary>
		private TextMesh CreateTextMesh(GameObject iRoot)
		{
			TextMesh textMesh = ResourceUtils.CreateTextMesh("Gui/Font/GOTHICB");
			textMesh.name = "PriceTag Text";
			textMesh.gameObject.layer = Layer;
			textMesh.transform.parent = iRoot.transform;

			return textMesh;
		}

		private GameObject CreateCurrencyIcon(GameObject iRoot, string iTextureLocation)
		{
			GameObject go = ResourceUtils.AssemblePlaneGOFromTexture(iTextureLocation, ResourceUtils.MaterialType.Gui, "PriceTag CurrencyIcon");
			go.layer = Layer;
			go.transform.parent = iRoot.transform;
			go.transform.localScale *= 0.15f;
			return go;
		}
	}

	/// <summary>
	/// Shows the selected avatar as a 3D model together with its name, description and one action
	/// button. The model is drawn by an orthographic camera placed 1000 units below the origin that
	/// renders only Layer. The text is drawn by a second camera that renders only layer 9 and has
	/// the higher depth.
	/// </summary>
	private class AvatarDisplay
	{
		private enum ButtonMode
		{
			None, Buy, Activate, Run, Castle, RequireConnection, InApp,
		}

		private readonly Vector3 AvatarCameraWorldSpacePosition = new Vector3(0.0f, -1000.0f, 0.0f);
		private readonly Vector3 AvatarViewportSpacePosition = new Vector3(0.3f, 0.5f, 0.0f);
		private readonly Vector3 AvatarCameraSpaceRotation = new Vector3(0.0f, 65.0f, 0.0f);
		private readonly int GuiLayer							= 9;
		private readonly float CharacterScaleFactor 	= 0.75f;
		private readonly float MonsterScaleFactor 		= 0.85f;
		private GameObject mRoot;
		private Camera mAvatarCamera;
		private Camera mGuiCamera;
		private CharacterAvatar mLoadedAvatar;
		private float mUpperViewportYBound;
		private float mLowerViewportYBound;
		private GuiComplexButton mActionButton;
		private TextMesh mDescriptionTM;
		private TextMesh mNameTM;
		/// <summary>
		/// Starts as None, so the first SetButtonMode call always creates a button.
		/// </summary>
		private ButtonMode mButtonMode;
		private CharacterData mActiveCharacterData;

		/// <summary>
		/// Both cameras must exist before CreateTextMesh, which parents every text mesh to
		/// mGuiCamera.
		/// </summary>
		public AvatarDisplay(Camera iGuiCamera, float iScale)
		{
			mRoot = CreateRoot(iGuiCamera.gameObject);
			mAvatarCamera = CreateAvatarCamera(mRoot);
			mGuiCamera = CreateGuCamera(mRoot);

			mDescriptionTM = CreateTextMesh();
			mDescriptionTM.anchor = TextAnchor.UpperCenter;
			mDescriptionTM.alignment = TextAlignment.Center;
			mDescriptionTM.transform.localScale = Vector3.one * 0.016f;
			mDescriptionTM.color = new Color32(236, 215, 103, 255);

			mNameTM = CreateTextMesh();
			mNameTM.anchor = TextAnchor.UpperCenter;
			mNameTM.alignment = TextAlignment.Center;
			mNameTM.transform.localScale = Vector3.one * 0.022f;
		}

		/// <summary>
		/// The action button is destroyed and rebuilt only when the mode actually changes.
		/// </summary>
		private ButtonMode buttonMode
		{
			get
			{
				return mButtonMode;
			}
			set
			{
				if (mButtonMode == value)
					return;

				mButtonMode = value;
				OnButtonModeChange(value);
			}
		}

		private TextMesh CreateTextMesh(string iFountLocation = null)
		{
			TextMesh textMesh;

			if (string.IsNullOrEmpty(iFountLocation))
			{
				textMesh = ResourceUtils.CreateTextMesh("Gui/Font/GOTHICB");
			}
			else
			{
				textMesh = ResourceUtils.CreateTextMesh(iFountLocation);
			}
			textMesh.gameObject.layer = GuiLayer;
			textMesh.transform.parent = mGuiCamera.transform;

			return textMesh;
		}

		public void Update(float iDeltaTime)
		{
		}

		private GameObject CreateRoot(GameObject iRoot)
		{
			return new GameObject("Avatar Display Root") {layer = Layer, transform = { parent = iRoot.transform }};
		}

		/// <summary>
		/// Clears to transparent black so only the model covers the window behind it; the negative
		/// near clip keeps geometry slightly behind the camera's position in view.
		/// </summary>
		protected Camera CreateAvatarCamera(GameObject iRoot)
		{
			GameObject go = new GameObject() { name = "Avatar Display Camera" };
			Camera camera = go.AddComponent<Camera>();
			go.transform.parent = iRoot.transform;
			go.transform.position = AvatarCameraWorldSpacePosition;

			camera.clearFlags = CameraClearFlags.SolidColor;
			camera.backgroundColor = new Color(0, 0, 0, 0);
			camera.orthographic = true;
			camera.orthographicSize = 1.0f;
			camera.cullingMask = 1 << Layer;
			camera.eventMask = 0;
			camera.farClipPlane = 10;
			camera.nearClipPlane = -10.01f;
			camera.depth = 2.0f;

			return camera;
		}

		protected Camera CreateGuCamera(GameObject iRoot)
		{
			GameObject go = new GameObject() { name = "Avatar Display Gui Camera" };
			Camera camera = go.AddComponent<Camera>();
			go.transform.parent = iRoot.transform;

			camera.clearFlags = CameraClearFlags.SolidColor;
			camera.backgroundColor = new Color(0, 0, 0, 0);
			camera.orthographic = true;
			camera.cullingMask = 1 << GuiLayer;
			camera.eventMask = 0;

			camera.orthographicSize = 1.0f;
			camera.farClipPlane = 1.0f;
			camera.nearClipPlane = -1.0f;
			camera.depth = 3.0f;

			return camera;
		}

		/// <summary>
		/// The button mode is refreshed on every call, so a status change after a purchase updates
		/// the button even for the same avatar. The model and texts are rebuilt only for a
		/// different character, or when no model is loaded. Null is ignored.
		/// </summary>
		public void Display(CharacterData iCharacterData)
		{
			if (iCharacterData == null)
				return;

			mActiveCharacterData = iCharacterData;
			SetButtonMode(GetAvatarStatus(iCharacterData));

			if (mLoadedAvatar != null && mLoadedAvatar.mData == iCharacterData)
				return;

			Clean();

			mLoadedAvatar = LoadAvatar(iCharacterData.characterName);
			AdjustAvatarSize(mLoadedAvatar, mUpperViewportYBound, mLowerViewportYBound);

			mDescriptionTM.text = iCharacterData.shopDescription;
			mNameTM.text = iCharacterData.shopName;
		}

		/// <summary>
		/// Stores the vertical bounds for later Display calls. The button is anchored to the
		/// bottom-right corner above iLowerYBound, the name hangs 0.17 below iUpperYBound, and the
		/// description sits 0.1 below the name; both texts share the button's x shifted left by
		/// 0.05. The texts are placed only while a button exists.
		/// </summary>
		public void UpdateGuiPositions(float iUpperYBound, float iLowerYBound, bool iAdjustAvatar = true)
		{
			mUpperViewportYBound = iUpperYBound;
			mLowerViewportYBound = iLowerYBound;

			if (iAdjustAvatar)
			{
				AdjustAvatarSize(mLoadedAvatar, mUpperViewportYBound, mLowerViewportYBound);
			}

			// Action Button
			Vector3 rightBottomScreenCorner = mGuiCamera.ViewportToWorldPoint(new Vector3(1, 0, 0));
			Vector2 buttonMargin = new Vector2(0.05f, 0.045f);
			if (mActionButton != null)
			{
				mActionButton.position = new Vector3(rightBottomScreenCorner.x - mActionButton.bounds.extents.x - buttonMargin.x, iLowerYBound + mActionButton.bounds.extents.y + buttonMargin.y, -0.1f);

				// Name
				Vector2 nameMargin = new Vector2(-0.05f, 0.17f);
				mNameTM.transform.position = new Vector3(mActionButton.position.x + nameMargin.x, iUpperYBound - nameMargin.y, 0.01f);

				// Description
				Vector2 descriptionMargin = new Vector2(-0.05f, 0.1f);
				mDescriptionTM.transform.position = new Vector3(mActionButton.position.x + nameMargin.x, mNameTM.transform.position.y - descriptionMargin.y, 0.01f);
			}
		}

		public void Clean()
		{
			if (mLoadedAvatar != null)
			{
				mLoadedAvatar.Destroy();
				mLoadedAvatar = null;
			}
		}

		/// <summary>
		/// Returns null after logging when the database has no avatar. Otherwise the model goes
		/// under the avatar camera, with Layer set on it and its direct children only. It is put in
		/// the Run animation and the animator is advanced one second, so the pose shown and
		/// measured is from that animation.
		/// </summary>
		private CharacterAvatar LoadAvatar(string iName)
		{
			CharacterAvatar avatarPrefab = Database.Characters.GetAvatar(iName);
			if (avatarPrefab == null)
			{
				Debug.LogError("Unable to load Avatar for character " + iName);
				return null;
			}

			avatarPrefab.transform.parent = mAvatarCamera.transform;
			avatarPrefab.transform.localEulerAngles = AvatarCameraSpaceRotation;
			avatarPrefab.layer = Layer;
			foreach (Transform child in avatarPrefab.transform)
			{
				child.gameObject.layer = Layer;
			}
			avatarPrefab.animator.Play("Run");
			avatarPrefab.animator.Update(1.0f);
			return avatarPrefab;
		}

		/// <summary>
		/// Resets the scale first, to the shop override or 1, so the measurement starts from a
		/// known scale. It then places the model at viewport (0.3, 0.5), measures the vertical span
		/// of its transform pivots, and scales it to fill the gap between the bounds. Example: a
		/// span of 2.0 and space of 1.2 give 0.6, so a Player ends at 0.45 and any other type at
		/// 0.51. Because the final scale replaces the override, a larger override makes the
		/// measured span larger and the final scale smaller.
		/// </summary>
		private void AdjustAvatarSize(CharacterAvatar iAvatar, float iUpperYBound, float iLowerYBound)
		{
			if (iAvatar == null)
				return;

			if (iAvatar.mData.shopSizeMode == CharacterData.ShopSize.Override)
				iAvatar.scale = iAvatar.mData.shopSizeOverride;
			else
				iAvatar.scale = 1.0f;

			iAvatar.transform.position = mAvatarCamera.ViewportToWorldPoint(AvatarViewportSpacePosition);

			float highestYPoint = float.NegativeInfinity;
			float lowestYPoint = float.PositiveInfinity;
			ScanTransformHierarchy(iAvatar.transform, ref highestYPoint, ref lowestYPoint);

			// Both points move by the same amount, so the span computed below is unchanged.
			highestYPoint -= AvatarCameraWorldSpacePosition.y;
			lowestYPoint -= AvatarCameraWorldSpacePosition.y;
			float avatarSize = Mathf.Abs(highestYPoint - lowestYPoint);
			float requiredSpace = Mathf.Abs( iUpperYBound - iLowerYBound );
			float newScale =  requiredSpace / avatarSize;

			iAvatar.transform.position += new Vector3(0, iLowerYBound + 0.05f, 0);

			float rescaleFactor;
			if (iAvatar.mData.type == CharacterData.CharacterType.Player)
			{
				rescaleFactor = CharacterScaleFactor;
			}
			else
			{
				rescaleFactor = MonsterScaleFactor;
			}
			iAvatar.scale = newScale * rescaleFactor;
		}

		/// <summary>
		/// Walks every descendant recursively and records transform positions only, not renderer
		/// bounds.
		/// </summary>
		private void ScanTransformHierarchy(Transform iTransform, ref float iHighestPoint, ref float iLowestPoint)
		{
			if (iTransform.position.y > iHighestPoint)
				iHighestPoint = iTransform.position.y;

			if (iTransform.position.y < iLowestPoint)
				iLowestPoint = iTransform.position.y;

			foreach (Transform child in iTransform)
			{
				ScanTransformHierarchy(child, ref iHighestPoint, ref iLowestPoint);
			}
		}

		/// <summary>
		/// AvatarStatus.None matches no branch and leaves the mode as it is; RequireInAppPurchase
		/// becomes InApp or RequireConnection depending on whether the store is connected.
		/// </summary>
		private void SetButtonMode(AvatarStatus iAvatarStatus)
		{
			if (iAvatarStatus == AvatarStatus.Active)
			{
				buttonMode = ButtonMode.Run;
			}
			else if (iAvatarStatus == AvatarStatus.AvailableForPurchase)
			{
				buttonMode = ButtonMode.Buy;
			}
			else if (iAvatarStatus == AvatarStatus.RequireCastleUpgrade)
			{
				buttonMode = ButtonMode.Castle;
			}
			else if (iAvatarStatus == AvatarStatus.Purchased)
			{
				buttonMode = ButtonMode.Activate;
			}
			else if (iAvatarStatus == AvatarStatus.RequireInAppPurchase)
			{
				if (ShopManager.isInAppSystemConnected)
				{
					buttonMode = ButtonMode.InApp;
				}
				else
				{
					buttonMode = ButtonMode.RequireConnection;
				}
			}
		}

		/// <summary>
		/// Destroys the old button and builds the new one; the InApp label is the price at creation
		/// time, or UNAVAILABLE without a product. None leaves no button. The re-layout passes
		/// false so the avatar is not rescaled.
		/// </summary>
		private void OnButtonModeChange(ButtonMode iValue)
		{
			if (mActionButton != null)
			{
				mActionButton.Destroy();
				mActionButton = null;
			}

			if (iValue == ButtonMode.Run)
			{
				mActionButton = new GuiComplexButton(mRoot, ButtonTexture.GreenWide, new TextElement(TextManager.GetText("Button_RUN")));
			}
			else if (iValue == ButtonMode.Buy)
			{
				mActionButton = new GuiComplexButton(mRoot, ButtonTexture.GreenWide, new TextElement(TextManager.GetText("Button_BUY")));
			}
			else if (iValue == ButtonMode.Activate)
			{
				mActionButton = new GuiComplexButton(mRoot, ButtonTexture.GreenWide, new TextElement(TextManager.GetText("Button_SELECT")));
			}
			else if (iValue == ButtonMode.Castle)
			{
				mActionButton = new GuiComplexButton(mRoot, ButtonTexture.OrangeWide, new TextElement(TextManager.GetText("Button_CASTLE")));
			}
			else if (iValue == ButtonMode.InApp)
			{
				InAppProduct product = ShopManager.GetInAppProductForCharacter(mActiveCharacterData.inAppAndroidName);
				if (product != null)
				{
					string priceString;
					if (!string.IsNullOrEmpty(product.currencySymbol))
					{
						priceString = product.price + product.currencySymbol;
					}
					else
					{
						priceString = product.price + product.currencyCode;
					}
					mActionButton = new GuiComplexButton(mRoot, ButtonTexture.OrangeWide, new TextElement(priceString));
				}
				else
				{
					mActionButton = new GuiComplexButton(mRoot, ButtonTexture.OrangeWide, new TextElement(TextManager.GetText("Button_UNAVAILABLE")));
				}
			}
			else if (iValue == ButtonMode.RequireConnection)
			{
				mActionButton = new GuiComplexButton(mRoot, ButtonTexture.OrangeWide, new IconElement(IconElement.IconType.NoWiFi) { scale = 0.13f });
			}

			UpdateGuiPositions(mUpperViewportYBound, mLowerViewportYBound, false);
		}

		/// <summary>
		/// Assumes a button exists, which holds once Display has set a mode.
		/// </summary>
		public bool RaycastBuyButton(Ray iRay)
		{
			return mActionButton.Raycast(iRay);
		}

		/// <summary>
		/// Only InApp avatars can change mode when the store list updates.
		/// </summary>
		public void OnInAppProductsListUpdated(InAppProduct[] iProducts)
		{
			if (mActiveCharacterData.priceType != CharacterData.CharacterPriceType.InApp)
				return;

			SetButtonMode(GetAvatarStatus(mActiveCharacterData));
		}
	}

	/// <summary>
	/// The order of checks decides the result. First, the active avatar for its type gives Active:
	/// Player is compared with activeCharacterAvatar and every other type with activeMonsterAvatar.
	/// Then Free, a built castle upgrade, or ShopManager.GetAvatarPurchased returning true give
	/// Purchased. A remaining CastleUpgrade gives RequireCastleUpgrade and InApp gives
	/// RequireInAppPurchase. Anything else, such as Coins or Gems, gives AvailableForPurchase. For
	/// example, an InApp avatar that GetAvatarPurchased reports is Purchased, because that check
	/// comes first.
	/// </summary>
	private static AvatarStatus GetAvatarStatus(CharacterData iCharacterData)
	{
		if (iCharacterData.type == CharacterData.CharacterType.Player)
		{
			if (ProfileManager.profile.activeCharacterAvatar.Equals(iCharacterData.characterName))
				return AvatarStatus.Active;
		}
		else{
			if (ProfileManager.profile.activeMonsterAvatar.Equals(iCharacterData.characterName))
				return AvatarStatus.Active;

		}

		if (iCharacterData.priceType == CharacterData.CharacterPriceType.Free)
			return AvatarStatus.Purchased;

		if (iCharacterData.priceType == CharacterData.CharacterPriceType.CastleUpgrade && CastleManager.GetCastleUpgradeBuilt(iCharacterData.castleUpgradeName))
			return AvatarStatus.Purchased;

		if (ShopManager.GetAvatarPurchased(iCharacterData.characterName))
			return AvatarStatus.Purchased;

		if (iCharacterData.priceType == CharacterData.CharacterPriceType.CastleUpgrade)
			return AvatarStatus.RequireCastleUpgrade;

		if (iCharacterData.priceType == CharacterData.CharacterPriceType.InApp)
			return AvatarStatus.RequireInAppPurchase;

		return AvatarStatus.AvailableForPurchase;
	}
	private AvatarSlider mCharacterSlider;
	private AvatarSlider mMonsterSlider;
	private AvatarDisplay mAvatarDisplay;
	private CharacterData mSelectedCharacterData;
	private GameObject mUpperMenuBackplate;
	private GameObject mMiddleMenuBackplate;
	private GameObject mLowerMenuBackplate;
	private GameObject mUpperMenuTextBackplate;
	private GameObject mLowerMenuTextBackplate;
	private TextMeshShadow mLowerMenuTextTM;
	private TextMeshShadow mUpperMenuTextTM;
	private MenuResourceIndicator mResourceIndicator;
	/// <summary>
	/// Stays 1 in the shown code; it multiplies the backplate, text, slider and display scales.
	/// </summary>
	private float mScale = 1.0f;

	/// <summary>
	/// The camera comes first because every element is parented to it. The resource indicator's
	/// action returns to the Main state, and the window listens for store product updates. The
	/// final UpdateGuiPositions runs before any icons are loaded, so both sliders report height 0
	/// until the next layout.
	/// </summary>
	public AvatarsWindow(GameObject iRoot, Action<MainMenuGui.State> iStateSwitch, CastleWindow iCastleWindow, MainMenuGui iMainMenuGui) : base(iStateSwitch, iMainMenuGui)
	{
		// Must use input positions relative to this camera to determine if the input resides over this menu or any of its children
		mCastleWindow = iCastleWindow;
		mGuiCamera = CreateCamera(iRoot, "Avatars Window");
		ShopManager.InAppProductsListUpdated += OnInAppProductsListUpdated;
		mResourceIndicator = new MenuResourceIndicator (mGuiCamera, delegate { iStateSwitch(MainMenuGui.State.Main); } );

		mUpperMenuBackplate = AssamblePlaneGameObject(mGuiCamera, mScale, "Gui/Prorotype/Menu Gui/AvatarSelectionOpaqueBackground", "Upper Menu Backplate", ResourceUtils.MaterialType.Gui);
		mLowerMenuBackplate = AssamblePlaneGameObject(mGuiCamera, mScale, "Gui/Prorotype/Menu Gui/AvatarSelectionOpaqueBackground", "Lower Menu Backplate", ResourceUtils.MaterialType.Gui);
		mMiddleMenuBackplate = AssamblePlaneGameObject(mGuiCamera, mScale, "Gui/Prorotype/EndGame Gui/Menu Backplate", "Middle Menu Backplate", ResourceUtils.MaterialType.Gui);

		mUpperMenuTextBackplate = AssamblePlaneGameObject(mGuiCamera, mScale * 0.1f, "Gui/Prorotype/Shop Gui/GroupHeaderBackplate");
		mLowerMenuTextBackplate = AssamblePlaneGameObject(mGuiCamera, mScale * 0.1f, "Gui/Prorotype/Shop Gui/GroupHeaderBackplate");

		mUpperMenuTextTM = new TextMeshShadow();
		mUpperMenuTextTM.layer = Layer;
		mUpperMenuTextTM.parent = mGuiCamera.transform;
		mUpperMenuTextTM.anchor = TextAnchor.MiddleCenter;
		mUpperMenuTextTM.localScale = new Vector3(0.016f, 0.016f, 0.016f) * mScale;
		mUpperMenuTextTM.text = TextManager.GetText("CHOOSE_ZOMBIE");

		mLowerMenuTextTM = new TextMeshShadow();
		mLowerMenuTextTM.layer = Layer;
		mLowerMenuTextTM.parent = mGuiCamera.transform;
		mLowerMenuTextTM.anchor = TextAnchor.MiddleCenter;
		mLowerMenuTextTM.localScale = new Vector3(0.016f, 0.016f, 0.016f) * mScale;
		mLowerMenuTextTM.text = TextManager.GetText("CHOOSE_MUTATION");


		mCharacterSlider = new AvatarSlider(mGuiCamera, mScale);
		mMonsterSlider = new AvatarSlider(mGuiCamera, mScale);
		mAvatarDisplay = new AvatarDisplay(mGuiCamera, mScale);

		UpdateGuiPositions();
	}
	/// <summary>
	/// Keeps both sliders and the display in sync; assigning the same reference does nothing. Null
	/// deselects every icon, but the display ignores null, so the old model stays until Clean.
	/// </summary>
	private CharacterData selectedCharacterData
	{
		get
		{
			return mSelectedCharacterData;
		}
		set
		{
			if (mSelectedCharacterData == value)
				return;

			mSelectedCharacterData = value;
			mCharacterSlider.Select(mSelectedCharacterData);
			mMonsterSlider.Select(mSelectedCharacterData);
			mAvatarDisplay.Display(mSelectedCharacterData);
		}
	}

	#region Life Cycle

	/// <summary>
	/// The display's Update is empty; the resource indicator is always given delta 0.
	/// </summary>
	public override void Update (float iDeltaTime)
	{
		mResourceIndicator.Update(0.0f);
		mCharacterSlider.Update(iDeltaTime);
		mMonsterSlider.Update(iDeltaTime);
		mAvatarDisplay.Update(iDeltaTime);
	}

	/// <summary>
	/// Lays the screen out top-down. topScreenCorner is viewport (0, 1), so its x is the left edge
	/// and twice its absolute value is the screen width. Upper region: text backplate, then
	/// character slider. Lower region: monster slider resting defaultMargin above the bottom, then
	/// its text backplate. The middle backplate fills the rest, and the preview is fitted between
	/// the upper and lower backplates.
	/// </summary>
	public override void UpdateGuiPositions ()
	{
		float defaultMargin = 0.1f * mScale;

		// Menu Indicator
		mResourceIndicator.UpdateGuiPositions(0.0f);

		// Upper Menu Backplate
		Vector3 topScreenCorner = mGuiCamera.ViewportToWorldPoint(new Vector3(0, 1, 0));
		float upperMenuYBound = (topScreenCorner.y - mResourceIndicator.iconBoundY);

		// Upper Text mGroupTag
		float upperMenuTextBackplateMargin = 0.0f;
		Bounds upperMenuTextBackplateBounds = mUpperMenuTextBackplate.GetComponent<MeshRenderer>().bounds;
		// top - upperMenuYBound reduces to iconBoundY, so the backplate's top edge touches the
		// bottom of the resource indicator.
		mUpperMenuTextBackplate.transform.position = new Vector3(0, topScreenCorner.y - upperMenuYBound - upperMenuTextBackplateBounds.extents.y - (upperMenuTextBackplateMargin), -0.01f);
		Vector3 upperMenuTextBackplateScale = mUpperMenuTextBackplate.transform.localScale;
		mUpperMenuTextBackplate.transform.localScale = new Vector3(Mathf.Abs(topScreenCorner.x * 2.0f), upperMenuTextBackplateScale.y, upperMenuTextBackplateScale.z);
		mUpperMenuTextTM.position = mUpperMenuTextBackplate.transform.position + new Vector3(0, 0, -0.02f);

		float upperTextMeshPosition = mUpperMenuTextBackplate.transform.position.y - upperMenuTextBackplateBounds.extents.y;

		float upperMenuGlobalBackplateMargin = 0.01f * -1;
		float sliderHeight;
		// The negative margin puts the character strip's top edge 0.01 below the text backplate.
		mCharacterSlider.UpdateSliderWidth(upperTextMeshPosition + upperMenuGlobalBackplateMargin, Mathf.Abs(topScreenCorner.x * 2.0f), out sliderHeight, true);

		// Lower Slider
		float lowerMenuGlobalBackplateMargin = 0.02f;
		float lowerSliderHeight;
		mMonsterSlider.UpdateSliderWidth(-topScreenCorner.y + defaultMargin, Mathf.Abs(topScreenCorner.x * 2.0f), out lowerSliderHeight, false);

		// Lower Text mGroupTag
		float lowerMenuTextBackplateMargin = 0.0f;

		Bounds lowerMenuDescriptionBackplateBounds = mLowerMenuTextBackplate.GetComponent<MeshRenderer>().bounds;
		mLowerMenuTextBackplate.transform.position = new Vector3(0, -topScreenCorner.y + lowerSliderHeight + defaultMargin + lowerMenuDescriptionBackplateBounds.extents.y + lowerMenuGlobalBackplateMargin + lowerMenuTextBackplateMargin, -0.01f);
		Vector3 lowerMenuDescriptionBackplateScale = mLowerMenuTextBackplate.transform.localScale;
		mLowerMenuTextBackplate.transform.localScale = new Vector3(Mathf.Abs(topScreenCorner.x * 2.0f), lowerMenuDescriptionBackplateScale.y, lowerMenuDescriptionBackplateScale.z);
		mLowerMenuTextTM.position = mLowerMenuTextBackplate.transform.position + new Vector3(0, 0, -0.02f);
		float lowerMenuTextBackplateHeight = lowerMenuDescriptionBackplateBounds.size.y;

		// Avatar Backplate
		float upperMenuHeight = topScreenCorner.y - upperTextMeshPosition + sliderHeight - upperMenuGlobalBackplateMargin;
		mUpperMenuBackplate.transform.position = new Vector3(0.0f, topScreenCorner.y - upperMenuHeight * 0.5f, 0.0f);
		mUpperMenuBackplate.transform.localScale = new Vector3(topScreenCorner.x * 2.0f, 0.0f, upperMenuHeight);

		// Monster Backplate
		float lowerMenuHeight = lowerSliderHeight + defaultMargin + lowerMenuTextBackplateHeight + lowerMenuTextBackplateMargin + lowerMenuGlobalBackplateMargin ;
		mLowerMenuBackplate.transform.position = new Vector3(0.0f, -topScreenCorner.y + lowerMenuHeight * 0.5f, 0.0f);
		mLowerMenuBackplate.transform.localScale = new Vector3(topScreenCorner.x * 2.0f, 0.0f, lowerMenuHeight);

		// Middle Backplate
		float middleMenuBackplateHeight = upperMenuHeight - lowerMenuHeight;
		mMiddleMenuBackplate.transform.position = new Vector3(0.0f, -middleMenuBackplateHeight * 0.5f, 0.0f);
		mMiddleMenuBackplate.transform.localScale = new Vector3(topScreenCorner.x * 2.0f, 0.0f, topScreenCorner.y * 2.0f - upperMenuHeight - lowerMenuHeight);

		// Avatar Display
		float avatarDisplayUpperBounds = mUpperMenuBackplate.GetComponent<MeshRenderer>().bounds.min.y;
		float avatarDisplayLowerBounds = mLowerMenuBackplate.GetComponent<MeshRenderer>().bounds.max.y;
		mAvatarDisplay.UpdateGuiPositions(avatarDisplayUpperBounds, avatarDisplayLowerBounds);
	}

	#endregion

	/// <summary>
	/// Both sliders are tested; if both report a hit, the monster slider's result wins because it
	/// is assigned last. The buy button is tested on every click.
	/// </summary>
	protected override void OnInputClick(Ray iRay)
	{
		mResourceIndicator.OnInputRelease(iRay);
		CharacterData characterData = mCharacterSlider.OnInputClick(iRay);
		if (characterData != null)
		{
			selectedCharacterData = characterData;
		}

		characterData = mMonsterSlider.OnInputClick(iRay);
		if (characterData != null)
		{
			selectedCharacterData = characterData;
		}

		if (mAvatarDisplay.RaycastBuyButton(iRay))
		{
			OnBuyButtonPress();
		}
	}

	/// <summary>
	/// Each slider ignores rays outside its own collider, so forwarding to both is enough.
	/// </summary>
	protected override void OnInputBegan(Ray iRay)
	{
		mCharacterSlider.OnInputBegan(iRay);
		mMonsterSlider.OnInputBegan(iRay);
	}

	protected override void OnInputDrag(Ray iRay)
	{
		mCharacterSlider.OnInputDrag(iRay);
		mMonsterSlider.OnInputDrag(iRay);
	}

	protected override void OnInputEnded(Ray iRay)
	{
		mCharacterSlider.OnInputEnded(iRay);
		mMonsterSlider.OnInputEnded(iRay);
	}

	/// <summary>
	/// Clearing the selection here means the re-selection in OnEnable is seen as a change, so the
	/// preview model, destroyed just after, gets rebuilt.
	/// </summary>
	protected override void OnDisable ()
	{
		mResourceIndicator.enable = false;
		selectedCharacterData = null;
		mAvatarDisplay.Clean();
		Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// Icons are rebuilt on every enable. Only the active Player avatar is preselected, and only if
	/// its name is a database key; the monster strip starts with nothing selected.
	/// </summary>
	protected override void OnEnable ()
	{
		mResourceIndicator.enable = true;
		mCharacterSlider.LoadAvatars(CharacterData.CharacterType.Player);
		mMonsterSlider.LoadAvatars(CharacterData.CharacterType.Mutant);

		var characterAvatar = ProfileManager.profile.activeCharacterAvatar;

		if (Database.Characters.mCharacterDatas.ContainsKey(characterAvatar))
			selectedCharacterData = Database.Characters.mCharacterDatas[characterAvatar];
	}

	/// <summary>
	/// The status checks run in sequence on one variable, so a successful coin or gem purchase
	/// turns into Purchased and the avatar is activated in the same press. In-app purchases
	/// complete later through the callback, which re-reads the status, does nothing while the
	/// window is disabled, and activates the avatar only if it is now Purchased. The final Display
	/// re-reads the status so the button matches any change made above.
	/// </summary>
	private void OnBuyButtonPress()
	{
		if (selectedCharacterData == null)
			return;

		AvatarStatus avatarStatus = GetAvatarStatus(selectedCharacterData);
		if (avatarStatus == AvatarStatus.AvailableForPurchase)
		{
			bool avatarPurchased = ShopManager.TryPurchaseAvatar(selectedCharacterData);
			if (avatarPurchased)
			{
				avatarStatus = GetAvatarStatus(selectedCharacterData);
			}
		}

		if (avatarStatus == AvatarStatus.RequireInAppPurchase)
		{
			if (ShopManager.isInAppSystemConnected)
			{
				InAppProduct product = ShopManager.GetInAppProductForCharacter(selectedCharacterData.inAppAndroidName);
				if (product == null)
				{
					Debug.LogError("Unable to initialize InApp purchase. Unable to match avatar inAppAndroidName to inApp Product " + selectedCharacterData.inAppAndroidName);
					return;
				}
				Action purchaseCompleteCallback = () =>
				{
					if (!enable)
						return;

					AvatarStatus newStatus = GetAvatarStatus(selectedCharacterData);
					if (newStatus == AvatarStatus.Purchased)
					{
						if (selectedCharacterData.type == CharacterData.CharacterType.Player)
						{
							CommonObjects.runnerController.characterAvatar = selectedCharacterData.characterName;
						}
						if (selectedCharacterData.type == CharacterData.CharacterType.Mutant)
						{
							CommonObjects.runnerController.monsterAvatar = selectedCharacterData.characterName;
						}
					}

					mAvatarDisplay.Display(selectedCharacterData);
				};

				ShopManager.TryPurchaseInApp(product, mGuiCamera, purchaseCompleteCallback);
			}
			else
			{
				// Without a store connection only a notice is shown; the status stays
				// RequireInAppPurchase.
				new NotificationPopup(mGuiCamera, TextManager.GetText("Popop_NoInternetNotification"));
			}
		}

		if (avatarStatus == AvatarStatus.Purchased)
		{
			if (selectedCharacterData.type == CharacterData.CharacterType.Player)
			{
				CommonObjects.runnerController.characterAvatar = selectedCharacterData.characterName;
			}
			if (selectedCharacterData.type == CharacterData.CharacterType.Mutant)
			{
				CommonObjects.runnerController.monsterAvatar = selectedCharacterData.characterName;
			}
			// Activating an already owned avatar is saved to the profile right away.
			ProfileManager.SaveActiveProfile();
		}

		if (avatarStatus == AvatarStatus.Active)
		{
			if( mStateSwitch != null )
				mStateSwitch(MainMenuGui.State.Main);
		}

		// Switches to the castle window first, then asks it to focus the upgrade this avatar
		// requires.
		if (avatarStatus == AvatarStatus.RequireCastleUpgrade && mStateSwitch != null)
		{
			string targetUpgrade = selectedCharacterData.castleUpgradeName;
			mStateSwitch(MainMenuGui.State.Castle);
			mCastleWindow.TryFocusNode(targetUpgrade);
		}

		mAvatarDisplay.Display(selectedCharacterData);
	}

	/// <summary>
	/// Updates that arrive while the window is disabled are ignored; OnEnable rebuilds the icons,
	/// whose price tags read the product list again.
	/// </summary>
	private void OnInAppProductsListUpdated(InAppProduct[] iProducts)
	{
		if (!enable)
			return;

		mCharacterSlider.OnInAppProductsListUpdated(iProducts);
		mMonsterSlider.OnInAppProductsListUpdated(iProducts);
		mAvatarDisplay.OnInAppProductsListUpdated(iProducts);
	}
}
