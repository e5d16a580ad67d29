/*
 * Builds and drives the main-menu shop screen: a fixed upper band with a resource indicator, a
 * middle backplate, and a vertically scrolling ShopSlider that lists chest offers and gem in-app
 * products. Input arrives through the MenuWindow overrides. Began, drag and ended scroll the
 * slider with inertia. A click is tested first against the resource indicator and then, below the
 * upper band, against the buttons of the slider items. A clicked item is routed by its runtime
 * type, either to OpenChest, which consumes a chest through ShopManager and shows a popup, or to
 * ShopManager's in-app purchase. Items are rebuilt on enable and whenever ShopManager reports a
 * new product list, and are destroyed on disable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// This window shows the player all purchasable Products in the game.
/// </summary>
public class ShopWindow : MenuWindow
{
	/// <summary>
	/// Builds each persistent piece of the window once: the GUI camera under iRoot, the resource
	/// indicator whose back action switches to the Main state, the two backplates and an empty
	/// slider. It also subscribes to ShopManager.InAppProductsListUpdated so an open shop can
	/// refresh its product rows. The slider stays empty until OnEnable loads items.
	/// </summary>
	public ShopWindow(GameObject iRoot, Action<MainMenuGui.State> iStateSwitch, MainMenuGui iMainMenuGui) : base(iStateSwitch, iMainMenuGui)
	{
        mRoot = iRoot;
        mGuiCamera = CreateCamera(iRoot, "Shop Window");
        mResourceIndicator = new MenuResourceIndicator(mGuiCamera, () => { iStateSwitch.Invoke(MainMenuGui.State.Main); });
        mUpperMenuBackplate = AssamblePlaneGameObject(mGuiCamera, mScale, "Gui/Prorotype/Menu Gui/AvatarSelectionOpaqueBackground", "Upper Menu Backplate", ResourceUtils.MaterialType.Gui);
        mMiddleMenuBackplate = AssamblePlaneGameObject(mGuiCamera, mScale, "Gui/Prorotype/Menu Gui/AvatarSelectionTransparentBackground", "Middle Menu Backplate", ResourceUtils.MaterialType.Gui);
        mShopSlider = new ShopSlider(mRoot);
        ShopManager.InAppProductsListUpdated += OnInAppListUpdated;
	}

	public override void Update(float iDeltaTime)
	{
        // The indicator is refreshed with a zero delta, while the slider gets the real frame delta
        // because its scroll inertia decay depends on it.
        mResourceIndicator.Update(0f);
        mShopSlider.Update(iDeltaTime);
	}

	public override void UpdateGuiPositions()
	{
        mResourceIndicator.UpdateGuiPositions(0f);
        // Lays the screen out in world units from the top-left viewport corner. The bottom edge is
        // taken as -screenTopWord.y, so the layout expects the camera to be centred on y = 0.
        // Example: a top y of 5 and an iconBoundY of 4.5 give an upper band of 0.54, a middle area
        // 9.46 tall and a click cutoff at y 4.46.
        var screenTopWord = mGuiCamera.ViewportToWorldPoint(new Vector3(0f, 1f, 0f));
        var upperBackplateYSize = screenTopWord.y - mResourceIndicator.iconBoundY;
        var upperBackplateMargins = 0.04f;
        var upperBackplateFullHeight = upperBackplateYSize + upperBackplateMargins;
        // Centres the band half its full height below the top. The plane's height is carried by
        // its z scale and its width by twice the corner x.
        mUpperMenuBackplate.transform.position = new Vector3(0f, screenTopWord.y - upperBackplateFullHeight * 0.5f, 0f);
        mUpperMenuBackplate.transform.localScale = new Vector3(screenTopWord.x * 2f, 0f, upperBackplateFullHeight);

        var middleBackplateHeight = upperBackplateFullHeight;
        // Centred at -upperFull/2 with a height of 2*top - upperFull, this backplate spans from
        // the bottom edge up to the band. It sits at BackgroundZDepth (0.3), while slider items
        // use SliderZDepth (0.2).
        mMiddleMenuBackplate.transform.position = new Vector3(0f, -middleBackplateHeight * 0.5f, BackgroundZDepth);
        mMiddleMenuBackplate.transform.localScale = new Vector3(screenTopWord.x * 2f, 0f, screenTopWord.y * 2f - upperBackplateFullHeight);

        // The corner x is negative on a centred camera, so -x*2 is the full visible width. The
        // width is capped at SliderMaxWidth; for example, a corner x of -4 gives 8, which is
        // clamped to 5.
        var sliderWidth = Mathf.Clamp(-screenTopWord.x * 2f, 0f, SliderMaxWidth);
        // The slider rect starts at the band's bottom edge and covers the same height as the
        // middle backplate. Its setter moves the slider root and re-lays out the items only when
        // the rect actually changes.
        mShopSlider.rect = new Rect(new Vector2(0f, screenTopWord.y - upperBackplateFullHeight), new Vector2(sliderWidth, screenTopWord.y * 2f - upperBackplateFullHeight));
        // Clicks whose ray origin lies above this y fall in the upper band and are not tested
        // against slider items.
        mResourceIndicatorHeight = screenTopWord.y - upperBackplateFullHeight;
	}

    /// <summary>
    /// Opens a chest of the suggestion's type directly, without a button press.
    /// iOnSuggestionCompleted is handed on to the chest-open popup.
    /// </summary>
    public void ProcessShopSuggestion(SuggestionOpenChest iOpenChestSuggestion, Action iOnSuggestionCompleted)
    {
        OpenChest(iOpenChestSuggestion.type, iOnSuggestionCompleted);
    }
    
	protected override void OnDisable()
	{
        // Clear destroys each item's GameObjects and decrements the gem row counter, so the next
        // OnEnable rebuilds the list from scratch and gem pictures start again at index 1.
        mEnabled = false;
        mResourceIndicator.enable = false;
        mShopSlider.Clear();
	}

    protected override void OnEnable()
    {
        // mEnabled is set before loading, so from here on OnInAppListUpdated, which checks it, is
        // allowed to rebuild the list.
        mEnabled = true;
        mResourceIndicator.enable = true;
        mShopSlider.LoadItems(ShopManager.inAppProducts);
    }

    protected override void OnInputClick(Ray iRay)
    {
        // The resource indicator sees every click as a release. Slider items are hit-tested only
        // when the ray origin is below the upper band, and only the first item whose button is hit
        // gets handled.
        mResourceIndicator.OnInputRelease(iRay);
        if (iRay.origin.y < mResourceIndicatorHeight)
        {
            var clickedItem = mShopSlider.OnInputClick(iRay);
            if (clickedItem != null) { ProcessShopItemClick(clickedItem);  }  
        }
    }

    /// <summary>
    /// Routes by runtime type. The three chest subclasses map to Wood, Silver and Gold chests, and
    /// pack items only show a placeholder popup. In-app items start a purchase when ShopManager
    /// reports a connection, and otherwise show a localized no-internet notice. A free chest can
    /// only reach here while its state is Ready, because its RaycastButton returns null otherwise.
    /// </summary>
    private void ProcessShopItemClick(ShopItem iClickedItem)
    {
        if (iClickedItem is ChestItem)
        {
            if (iClickedItem is FreeChestItem)
            {
                OpenChest(ChestType.Wood);
                return;
            }	
            if (iClickedItem is KeyChestItem)
            {
                OpenChest(ChestType.Silver);
                return;
            }
            if (iClickedItem is GemChestItem)
            {
                OpenChest(ChestType.Gold);
                return;
            }
        }
        if (iClickedItem is PackItem)
        {
            new ShopPlaceholderPopup(mGuiCamera, "Pack content description\n Buy confirmation\n");
        }
        if (iClickedItem is InAppItem)
        {
            var inAppItem = (InAppItem)iClickedItem;
            if (ShopManager.isInAppSystemConnected)
            {
                ShopManager.TryPurchaseInApp(inAppItem.product, mGuiCamera);
            }
            else
            {
                new NotificationPopup(mGuiCamera, TextManager.GetText("Popop_NoInternetNotification"));
            }
        }
    }

    /// <summary>
    /// Each chest branch asks ShopManager.TryConsumeChest for the goods and shows them in a
    /// ShopChestOpenPopup, which receives iOnSuggestionCompleted; that callback stays null for
    /// ordinary clicks. On failure a placeholder popup is shown instead. A ChestType other than the
    /// three handled here does nothing.
    /// </summary>
    private void OpenChest(ChestType iChestType, Action iOnSuggestionCompleted = null)
    {
		if (iChestType == ChestType.Wood)
		{
		    CastleManager.PriceConstructor[] goods;
            var success = ShopManager.TryConsumeChest(iChestType, out goods);
			if (success)
            {
                new ShopChestOpenPopup(mGuiCamera, ChestType.Wood, goods, iOnSuggestionCompleted);
            }
            else { new ShopPlaceholderPopup(mGuiCamera, "Failed to consume\nFree chest\nShould not happen"); }
		}
		if (iChestType == ChestType.Silver)
        {
            CastleManager.PriceConstructor[] goods;
            var success = ShopManager.TryConsumeChest(iChestType, out goods);
            if (success)
            {
                // Silver and gold chests are offered with key and gem prices, so the indicator is
                // refreshed right after the consume to show the new balance before the popup
                // opens.
                mResourceIndicator.Update(0f);
                new ShopChestOpenPopup(mGuiCamera, ChestType.Silver, goods, iOnSuggestionCompleted);
            }
            else { new ShopPlaceholderPopup(mGuiCamera, "No keys, no resources.\ngo away."); }
        }
		if (iChestType == ChestType.Gold)
        {
            CastleManager.PriceConstructor[] goods;
            var success = ShopManager.TryConsumeChest(iChestType, out goods);
            if (success)
            {
                mResourceIndicator.Update(0f);
                new ShopChestOpenPopup(mGuiCamera, ChestType.Gold, goods, iOnSuggestionCompleted);
            }
            else { new ShopPlaceholderPopup(mGuiCamera, "No keys, no resources.\ngo away."); }
        }
	}

	protected override void OnInputBegan(Ray iRay)
	{
        // Began, drag and ended are forwarded unchanged, so the slider can track the drag and turn
        // the last movement into inertia.
        mShopSlider.OnInputBegan(iRay);
	}

	protected override void OnInputDrag(Ray iRay)
	{
        mShopSlider.OnInputDrag(iRay);
	}

	protected override void OnInputEnded(Ray iRay)
	{
        mShopSlider.OnInputEnded(iRay);
	}

    private void OnInAppListUpdated(InAppProduct[] iProducts)
    {
        // Updates are ignored while hidden, because OnEnable reloads from
        // ShopManager.inAppProducts anyway. The reload reads that property rather than iProducts.
        // Clearing first destroys the old rows, so GameObjects and the gem row counter do not
        // accumulate.
        if (!mEnabled) { return; }
        mShopSlider.Clear();
        mShopSlider.LoadItems(ShopManager.inAppProducts);
    }

    /// <summary>
    /// Local z given to every slider row. The middle backplate uses BackgroundZDepth instead.
    /// </summary>
    private const float SliderZDepth = 0.2f;
    /// <summary>
    /// Upper bound on the slider column width in world units, applied in UpdateGuiPositions.
    /// </summary>
    private const float SliderMaxWidth = 5f;
	private const float BackgroundZDepth = 0.3f;
    
    private GameObject mRoot;

    private MenuResourceIndicator mResourceIndicator;

    private GameObject mUpperMenuBackplate;
    private GameObject mMiddleMenuBackplate;

    private ShopSlider mShopSlider;
    /// <summary>
    /// World y of the upper band's bottom edge. Clicks above it skip the slider.
    /// </summary>
    private float mResourceIndicatorHeight;

    /// <summary>
    /// Scale passed to the backplate planes when they are assembled.
    /// </summary>
    private float mScale = 1f;
	/// <summary>
	/// True between OnEnable and OnDisable. It gates product-list refreshes.
	/// </summary>
	private bool mEnabled;

    /// <summary>
    /// A vertical scrolling list of SliderItems under its own "Shop Slider" root. Rows are stacked
    /// top to bottom in the root's local space starting at y 0. Scrolling moves the whole root up
    /// from mBasePosition by sliderShift, so rows never move individually while dragging.
    /// </summary>
    private class ShopSlider
    {
        public ShopSlider(GameObject iRoot)
        {
            mRoot = CreateRoot(iRoot);
        }

        public Rect rect
        {
            get { return mRect; }
            // Setting an equal rect does nothing. Otherwise the root is placed at rect.position
            // without adding sliderShift, that position becomes the scroll base, and every row is
            // resized and re-stacked.
            set
            {
                if (value == mRect) { return; }
                mRect = value;
                mRoot.transform.position = mRect.position;
                mBasePosition = mRect.position;
                OnRectChange();
            }
        }

        public void Clear()
        {
            // Returns early when nothing has been loaded yet. Otherwise it destroys each row's
            // GameObjects and empties the list, keeping the list instance.
            if (mItems == null) { return; }
            foreach (var item in mItems) { item.Destroy(); }
            mItems.Clear();
        }

        public void LoadItems(InAppProduct[] iInAppProducts)
        {
            // The list always starts with a Chests header and the three chest rows. A Gems header
            // and one GemInAppItem per Gems-type product follow. A null product array yields only
            // the chest section. The previous list is replaced rather than destroyed; OnDisable
            // and OnInAppListUpdated call Clear for that.
            mItems = new List<SliderItem>();
            mItems.Add(new GroupHeader(mRoot, rect.size.x, "Chests"));
            mItems.Add(new FreeChestItem(mRoot, rect.size.x));
            mItems.Add(new KeyChestItem(mRoot, rect.size.x));
            mItems.Add(new GemChestItem(mRoot, rect.size.x));
            if (iInAppProducts != null)
            {
                var gemItems = iInAppProducts.Where(_inApp => _inApp.inAppType == InAppProduct.InAppType.Gems);
                var isConnected = ShopManager.isInAppSystemConnected;
                if (gemItems != null)
                {
                    mItems.Add(new GroupHeader(mRoot, rect.size.x, "Gems"));
                    // When ShopManager is not connected, each gem row is built as a placeholder
                    // that shows a no-WiFi icon instead of a price.
                    foreach (var gemItem in gemItems) { mItems.Add(new GemInAppItem(mRoot, gemItem, !isConnected, rect.size.x)); }   
                }
            }
            // Stacks the rows and recomputes the scroll limit for the new content height.
            UpdateItemsPosition();
        }

        public void OnInputBegan(Ray iRay)
        {
            // A new touch cancels any remaining inertia and records the start point for delta
            // tracking.
            mSliderDragInertia = 0f;
            mSliderDrag = true;
            mLastDragPosition = iRay.origin;
        }

        public void OnInputDrag(Ray iRay)
        {
            if (!mSliderDrag) { return; }
            // Each drag step adds the change in ray y since the last event, so the content follows
            // the finger one to one. For example, moving from y 1.20 to 1.25 scrolls 0.05 upward,
            // subject to clamping.
            var screenYOffset = -(mLastDragPosition.y - iRay.origin.y);
            sliderShift += screenYOffset;
            mLastDragPosition = iRay.origin;
            UpdateIconPositions();
        }

        public void OnInputEnded(Ray iRay)
        {
            if (!mSliderDrag) { return; }
            mSliderDrag = false;
            // Only the last movement step becomes the inertia velocity. A quick flick keeps
            // scrolling in Update, while a finger that stopped before release leaves almost no
            // inertia.
            var screenYOffset = -(mLastDragPosition.y - iRay.origin.y);
            mSliderDragInertia = screenYOffset;
        }

        public ShopItem OnInputClick(Ray iRay)
        {
            // Returns the first row, in list order, whose button the ray hits. Headers always miss
            // because SliderItem.RaycastButton returns null. The result is null before any
            // LoadItems or when nothing is hit.
            if (mItems == null) { return null; }
            foreach (var item in mItems)
            {
                var uiItem = item.RaycastButton(iRay);
                if (uiItem != null) { return uiItem; }
            }
            return null;
        }

        public void Update(float iDeltaTime)
        {
            // Inertia is added per frame without delta scaling, then shrinks toward zero by the
            // fraction iDeltaTime*8 until it drops below 0.01. Example: an inertia of 0.1 at dt
            // 0.02 moves the list 0.1 this frame and then becomes 0.1 - 0.1*0.16 = 0.084.
            if (Mathf.Abs(mSliderDragInertia) > 0.01f)
            {
                sliderShift += mSliderDragInertia;
                UpdateIconPositions();

                mSliderDragInertia = Mathf.Lerp(mSliderDragInertia, 0f, iDeltaTime * 8f);
            }
            // Row updates run every frame. This is what drives the free chest's Ready and Charging
            // switch.
            foreach (var item in mItems) { item.Update(iDeltaTime); }
        }

        /// <summary>
        /// Clamped scroll offset. When mMaxSliderShift is negative, the rows overflow the rect and
        /// the offset is limited to 0..-mMaxSliderShift; otherwise it is forced to 0. Example: 1.5
        /// of rows in a rect 1.0 tall gives -0.5, so the list scrolls at most 0.5 up.
        /// </summary>
        private float sliderShift
        {
            get { return mSliderShift; }
            set
            {
                if (mMaxSliderShift < 0)
                {
                    mSliderShift = Mathf.Clamp(value, 0f, -mMaxSliderShift);
                }
                else { mSliderShift = 0f; }
            }
        }

        private void UpdateIconPositions()
        {
            // A positive shift lifts the whole list.
            mRoot.transform.position = mBasePosition + new Vector3(0f, sliderShift, 0f);
        }

        private void OnRectChange()
        {    
            // Width changes reach every row's backplate and layout. The rows are then re-stacked,
            // which also recomputes the scroll limit for the new rect height.
            if (mItems == null || mItems.Count == 0) { return; }
            foreach (var item in mItems) { item.ResetSize(rect.size.x); }
            UpdateItemsPosition();
        }

        /// <summary>
        /// Places each row's origin at x = -width/2, so rows, which draw rightward and downward
        /// from their origin, end up centred on the root. Example at width 4: the Chests header
        /// sits at y 0, the three chest rows at -0.1, -0.48 and -0.86, and the content ends at
        /// -1.24.
        /// </summary>
        private void UpdateItemsPosition()
        {
            var x = -rect.size.x * 0.5f;
            var y = 0f;
            foreach (var item in mItems)
            {
                item.localPosition = new Vector3(x, y, SliderZDepth);
                y -= item.height;
            }
            // The content bottom plus the rect height. It turns negative exactly when the rows are
            // taller than the visible area.
            mMaxSliderShift = y + rect.size.y;
        }

        private GameObject CreateRoot(GameObject iRoot)
        {
            return new GameObject("Shop Slider") { transform = { parent = iRoot.transform }, layer = (int)Layers.GUI };
        }

        private readonly GameObject mRoot;

        /// <summary>
        /// Null until the first LoadItems.
        /// </summary>
        private List<SliderItem> mItems;
        private Rect mRect;

        private bool mSliderDrag;
        /// <summary>
        /// Leftover y velocity from the last drag step, decayed in Update.
        /// </summary>
        private float mSliderDragInertia;
        private Vector3 mLastDragPosition;

        private float mSliderShift;
        private float mMaxSliderShift;

        private bool mSliderShiftDisabled;

        /// <summary>
        /// Root position with zero scroll, taken from rect.position.
        /// </summary>
        private Vector3 mBasePosition;
    }

    /// <summary>
    /// Base for every slider row. It owns a "Shop Item" child root that the slider positions
    /// through localPosition, plus an optional backplate, and reports a fixed height that the
    /// slider stacks by. Subclasses lay out their pieces in ResetSize and override RaycastButton to
    /// report clicks.
    /// </summary>
    private abstract class SliderItem
    {
        protected readonly GameObject mRoot;

        protected GameObject mBackplate;

        public Vector3 localPosition { set { mRoot.transform.localPosition = value; } }
        public abstract float height { get; }

        public SliderItem(GameObject iRoot)
        {
            mRoot = CreateRoot(iRoot);
        }

        /// <summary>
        /// Destroys the backplate and the row root, and with the root every child parented under
        /// it.
        /// </summary>
        public virtual void Destroy()
        {
            Object.Destroy(mBackplate);
            Object.Destroy(mRoot);
        }

        public virtual ShopItem RaycastButton(Ray iRay)
        {
            return null;
        }

        public abstract void ResetSize(float iWidth);

        /// <summary>
        /// Creates a centred TextMesh under the row root on the GUI layer, falling back to the
        /// GOTHICB font when no path is given. Callers usually override the scale afterwards.
        /// </summary>
        protected TextMesh CreateTextMesh(string iFountLocation = null)
        {
            TextMesh tmpTextMesh;
            if (string.IsNullOrEmpty(iFountLocation)) { tmpTextMesh = ResourceUtils.CreateTextMesh("Gui/Font/GOTHICB"); }
            else { tmpTextMesh = ResourceUtils.CreateTextMesh(iFountLocation); }
            tmpTextMesh.gameObject.layer = (int)Layers.GUI;
            tmpTextMesh.transform.parent = mRoot.transform;
            tmpTextMesh.transform.localScale = Vector3.one * 0.0155f * mScale;
            tmpTextMesh.alignment = TextAlignment.Center;
            tmpTextMesh.anchor = TextAnchor.MiddleCenter;
            return tmpTextMesh;
        }

        private GameObject CreateRoot(GameObject iRoot)
        {
            return new GameObject("Shop Item") { transform = { parent = iRoot.transform }, layer = (int)Layers.GUI };
        }

        public virtual void Update(float iDeltaTime)
        {
        }

        protected float mScale = 1f;
    }

    /// <summary>
    /// A section title row 0.1 tall, with a stretched texture plane behind centred text.
    /// </summary>
    private class GroupHeader : SliderItem
    {
        public GroupHeader(GameObject iRoot, float iWidth, string iGroupName) : base(iRoot)
        {
            mBackplate = CreateBackplate(mRoot);
            mGroupText = CreateTextMesh();
            mGroupText.text = iGroupName;
            mGroupText.transform.localScale = Vector3.one*0.0193245f;
            ResetSize(iWidth);
        }

        private const string BackplateTextureLocation = "Gui/Prorotype/Shop Gui/GroupHeaderBackplate"; 
        private TextMesh mGroupText;

        public override float height { get { return 0.1f; } }

        public override void ResetSize(float iWidth)
        { 
            // The plane is scaled to the full row size and centred at (w/2, -h/2), so it fills the
            // rectangle right of and below the origin. The text shares that centre but sits 0.1
            // nearer in z.
            mBackplate.transform.localScale = new Vector3(iWidth, 0f, height);
            mBackplate.transform.localPosition = new Vector3(iWidth * 0.5f, -height * 0.5f, 0f);
            mGroupText.transform.localPosition = new Vector3(iWidth * 0.5f, -height * 0.5f, -0.1f);
        }

        private GameObject CreateBackplate(GameObject iRoot)
        {
            var tmpGameObject = ResourceUtils.AssemblePlaneGOFromTexture(BackplateTextureLocation, ResourceUtils.MaterialType.Gui, "Item Backplate");
            tmpGameObject.layer = (int)Layers.GUI;
            tmpGameObject.transform.parent = iRoot.transform;
            tmpGameObject.transform.localPosition = Vector3.zero;
            return tmpGameObject;
        }
    }

    /// <summary>
    /// A row 0.3 tall with a no-connection picture at the left and a localized message centred in
    /// the remaining width. Its backplate mesh is rebuilt from the popup template at the row's
    /// size.
    /// </summary>
    private class NoConnectionDisplay : SliderItem
    {
        public NoConnectionDisplay(GameObject iRoot, float iWidth) : base(iRoot)
        {
            mWidth = iWidth;
            mBackplate = CreateBackplate(mRoot, backplateTextureLocation, out mMeshFilter);
            mPicture = CreateNoConnectionPicture(mRoot);
            mDescriptionTextMesh = CreateTextMesh();
            mDescriptionTextMesh.transform.localScale = new Vector3(.01276795f, .01361963f, .01361963f);
            mDescriptionTextMesh.alignment = TextAlignment.Center;
            mDescriptionTextMesh.anchor = TextAnchor.MiddleCenter;
            mDescriptionTextMesh.text = TextManager.GetText("ShopWindow_NoInternetOption");
            ResetSize(iWidth);
            UpdateGuiPosition();
        }

        public override void ResetSize(float iWidth)
        {
            // Replaces only the backplate mesh. The picture and text keep the positions computed
            // in the constructor from the original width.
            var newMesh = GenerateBackplateMesh(new Vector2(iWidth, height));
            mMeshFilter.mesh = newMesh;
        }

        private string backplateTextureLocation { get { return "Gui/Prorotype/Shop Gui/ShopItem Pack New Backplate"; } }
        public override float height { get { return 0.3f; } }

        /// <summary>
        /// Stretches a template mesh whose vertex colours mark which vertices move. After centring
        /// by half the template bounds, red-marked vertices shift in x and green-marked ones in y
        /// by the size difference, and then every vertex shifts by iSize.x. Example: a 1×1 template
        /// at size (3, 0.4) gives a sizeOffset of (2, -0.6), so red vertices move 2 left, green
        /// ones move 0.6 up, and then all move 3 right. Logs an error and returns null if the
        /// template is missing.
        /// </summary>
        private Mesh GenerateBackplateMesh(Vector2 iSize)
        {
            const string meshLocation = "Gui/Prorotype/Popup Gui/Mesh/Popup Backplate Mesh";
            var normalMesh = ResourceUtils.LoadMesh(meshLocation);
            if (normalMesh == null) {
                Debug.LogError("Gui Popup Screen: Unable to load Mesh at " + meshLocation);
                return null;
            }
            var normalMeshSize = normalMesh.bounds;
            var sizeOffset = iSize - new Vector2(normalMeshSize.size.x, normalMeshSize.size.y);

            var normalMeshVertices = normalMesh.vertices;
            var meshColors = normalMesh.colors;
            for (var i = 0; i < normalMeshVertices.Length; i++)
            {
                normalMeshVertices[i] = normalMeshVertices[i] * mScale;
                normalMeshVertices[i] = normalMeshVertices[i] - new Vector3(normalMeshSize.size.x, normalMeshSize.size.y, 0f) * 0.5f;

                if (meshColors[i].r > 0.99f) { normalMeshVertices[i] = normalMeshVertices[i] - new Vector3(sizeOffset.x, 0f, 0f); }
                if (meshColors[i].g > 0.99f) { normalMeshVertices[i] = normalMeshVertices[i] - new Vector3(0f, sizeOffset.y, 0f); }

                normalMeshVertices[i] = normalMeshVertices[i] + new Vector3(iSize.x, 0f, 0f);
            }

            // The new mesh copies triangles and uv but not the colour marks.
            var expandedMesh = new Mesh { name = "Shop Item Backpalte Mesh", vertices = normalMeshVertices, triangles = normalMesh.triangles, uv = normalMesh.uv };
            return expandedMesh;
        }

        /// <summary>
        /// Scales a template per vertex by the requested width and height and flattens z. For
        /// example, vertex (0.5, -0.5) at size (2, 0.38) becomes (1.0, -0.19).
        /// </summary>
        private Mesh GenerateBackplatePlaneMesh(Vector2 iSize)
        {
            const string meshLocation = "Gui/Prorotype/Popup Gui/Mesh/Popup Backplate Plane Mesh";
            var normalMesh = ResourceUtils.LoadMesh(meshLocation);
            if (normalMesh == null) {
                Debug.LogError("Gui Popup Screen: Unable to load Mesh at " + meshLocation);
                return null;
            }

            var normalMeshVertices = normalMesh.vertices;
            for (var i = 0; i < normalMeshVertices.Length; i++) { normalMeshVertices[i] = new Vector3(normalMeshVertices[i].x * iSize.x, normalMeshVertices[i].y *iSize.y, 0f); }
            var expandedMesh = new Mesh { name = "Shop Item Backpalte Plane Mesh", vertices = normalMeshVertices, triangles = normalMesh.triangles, uv = normalMesh.uv };
            return expandedMesh;
        }

        /// <summary>
        /// Builds an empty mesh holder with the GUI material, textured from iTextureLocation. The
        /// mesh itself is assigned later through the MeshFilter returned in outMeshFilter.
        /// </summary>
        private GameObject CreateBackplate(GameObject iRoot, string iTextureLocation, out MeshFilter outMeshFilter)
        {
            var backplateGo = new GameObject("Item Backplate");
            backplateGo.transform.parent = iRoot.transform;
            backplateGo.layer = (int)Layers.GUI;
            var backplateTexture = ResourceUtils.LoadTexture(iTextureLocation);
            var material = ResourceUtils.LoadMaterial(ResourceUtils.MaterialType.Gui);
            var meshRenderer = backplateGo.AddComponent<MeshRenderer>();
            meshRenderer.material = material;
            meshRenderer.material.SetTexture("_MainTex", backplateTexture);
            var meshFilter = backplateGo.AddComponent<MeshFilter>();
            outMeshFilter = meshFilter;
            return backplateGo;
        }

        private GameObject CreateNoConnectionPicture(GameObject iRoot)
        {
            var tmpGameObject = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Shop Gui/NoInternetConnection", ResourceUtils.MaterialType.Gui, "Chest Picture");
            tmpGameObject.transform.parent = iRoot.transform;
            tmpGameObject.layer = (int)Layers.GUI;
            // Shrinks the picture to 0.3 of the size it was assembled at.
            tmpGameObject.transform.localScale *= 0.3f;
            return tmpGameObject;
        }

        private readonly float mWidth;
        private MeshFilter mMeshFilter;
        private GameObject mPicture;
        private TextMesh mDescriptionTextMesh;

        protected virtual void UpdateGuiPosition()
        {
            // The picture's left edge sits 0.08 in from the row edge, using its renderer bounds.
            // The text is centred in the width to the right of the picture, less 0.01; a width of
            // 4 and a 0.5-wide picture give x = 4 - 3.42/2 - 0.01 = 2.28.
            var pictureBounds = mPicture.GetComponent<MeshRenderer>().bounds;
            var margins = new Vector2(0.08f, -0.0f);

            mPicture.transform.localPosition = new Vector3(
                pictureBounds.extents.x + margins.x,
                -height * 0.5f + margins.y,
                -0.1f);

            var descriptionTextxPosition = mWidth - (mWidth - (pictureBounds.size.x + margins.x)) * 0.5f - 0.01f;
            mDescriptionTextMesh.transform.localPosition = new Vector3(
                descriptionTextxPosition,
                -height * 0.5f + 0.001f,
                -0.1f);
        }
    }

    /// <summary>
    /// Base for clickable rows of standard height 0.4. The constructor builds the textured
    /// backplate holder from backplateTextureLocation, and ResetSize fills it with either a plane
    /// or a stretched mesh, as backplateMeshIsPlane selects. The texture path is read during base
    /// construction, so overrides must return values that need no subclass fields.
    /// </summary>
    private abstract class ShopItem : SliderItem
    {
        public ShopItem(GameObject iRoot) : base(iRoot)
        {
            mBackplate = CreateBackplate(mRoot, backplateTextureLocation, out mMeshFilter);
        }

        protected abstract string backplateTextureLocation { get; }
        protected abstract bool backplateMeshIsPlane { get; }

        public override void ResetSize(float iWidth)
        {
            Mesh newMesh;
            if (backplateMeshIsPlane) { newMesh = GenerateBackplatePlaneMesh(new Vector2(iWidth, height)); }
            else { newMesh = GenerateBackplateMesh(new Vector2(iWidth, height)); }
            mMeshFilter.mesh = newMesh;
        }

        public override float height { get { return 0.4f; } }

        protected GuiButton CreateButton(string iButtonTextureLocation)
        {
            // Creates a GuiButton at size 0.14 and then lets it take on the proportions of its
            // texture.
            var textureLocation = iButtonTextureLocation;
            var texture = ResourceUtils.LoadTexture(textureLocation);
            var button = new GuiButton(mRoot);
            button.texture = texture;
            button.size = 0.14f;
            button.ApplyTextureProportionalSize();
            return button;
        }

        /// <summary>
        /// Same colour-marked stretch as in NoConnectionDisplay. Rows whose backplateMeshIsPlane is
        /// false use it.
        /// </summary>
        private Mesh GenerateBackplateMesh(Vector2 iSize)
        {
            const string meshLocation = "Gui/Prorotype/Popup Gui/Mesh/Popup Backplate Mesh";
            var normalMesh = ResourceUtils.LoadMesh(meshLocation);
            if (normalMesh == null) 
            {
                Debug.LogError("Gui Popup Screen: Unable to load Mesh at " + meshLocation);
                return null;
            }
            var normalMeshSize = normalMesh.bounds;
            var sizeOffset = iSize - new Vector2(normalMeshSize.size.x, normalMeshSize.size.y);

            var normalMeshVertices = normalMesh.vertices;
            var meshColors = normalMesh.colors;
            for (var i = 0; i < normalMeshVertices.Length; i++)
            {
                normalMeshVertices[i] = normalMeshVertices[i] * mScale;
                normalMeshVertices[i] = normalMeshVertices[i] - new Vector3(normalMeshSize.size.x, normalMeshSize.size.y, 0f) * 0.5f;

                if (meshColors[i].r > 0.99f) { normalMeshVertices[i] = normalMeshVertices[i] - new Vector3(sizeOffset.x, 0f, 0f); }
                if (meshColors[i].g > 0.99f) { normalMeshVertices[i] = normalMeshVertices[i] - new Vector3(0f, sizeOffset.y, 0f); }

                normalMeshVertices[i] = normalMeshVertices[i] + new Vector3(iSize.x, 0f, 0f);
            }

            var expandedMesh = new Mesh { name = "Shop Item Backpalte Mesh", vertices = normalMeshVertices, triangles = normalMesh.triangles, uv = normalMesh.uv };
            return expandedMesh;
        }

        /// <summary>
        /// Template scaled to iSize with z flattened. Rows whose backplateMeshIsPlane is true use
        /// it.
        /// </summary>
        private Mesh GenerateBackplatePlaneMesh(Vector2 iSize)
        {
            const string meshLocation = "Gui/Prorotype/Popup Gui/Mesh/Popup Backplate Plane Mesh";
            var normalMesh = ResourceUtils.LoadMesh(meshLocation);
            if (normalMesh == null)
            {
                Debug.LogError("Gui Popup Screen: Unable to load Mesh at " + meshLocation);
                return null;
            }

            var normalMeshVertices = normalMesh.vertices;
            for (var i = 0; i < normalMeshVertices.Length; i++) { normalMeshVertices[i] = new Vector3(normalMeshVertices[i].x * iSize.x, normalMeshVertices[i].y * iSize.y, 0f); }

            var expandedMesh = new Mesh { name = "Shop Item Backpalte Plane Mesh", vertices = normalMeshVertices, triangles = normalMesh.triangles, uv = normalMesh.uv };
            return expandedMesh;
        }

        private GameObject CreateBackplate(GameObject iRoot, string iTextureLocation, out MeshFilter outMeshFilter)
        {
            var backplateGo = new GameObject("Item Backplate");
            backplateGo.transform.parent = iRoot.transform;
            backplateGo.layer = (int)Layers.GUI;
            var backplateTexture = ResourceUtils.LoadTexture(iTextureLocation);
            var material = ResourceUtils.LoadMaterial(ResourceUtils.MaterialType.Gui);
            var meshRenderer = backplateGo.AddComponent<MeshRenderer>();
            meshRenderer.material = material;
            meshRenderer.material.SetTexture("_MainTex", backplateTexture);
            var meshFilter = backplateGo.AddComponent<MeshFilter>();
            outMeshFilter = meshFilter;
            return backplateGo;
        }

        private MeshFilter mMeshFilter;
    }

    /// <summary>
    /// Starter pack row, 0.464 tall, with a hard-coded header, bonus text, chest picture, fixed
    /// price button and timer. ProcessShopItemClick answers a click on it only with a placeholder
    /// popup.
    /// </summary>
    private class PackItem : ShopItem
    {
        public PackItem(GameObject iRoot, InAppProduct iProduct, float iWidth) : base(iRoot)
        {
            mWidth = iWidth;

            mHeaderText = CreateTextMesh();
            mHeaderText.alignment = TextAlignment.Center;
            mHeaderText.anchor = TextAnchor.UpperCenter;
            mHeaderText.text = "STARTER\nPACK";
            mHeaderText.lineSpacing = 0.75f;
            mHeaderText.transform.localScale = new Vector3(0.02397849f, 0.02320966f, 0.02320966f);
            mSubHeaderText = CreateTextMesh();
            mSubHeaderText.alignment = TextAlignment.Left;
            mSubHeaderText.anchor = TextAnchor.UpperCenter;
            mSubHeaderText.text = "+ 250 Gems\n+ 500 Chests?";
            mSubHeaderText.transform.localScale = new Vector3(0.0142878f, 0.01382969f, 0.01382969f);
            mSubHeaderText.color = new Color32(232, 224, 002, 255);

            var chestTextureLocation = "Gui/Prorotype/Shop Gui/Starter Pack Chest Picture";
            var chestTexture = ResourceUtils.LoadTexture(chestTextureLocation);
            mChestPicture = ResourceUtils.AssemblePlaneGOFromTexture(chestTexture, ResourceUtils.MaterialType.Gui, "Pack Chest Picture");
            mChestPicture.transform.parent = mRoot.transform;
            mChestPicture.layer = (int)Layers.GUI;
            mChestPicture.transform.localScale *= 0.66f;

            mButton = new GuiComplexButton(mRoot, ButtonTexture.Blue, new TextElement("$9.99"));
            mTimer = new GuiTimer(mRoot);
            mTimer.displayedTimeSpan = new TimeSpan(80, 23, 15);
            ResetSize(iWidth);
        }

        protected override string backplateTextureLocation { get { return "Gui/Prorotype/Shop Gui/ShopItem Pack Backplate"; } }
        protected override bool backplateMeshIsPlane { get { return false; } }
        public override float height { get { return base.height * 1.16f; } }

        public override void ResetSize(float iWidth)
        {
            // The backplate is rebuilt first, then mWidth is set, because UpdateGuiPosition reads
            // mWidth.
            base.ResetSize(iWidth);
            mWidth = iWidth;
            UpdateGuiPosition();
        }

        public override ShopItem RaycastButton(Ray iRay)
        {
            if (mButton.Raycast(iRay)) { return this; }
            return null;
        }
        private float mWidth;
        private TextMesh mHeaderText;
        private TextMesh mSubHeaderText;
        private GameObject mChestPicture;
        private GuiComplexButton mButton;
        private GuiTimer mTimer;

        private void UpdateGuiPosition()
        {
            // The header is placed first because the sub-header hangs 0.01 below the header's
            // rendered bottom edge, which is read from its MeshRenderer bounds after the move.
            var headerTextMargins = new Vector2(0.23f, -0.04f);
            mHeaderText.transform.localPosition = new Vector3(
                headerTextMargins.x,
                headerTextMargins.y,
                -0.1f);

            var headerTextBounds = mHeaderText.GetComponent<MeshRenderer>().bounds;

            mSubHeaderText.transform.localPosition = new Vector3(
                headerTextMargins.x,
                headerTextBounds.min.y - 0.010f,
                -0.1f);

            var chestPictureMargins = new Vector2(-0.1f, 0f);
            mChestPicture.transform.localPosition = new Vector3(
                mWidth * 0.5f + chestPictureMargins.x,
                -height * 0.5f + chestPictureMargins.y,
                -0.05f);

            // The button's right edge sits 0.065 inside the row's right edge, with its top 0.09
            // below the row top. The timer goes 0.15 under the button.
            var buttonMargins = new Vector2(-0.065f, -0.09f);
            mButton.localPosition = new Vector3(
                mWidth + buttonMargins.x - mButton.bounds.extents.x,
                buttonMargins.y - mButton.bounds.extents.y,
                -0.1f);
            mTimer.localPosition = new Vector3(
                mWidth + buttonMargins.x - mButton.bounds.extents.x,
                buttonMargins.y - mButton.bounds.extents.y - 0.15f,
                -0.1f);     
        }
    }

    /// <summary>
    /// Chest row 0.38 tall, with a chest picture at the left and one rich-text TextMesh holding two
    /// localized lines: the upper in white at size 48 and the lower in a second colour, separated
    /// by a blank line. It never calls ResetSize itself; each subclass does so after creating its
    /// button, because the subclass layout reads that button.
    /// </summary>
    private abstract class ChestItem : ShopItem
    {
        private const float ChestPictureSize = 0.4f;

        public ChestItem(GameObject iRoot, float iWidth) : base(iRoot)
        {
            mChestPictureGO = CreateChestPicture(mRoot);
            mUpperDescriptionTextMesh = CreateTextMesh();
            mUpperDescriptionTextMesh.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
            mUpperDescriptionTextMesh.alignment = TextAlignment.Center;
            mUpperDescriptionTextMesh.lineSpacing = 0.85f;
            mUpperDescriptionTextMesh.anchor = TextAnchor.MiddleCenter;
            mUpperDescriptionTextMesh.text = "<color=white><size=48>" + TextManager.GetText(upperDescriptionTextKey) + "</size></color>" + 
                "\n\n<color=#D8D013FF>" + TextManager.GetText(lowerDescriptionTextKey) + "</color>";
        }

        protected abstract string chestTextureLocation { get; }
        protected abstract string upperDescriptionTextKey { get; }
        protected abstract string lowerDescriptionTextKey { get; }

        protected override string backplateTextureLocation { get { return "Gui/Prorotype/Shop Gui/ShopItem Pack New Backplate"; } }
        protected override bool backplateMeshIsPlane { get { return true; } }
        public override float height { get { return base.height * 0.95f; } }


        public override void ResetSize(float iWidth)
        {
            base.ResetSize(iWidth);
            // mWidth is set before UpdateGuiPosition, which centres the text from it.
            mWidth = iWidth;
            UpdateGuiPosition();
        }

        protected virtual void UpdateGuiPosition()
        {
            // The picture's left edge sits 0.015 in, and its centre is 0.015 below the row middle;
            // the text is centred and raised 0.005. At height 0.38 that puts the picture at y
            // -0.205 and the text at y -0.185.
            var chestPictureBounds = mChestPictureGO.GetComponent<MeshRenderer>().bounds;
            var margins = new Vector2(0.015f, -0.015f);

            mChestPictureGO.transform.localPosition = new Vector3(
                chestPictureBounds.extents.x + margins.x,
                -height * 0.5f + margins.y,
                -0.1f);

            mUpperDescriptionTextMesh.transform.localPosition = new Vector3(
                mWidth * 0.5f,
                -height * 0.5f + 0.005f,
                -0.1f);
        }

        private GameObject CreateChestPicture(GameObject iRoot)
        {
            // Reads the subclass's chestTextureLocation during base construction, so that override
            // must also return a constant.
            var tmpGameObject = ResourceUtils.AssemblePlaneGOFromTexture(chestTextureLocation, ResourceUtils.MaterialType.Gui, "Chest Picture");
            tmpGameObject.transform.parent = iRoot.transform;
            tmpGameObject.layer = (int)Layers.GUI;
            tmpGameObject.transform.localScale *= ChestPictureSize;
            return tmpGameObject;
        }

        protected GameObject mChestPictureGO;
        protected TextMesh mUpperDescriptionTextMesh;
        protected TextMesh mLowerDescriptionTextMesh;
        protected float mWidth;
    }

    /// <summary>
    /// Wood chest row whose button and recharge timer share the same spot. Only one of them is
    /// enabled at a time, according to ShopManager.freeChestAvailable.
    /// </summary>
    private class FreeChestItem : ChestItem
    {
        public FreeChestItem(GameObject iRoot, float iWidth) : base(iRoot, iWidth)
        {
            mButton = new GuiComplexButton(mRoot, ButtonTexture.Green, new TextElement("Free"));
            mTimer = new GuiTimer(mRoot);
            mTimer.supplementaryText = "Free In";
            ResetSize(iWidth);
            UpdateGuiPosition();
        }

        protected override string upperDescriptionTextKey {  get { return "ShopWindow_ChestWood_UpperText"; } }
        protected override string lowerDescriptionTextKey { get { return "ShopWindow_ChestWood_LowerText"; } }
        protected override string chestTextureLocation { get { return "Gui/Prorotype/Shop Gui/Chest_Wood"; } }

        public override void ResetSize(float iWidth)
        {
            // ChestItem.ResetSize first runs the chest layout, and this then places the button and
            // timer.
            base.ResetSize(iWidth);
            UpdateGuiPosition();
        }

        public override ShopItem RaycastButton(Ray iRay)
        {
            // Clicks count only while Ready, so a charging chest never reaches OpenChest.
            if (state == State.Ready && mButton.Raycast(iRay)) { return this; }
            return null;
        }

        public override void Update(float iDeltaTime)
        {
            // Polls ShopManager every frame. The state setter reacts only to changes, and since
            // the state starts at None, the first Update always enables exactly one of the button
            // or the timer. While charging, the timer shows the remaining recharge time each
            // frame.
            base.Update(iDeltaTime);
            state = ShopManager.freeChestAvailable ? State.Ready : State.Charging;
            if (state == State.Charging) { mTimer.displayedTimeSpan = ShopManager.freeChestRechargeTimeLeft; }
        }


        /// <summary>
        /// Declared virtual rather than override, so it hides ChestItem.UpdateGuiPosition.
        /// ChestItem.ResetSize still runs the chest layout, and this method is called separately.
        /// The button and timer are right-aligned 0.065 from the edge and centred vertically.
        /// </summary>
        protected virtual void UpdateGuiPosition()
        {
            var buttonMargins = new Vector2(-0.065f, -0.03f);
            mButton.localPosition = new Vector3(
                mWidth + buttonMargins.x - mButton.bounds.extents.x,
                -height * 0.5f,
                -0.1f);
            mTimer.localPosition = new Vector3(
                mWidth + buttonMargins.x - mButton.bounds.extents.x,
                -height * 0.5f,
                -0.1f);
        }

        private GuiComplexButton mButton;
        private GuiTimer mTimer;

        private State state
        {
            get { return mState; }
            set
            {
                if (value == mState) { return; }
                mState = value;
                OnStateChange(value);
            }
        }

        private void OnStateChange(State iValue)
        {
            // Hides both controls, then shows the one for the new state. None leaves both hidden.
            mButton.enabled = false;
            mTimer.enabled = false;
            if (iValue == State.Ready)
            {
                mButton.enabled = true;
            }
            else if (iValue == State.Charging)
            {
                mTimer.enabled = true;
            }
        }

        private State mState = State.None;
        private enum State { None, Ready, Charging }

    }

    /// <summary>
    /// Silver chest row whose button shows a key icon and ShopManager.KeyChestPrice as read when
    /// the row is built. Clicks map to ChestType.Silver.
    /// </summary>
    private class KeyChestItem : ChestItem
    {
        public KeyChestItem(GameObject iRoot, float iWidth) : base(iRoot, iWidth)
        {
            mButton = new GuiComplexButton(mRoot, ButtonTexture.Green, new IconElement(IconElement.IconType.Key), new TextElement(ShopManager.KeyChestPrice.ToString()));
            ResetSize(iWidth);
            UpdateGuiPosition();
        }

        protected override string upperDescriptionTextKey { get { return "ShopWindow_ChestSilver_UpperText"; } }
        protected override string lowerDescriptionTextKey { get { return "ShopWindow_ChestSilver_LowerText"; } }
        protected override string chestTextureLocation { get { return "Gui/Prorotype/Shop Gui/Chest_Iron"; } }
        public override void ResetSize(float iWidth)
        {
            base.ResetSize(iWidth);
            UpdateGuiPosition();
        }
        public override ShopItem RaycastButton(Ray iRay)
        {
            if (mButton.Raycast(iRay)) { return this; }
            return null;
        }

        /// <summary>
        /// Hides ChestItem.UpdateGuiPosition, as the free chest does, and right-aligns the button
        /// 0.065 from the edge at mid-height.
        /// </summary>
        protected void UpdateGuiPosition()
        {
            var buttonMargins = new Vector2(-0.065f, -0.03f);
            mButton.localPosition = new Vector3(
                mWidth + buttonMargins.x - mButton.bounds.extents.x,
                -height * 0.5f,
                -0.1f);
        }

        private GuiComplexButton mButton;
    }

    /// <summary>
    /// Gold chest row whose button shows a gem icon and ShopManager.GoldChestPrice as read at build
    /// time. Clicks map to ChestType.Gold.
    /// </summary>
    private class GemChestItem : ChestItem
    {
        public GemChestItem(GameObject iRoot, float iWidth) : base(iRoot, iWidth)
        {
            mButton = new GuiComplexButton(mRoot, ButtonTexture.Green, new IconElement(IconElement.IconType.Gem), new TextElement(ShopManager.GoldChestPrice.ToString()));
            ResetSize(iWidth);
            UpdateGuiPosition();
        }

        protected override string upperDescriptionTextKey { get { return "ShopWindow_ChestGold_UpperText"; } }
        protected override string lowerDescriptionTextKey { get { return "ShopWindow_ChestGold_LowerText"; } }
        protected override string chestTextureLocation { get { return "Gui/Prorotype/Shop Gui/Chest_Gold"; } }
        public override void ResetSize(float iWidth)
        {
            base.ResetSize(iWidth);
            UpdateGuiPosition();
        }
        public override ShopItem RaycastButton(Ray iRay)
        {
            if (mButton.Raycast(iRay)) { return this; }
            return null;
        }

        /// <summary>
        /// Runs after ChestItem's layout through ResetSize and places only the button,
        /// right-aligned at mid-height.
        /// </summary>
        protected virtual void UpdateGuiPosition()
        {
            var buttonMargins = new Vector2(-0.065f, -0.03f);
            mButton.localPosition = new Vector3(
                mWidth + buttonMargins.x - mButton.bounds.extents.x,
                -height * 0.5f,
                -0.1f);
        }

        private GuiComplexButton mButton;
    }

    /// <summary>
    /// Store product row 0.408 tall. It keeps the InAppProduct used for the purchase, an optional
    /// picture and two text lines. The upper line is anchored at its bottom and the lower, in a
    /// high-resolution font, at its top, so each grows away from its anchor point.
    /// </summary>
    private abstract class InAppItem : ShopItem
    {
        public InAppItem(GameObject iRoot, InAppProduct iProduct, float iWidth) : base(iRoot)
        {
            product = iProduct;

            mUpperDescriptionTextMesh = CreateTextMesh();
            mUpperDescriptionTextMesh.transform.localScale = new Vector3(.01076973f, .01148812f, .01148812f);
            mUpperDescriptionTextMesh.alignment = TextAlignment.Center;
            mUpperDescriptionTextMesh.anchor = TextAnchor.LowerCenter;

            mLowerDescriptionTextMesh = CreateTextMesh("Gui/Font/GOTHICB HiRes");
            mLowerDescriptionTextMesh.transform.localScale = Vector3.one * 0.013f;
            mLowerDescriptionTextMesh.alignment = TextAlignment.Center;
            mLowerDescriptionTextMesh.anchor = TextAnchor.UpperCenter;
        }
        protected override string backplateTextureLocation { get { return "Gui/Prorotype/Shop Gui/ShopItem Pack New Backplate"; } }
        protected override bool backplateMeshIsPlane { get { return true; } }
        public override float height { get { return base.height * 1.02f; } }

        public override void ResetSize(float iWidth)
        {
            base.ResetSize(iWidth);
            mWidth = iWidth;
            UpdateGuiPosition();
        }

        protected virtual void UpdateGuiPosition()
        {
            // Skips the picture while mTextureGO is null. Subclasses assign it before their first
            // ResetSize.
            if (mTextureGO != null)
            {
                var textureBounds = mTextureGO.GetComponent<MeshRenderer>().bounds;
                var margins = new Vector2(0.04f, -0.0f);

                mTextureGO.transform.localPosition = new Vector3(
                    textureBounds.extents.x + margins.x,
                    -height * 0.5f + margins.y,
                    -0.1f);
            }

            // Both texts are centred 0.015 right of the row middle, and the lower one sits
            // slightly nearer in z.
            mUpperDescriptionTextMesh.transform.localPosition = new Vector3(
                mWidth * 0.5f + 0.015f,
                -height * 0.5f + 0.025f,
                -0.1f);

            mLowerDescriptionTextMesh.transform.localPosition = new Vector3(
                mWidth * 0.5f + 0.015f,
                -height * 0.5f + 0.035f,
                -0.07f);
        }

        protected GameObject mTextureGO;
        protected TextMesh mUpperDescriptionTextMesh;
        protected TextMesh mLowerDescriptionTextMesh;

        protected float mWidth;

        public readonly InAppProduct product;

        protected abstract string chestTextureLocation { get; }
    }

    /// <summary>
    /// Gem product row. A static count of live gem rows picks its picture, and the button shows a
    /// price or, when built as a placeholder, a no-WiFi icon.
    /// </summary>
    private class GemInAppItem : InAppItem
    {
        public GemInAppItem(GameObject iRoot, InAppProduct iProduct, bool iIsPlaceholder, float iWidth) : base (iRoot, iProduct, iWidth)
        {
            // Counted before the picture is chosen, so the Nth live gem row loads picture N.
            // Destroy undoes the count.
            mTotalGemItems += 1;

            string price;
            // The label is the price followed by the currency symbol, falling back to the currency
            // code when the symbol is null or empty.
            if (!string.IsNullOrEmpty(iProduct.currencySymbol)){ price = iProduct.price + iProduct.currencySymbol; }
            else { price = iProduct.price + iProduct.currencyCode; }

            // Placeholder rows still return themselves on click. ProcessShopItemClick then shows
            // the no-internet notice instead of purchasing.
            if (!iIsPlaceholder) { mButton = new GuiComplexButton(mRoot, ButtonTexture.Green, new TextElement(price)); }
            else { mButton = new GuiComplexButton(mRoot, ButtonTexture.Green, new IconElement(IconElement.IconType.NoWiFi){ scale = 0.13f}); }

            mUpperDescriptionTextMesh.text = iProduct.name;
            mLowerDescriptionTextMesh.text = "x" + iProduct.inAppValue;
            mLowerDescriptionTextMesh.color = new Color32(232, 224, 002, 255);

            mTextureGO = LoadGemInAppTexture(mRoot,
                Mathf.Clamp(mTotalGemItems, 1, 4)); //can't have more pictures, so we max out at 4

            ResetSize(iWidth);
            UpdateGuiPosition();
        }

        protected override string chestTextureLocation { get { return "Gui/Prorotype/Shop Gui/InAppIcon/InAppIcon_"; } }

        public override void ResetSize(float iWidth)
        {
            base.ResetSize(iWidth);
            UpdateGuiPosition();
        }

        public override ShopItem RaycastButton(Ray iRay)
        {
            if (mButton.Raycast(iRay)) { return this; }
            return null;
        }

        /// <summary>
        /// Hides InAppItem.UpdateGuiPosition. InAppItem.ResetSize lays out the picture and texts,
        /// and this method then right-aligns the button at mid-height.
        /// </summary>
        protected void UpdateGuiPosition()
        {
            var buttonMargins = new Vector2(-0.065f, -0.03f);
            mButton.localPosition = new Vector3(
                mWidth + buttonMargins.x - mButton.bounds.extents.x,
                -height * 0.5f,
                -0.1f);
        }

        public override void Destroy()
        {
            // Decrements the shared count before destroying the GameObjects, so picture numbering
            // starts again at 1 after a full Clear.
            mTotalGemItems -= 1;
            base.Destroy();
        }

        private GuiComplexButton mButton;
        /// <summary>
        /// Shared by all instances. It counts gem rows built and not yet destroyed.
        /// </summary>
        private static int mTotalGemItems;

        private GameObject LoadGemInAppTexture(GameObject iRoot, int iPictureIndex)
        {
            // Appends the index to the icon path prefix, so index 2 loads InAppIcon_2. The plane
            // is then scaled to 0.43.
            var tmpGameObject = ResourceUtils.AssemblePlaneGOFromTexture(chestTextureLocation + iPictureIndex, ResourceUtils.MaterialType.Gui, "Chest Picture");
            tmpGameObject.transform.parent = iRoot.transform;
            tmpGameObject.layer = (int)Layers.GUI;
            tmpGameObject.transform.localScale *= 0.43f;
            return tmpGameObject;
        }
    }

    /// <summary>
    /// Standard-height row that shows a message over a stretched backplate. The text is placed once
    /// in the constructor, so a later ResetSize rebuilds only the backplate.
    /// </summary>
    private class DebugItem : ShopItem
    {
        public DebugItem(GameObject iRoot, float iWidth, string iDebugMessage) : base(iRoot)
        {
            mTextMesh = CreateTextMesh();
            mTextMesh.text = iDebugMessage;
            mTextMesh.transform.localPosition = new Vector3(iWidth * 0.5f, -height * 0.5f, -0.1f);
            ResetSize(iWidth);
        }

        protected override string backplateTextureLocation { get { return "Gui/Prorotype/Shop Gui/ShopItem Backplate"; } }
        protected override bool backplateMeshIsPlane { get { return false; } }

        private TextMesh mTextMesh;
    }

    /// <summary>
    /// Holds one click category from Type, fixed at construction.
    /// </summary>
    private class SliderClick
    {
        public enum Type { PackItem, FreeChest, KeyChest, GemChest, InApp }
        public readonly Type type;
        public SliderClick(Type iType)
        {
            type = iType;
        }
    }
}
