/*
 * Builds a popup that explains why a price cannot be paid and offers ways to get the missing
 * amount. SuggestionStrategy.CreateStrategy finds the first unaffordable category of the price and
 * returns the shortfall entries, a description and a list of SuggestionAction objects.
 * SuggestionPopup turns each entry into a price icon and each action into a
 * SuggestingActionElement row. UpdateGuiPositions stacks everything from the top down and then
 * recenters it vertically. A click on a row's button disables the popup and then passes that row's
 * action to the handler the caller supplied.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class SuggestionPopup : GuiPopup
{
    /// <summary>
    /// Receives the action of the row the player tapped; the popup is already disabled when it
    /// runs.
    /// </summary>
    public delegate void ProcessActionHandler( SuggestionAction iSuggestionAction );

    private readonly ProcessActionHandler mActionHandler;

    private TextMeshShadow mHeaderText;
    private TextMeshShadow mDescriptionText;
    private GuiPriceIcon[] mPriceIcons;
    private SuggestingActionElement[] mSuggestingActionElements;

    public SuggestionPopup( Camera iGuiCamera, CastleManager.Price iPrice, ProcessActionHandler iActionHandler, bool iInRunSuggestion = false ) : base( iGuiCamera )
	{
        mActionHandler = iActionHandler;

		CreateBackground();
		CreateCloseButton();

        // The strategy supplies the description, the shortfall entries for the icons and the
        // actions; the popup reads it only here and does not keep it.
        var lSuggestionStrategy = SuggestionStrategy.CreateStrategy( iPrice, iInRunSuggestion );

        mHeaderText = new TextMeshShadow("Gui/Font/GOTHICB HiRes");
        mHeaderText.layer = Layer;
        mHeaderText.parent = mRoot.transform;
        mHeaderText.localScale = Vector3.one * 0.010f;
        mHeaderText.anchor = TextAnchor.MiddleCenter;
        mHeaderText.text = "Get More:";

        mDescriptionText = new TextMeshShadow();
        mDescriptionText.layer = Layer;
        mDescriptionText.parent = mRoot.transform;
        mDescriptionText.localScale = Vector3.one * 0.012f;
        mDescriptionText.anchor = TextAnchor.MiddleCenter;
        mDescriptionText.alignment = TextAlignment.Left;
        mDescriptionText.text = lSuggestionStrategy.description;
        mDescriptionText.color = new Color32( 225, 196, 68, 255 );

        // Creates one icon per shortfall entry, each shown in its unavailable look; the Select
        // here is what enumerates the strategy's deferred Where query.
        mPriceIcons = lSuggestionStrategy.priceResources.Select( _item => new GuiPriceIcon( mRoot, _item.resourceType, _item.value, 0.18f ) ).ToArray();
        foreach ( GuiPriceIcon priceIcon in mPriceIcons ) {
            priceIcon.displayedAsUnavailable = true;
        }

        mSuggestingActionElements = lSuggestionStrategy.suggestionActions.Select( _item => SuggestingActionElement.Create( mRoot, _item ) ).ToArray();
        // Every row except the last gets a separator. With three rows, rows 0 and 1 show one; with
        // zero rows the bound is -1 and the loop does nothing.
        for ( int i = 0; i < mSuggestingActionElements.Length - 1; i++ ) {
            mSuggestingActionElements[ i ].enableSeparator = true;
        }
        
		UpdateGuiPositions();
	}
	
	protected override string popupName
	{
		get { return "Suggestions"; }
	}

	/// <summary>
	/// Lays out from the top down: lContentHeightPointer starts at 0 and drops by fixed steps,
	/// scaled by mScale, for the header, the icon band and each action row. The final pointer is
	/// minus the content height, so every element is shifted up by half of it and the backplate is
	/// sized to it. This centers the content on y = 0.
	/// </summary>
	public override void UpdateGuiPositions()
	{
		base.UpdateGuiPositions();

        Vector3 lViewPortBottomLeftPos = mGuiCamera.ViewportToWorldPoint( new Vector3( 0.0f, 0.0f,0.0f ) );
        Vector3 lViewPortTopRightPos = mGuiCamera.ViewportToWorldPoint( new Vector3( 1.0f, 1.0f,0.0f ) );
        float lViewPortWidth = Mathf.Abs( lViewPortBottomLeftPos.x - lViewPortTopRightPos.x );

		float lContentHeightPointer = 0.0f;
		
        Vector3 lCloseBtnOffset = new Vector3( -0.02f, -0.03f, 0.0f ) * mScale;
		// Placed against y = 0, the current top, at the right edge of the viewport width and
		// pulled in by its half-extents; the final shift moves it to the plate's top-right corner.
		mCloseButton.position			= new Vector3( lViewPortWidth * 0.5f, lContentHeightPointer, -0.6f ) - new Vector3( mCloseButton.bounds.extents.x, mCloseButton.bounds.extents.y, 0.0f ) + lCloseBtnOffset;

        lContentHeightPointer -= 0.13f * mScale;
        mHeaderText.position = new Vector3( 0.0f, lContentHeightPointer, -0.6f );
		
        lContentHeightPointer -= 0.06f * mScale;

        // Splits the width into a 35% part and a 65% part, each minus a 0.1 margin; a width of 2
        // gives lDescriptionWidth 0.6 and lIconsWidth 1.2.
        const float lLeftOffset = 0.1f;
        float lDescriptionWidth = lViewPortWidth * 0.35f - lLeftOffset;
        float lIconsWidth = lViewPortWidth * 0.65f - lLeftOffset;

        // The first icon's bounds set the icon step and the vertical alignment, so this expects at
        // least one price icon; an empty array throws here.
        Bounds iconMaxBounds = mPriceIcons[ 0 ].bounds;
        // The description is centered at W/2 - lIconsWidth/2 - 0.1; with W = 2 that is 1 - 0.6 -
        // 0.1 = 0.3.
        mDescriptionText.position = new Vector3( (lViewPortWidth * 0.5f - lIconsWidth * 0.5f - lLeftOffset), lContentHeightPointer - iconMaxBounds.extents.y, -0.6f );

        // Icons spread over lDescriptionWidth with step = (lDescriptionWidth - icon width) /
        // count. Three icons 0.15 wide in 0.6 give a step of 0.15 and a group span of 0.3 between
        // the first and last centers.
        float lIconMaxStep = (lDescriptionWidth - iconMaxBounds.size.x) / mPriceIcons.Length;
        float lIconGroupWidth = mPriceIcons.Length == 1 ? 0.0f : lIconMaxStep * ( mPriceIcons.Length - 1 );

        // Each icon also sits 0.02 below the one before, and lGroupHeight centers that stagger on
        // the band's midline; a single icon gets no spread.
        float lIconStep = 0.02f;
        float lGroupHeight = mPriceIcons.Length == 1 ? 0.0f : lIconStep * ( mPriceIcons.Length - 1 );

        for ( int i = 0; i < mPriceIcons.Length; ++i ) {

            // Continuing the example with W = 2: lCenterX = -1 + 0.1 + 0.3 - 0.15 = -0.75. This
            // puts the icons at x -0.75, -0.6 and -0.45, with y offsets +0.02, 0 and -0.02 and z
            // values -0.6, -0.67 and -0.74.
            float lCenterX = -lViewPortWidth * 0.5f + lLeftOffset + lDescriptionWidth * 0.5f - lIconGroupWidth * 0.5f;
            mPriceIcons[ i ].position = new Vector3( lCenterX + i * lIconMaxStep,
                    lContentHeightPointer - iconMaxBounds.extents.y + lGroupHeight * 0.5f - lIconStep * i,
                    -0.6f + i * - 0.07f );
        }

        // Reserves 0.22 × mScale for the icon band before the action rows start.
        lContentHeightPointer -= 0.22f * mScale;

        // Each row takes 0.16 × mScale of height, sits in the middle of that slot and is laid out
        // 0.16 narrower than the viewport.
        foreach (SuggestingActionElement suggestingActionElement in mSuggestingActionElements) {
            lContentHeightPointer -= 0.08f * mScale;

            suggestingActionElement.UpdateGuiPosition( lViewPortWidth - 0.16f );
            suggestingActionElement.position = new Vector3( 0.0f, lContentHeightPointer, -0.6f );

            lContentHeightPointer -= 0.08f * mScale;
        }

        // Bottom margin; after it, -lContentHeightPointer is the full content height.
        lContentHeightPointer -= 0.05f * mScale;

        // Shifting up by half the height puts the top at +h/2 and the bottom at -h/2; a final
        // pointer of -1.0 moves every element up 0.5.
        Vector3 lY2ZeroOffset = new Vector3( 0.0f, -lContentHeightPointer * 0.5f, 0.0f );
        mCloseButton.position += lY2ZeroOffset;
        mHeaderText.position += lY2ZeroOffset;
        mDescriptionText.position += lY2ZeroOffset;
        foreach ( GuiPriceIcon priceIcon in mPriceIcons ) {
            priceIcon.position += lY2ZeroOffset;
        }
        foreach ( SuggestingActionElement suggestingActionElement in mSuggestingActionElements ) {
            suggestingActionElement.position += lY2ZeroOffset;
        }

        Vector2 lBackplaneSize = new Vector2( lViewPortWidth, -lContentHeightPointer );

        // The plate uses the measured content height and the full viewport width, so its height
        // grows with the number of rows.
        mBackplate.transform.position = lBackplaneSize * 0.5f;
        mBackplate.transform.position += new Vector3( 0.0f, 0.0f, - 0.5f );

        mBackplateMeshFilter.mesh = GenerateBackplateMesh( lBackplaneSize );
	}
	
	/// <summary>
	/// A close-button hit disables the popup, and the row checks below still run afterwards.
	/// </summary>
	protected override void OnInputClick( Ray iTouchRay )
	{
		if ( mCloseButton.Raycast( iTouchRay ) )
		{
			Disable();
		}


        if ( mSuggestingActionElements == null )
        {
            return;
        }
        
        foreach ( SuggestingActionElement suggestingActionElement in mSuggestingActionElements )
		{
			if ( suggestingActionElement.Raycast( iTouchRay ) )
            {
                // The action is read from the row before Disable is called and passed to the
                // caller's handler afterwards.
                SuggestionAction suggestionActionCache = suggestingActionElement.suggestionAction;
                Disable();
                mActionHandler.Invoke( suggestionActionCache );
            }
		}
	}
    


    /// <summary>
    /// One action row: a description on the left, a blue button labelled with actionText on the
    /// right, and a separator. All of them sit under the row's own root, which is parented to the
    /// popup root, so setting position moves the whole row.
    /// </summary>
    private class SuggestingActionElement
    {
        protected GameObject mRoot;

        protected TextMeshShadow mDescriptionText;
        protected GuiComplexButton mComplexButton;
        protected GameObject mSeparator;

        public SuggestingActionElement( GameObject iRoot, SuggestionAction iSuggestionAction )
        {
            suggestionAction = iSuggestionAction;

            mRoot = new GameObject( "Suggesting Action Root" );
            mRoot.layer = Layer;
            mRoot.transform.parent = iRoot.transform;

            mDescriptionText = new TextMeshShadow();
            mDescriptionText.layer = Layer;
            mDescriptionText.parent = mRoot.transform;
            mDescriptionText.localScale = Vector3.one * 0.011f;
            mDescriptionText.anchor = TextAnchor.MiddleLeft;
            mDescriptionText.alignment = TextAlignment.Left;
            mDescriptionText.text = iSuggestionAction.text;

            mComplexButton = new GuiComplexButton( mRoot,
                ButtonTexture.Blue,
                0.12f,
                new TextElement( iSuggestionAction.actionText ) { scale =  0.0123f } );

            // Built from a GUI texture plane; the constructor hides it, and the popup turns it on
            // for every row except the last.
            mSeparator = ResourceUtils.AssemblePlaneGOFromTexture( "Gui/Prorotype/Popup Gui/Suggestion_Separator", ResourceUtils.MaterialType.Gui, "Suggestion Separator" );
            mSeparator.layer = Layer;
            mSeparator.transform.parent = mRoot.transform;
            mSeparator.transform.localScale = new Vector3( 0.8f, 0.015f, 0.01f );
            
            enableSeparator = false;
        }

        /// <summary>
        /// Debug resource display actions get the subclass that also shows the player's amounts;
        /// every other action gets a plain row.
        /// </summary>
        public static SuggestingActionElement Create( GameObject iRoot, SuggestionAction iSuggestionAction )
        {
            if ( iSuggestionAction is SuggestionDebugResourceDisplay ) {
                return new SuggestingActionDebugResource( iRoot, iSuggestionAction as SuggestionDebugResourceDisplay );
            }

            return new SuggestingActionElement( iRoot, iSuggestionAction );
        }
        

        public SuggestionAction suggestionAction { get; private set; }
        
        public bool enableSeparator
        {
            set { mSeparator.SetActive( value ); }
        }
        
        public Vector3 position
        {
            get { return mRoot.transform.position; }
            set { mRoot.transform.position = value; }
        }
		

        /// <summary>
        /// iWidth is centered on the row root. The text starts at the left edge (MiddleLeft
        /// anchor), the button is pulled in by its half-extents so its right side meets the right
        /// edge, and the separator uses a fixed local offset.
        /// </summary>
        public virtual void UpdateGuiPosition( float iWidth )
        {
            mDescriptionText.localPosition = new Vector3( -iWidth * 0.5f, 0.0024f, -0.1f );
            mComplexButton.localPosition = new Vector3( iWidth * 0.5f - mComplexButton.bounds.extents.x, 0.0f, -0.1f );
            mSeparator.transform.localPosition = new Vector3( -0.1603f, -0.081f, -0.1f );
        }
		
		/// <summary>
		/// Only the button is hit-tested; taps on the description or separator do not count.
		/// </summary>
		public bool Raycast( Ray iRay )
		{
            return mComplexButton.Raycast( iRay );
		}
    }
    

    /// <summary>
    /// Row for one insufficient resource. Besides the base row, it shows a resource icon and three
    /// text columns: the player's current amount, the entry's value and the amount from the last
    /// run. Its button is switched off.
    /// </summary>
    private class SuggestingActionDebugResource : SuggestingActionElement
    {

        private GuiPriceIcon mIcon;
        private TextMeshShadow mCurrentResText;
        private TextMeshShadow mRequiedResText;
        private TextMeshShadow mLastSessionResText;

        public SuggestingActionDebugResource( GameObject iRoot, SuggestionDebugResourceDisplay iSuggestionAction ) : base( iRoot, iSuggestionAction )
        {
            mCurrentResText = new TextMeshShadow();
            mCurrentResText.layer = Layer;
            mCurrentResText.parent = mRoot.transform;
            mCurrentResText.localScale = Vector3.one * 0.011f;
            mCurrentResText.anchor = TextAnchor.MiddleLeft;
            mCurrentResText.alignment = TextAlignment.Left;
            mCurrentResText.color = new Color32( 200, 255, 200, 255 );

            int lPlayerResValue = 0;
            PlayerProfile lProfile = ProfileManager.profile;

            // Maps the resource type to the matching profile counter; any type not listed throws
            // ArgumentOutOfRangeException, and the popup is not built.
            switch ( iSuggestionAction.mResource.resourceType ) {
                case Resource.Coins:
                    lPlayerResValue = lProfile.coins;
                    break;
                case Resource.Gems:
                    lPlayerResValue = lProfile.gems;
                    break;
                case Resource.Keys:
                    lPlayerResValue = lProfile.keys;
                    break;
                case Resource.Wood:
                    lPlayerResValue = lProfile.resourcesWood;
                    break;
                case Resource.Stone:
                    lPlayerResValue = lProfile.resourcesStone;
                    break;
                case Resource.Oil:
                    lPlayerResValue = lProfile.resourcesOil;
                    break;
                case Resource.Cobweb:
                    lPlayerResValue = lProfile.resourcesCobweb;
                    break;
                case Resource.Bone:
                    lPlayerResValue = lProfile.resourcesBone;
                    break;
                case Resource.Amber:
                    lPlayerResValue = lProfile.resourcesAmber;
                    break;
                case Resource.Eye:
                    lPlayerResValue = lProfile.resourcesEye;
                    break;
                case Resource.Heart:
                    lPlayerResValue = lProfile.resourcesHeart;
                    break;
                case Resource.Brain:
                    lPlayerResValue = lProfile.resourcesBrain;
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }

            mCurrentResText.text = "Avalible:\n" + lPlayerResValue;

            mRequiedResText = new TextMeshShadow();
            mRequiedResText.layer = Layer;
            mRequiedResText.parent = mRoot.transform;
            mRequiedResText.localScale = Vector3.one * 0.011f;
            mRequiedResText.anchor = TextAnchor.MiddleLeft;
            mRequiedResText.alignment = TextAlignment.Left;
            mRequiedResText.text = "Insufficient:\n" + iSuggestionAction.mResource.value;
            mRequiedResText.color = new Color32( 255, 200, 200, 255 );

            mLastSessionResText = new TextMeshShadow();
            mLastSessionResText.layer = Layer;
            mLastSessionResText.parent = mRoot.transform;
            mLastSessionResText.localScale = Vector3.one * 0.011f;
            mLastSessionResText.anchor = TextAnchor.MiddleLeft;
            mLastSessionResText.alignment = TextAlignment.Left;
            mLastSessionResText.color = new Color32( 200, 200, 255, 255 );

            string lSessionResText = "Last Run:\n";

            // Shows None when the profile has no last-run list and also when the list has no entry
            // of this type; otherwise shows the first matching entry's value.
            if ( ProfileManager.profile.lastRunResources == null ) {
                lSessionResText += "None";
            }
            else {
                CastleManager.PriceConstructor lSessionResource = ProfileManager.profile.lastRunResources.FirstOrDefault( _item => _item.resourceType == iSuggestionAction.mResource.resourceType );

                if ( lSessionResource == null ) {
                    lSessionResText += "None";
                }
                else {
                    lSessionResText += lSessionResource.value;
                }
            }

            mLastSessionResText.text = lSessionResText;

            mIcon = new GuiPriceIcon( mRoot, iSuggestionAction.mResource.resourceType, iSuggestionAction.mResource.value, 0.12f );
            mIcon.displayedAsUnavailable = true;

            mComplexButton.enabled = false;
        }
        
        /// <summary>
        /// Places the icon and the three text columns left to right with xPointer. The icon's
        /// center sits half its width in from the left edge, and each text starts 0.07 after the
        /// right edge of the item before it. With iWidth 1.8 and an icon half-width of 0.05, the
        /// icon lands at -0.85 and the first text at -0.73.
        /// </summary>
        public override void UpdateGuiPosition( float iWidth )
        {
            base.UpdateGuiPosition( iWidth );

            float lItemsOffset = 0.07f;

            float xPointer = -iWidth * 0.5f + mIcon.bounds.extents.x;

            mIcon.localPosition = new Vector3( xPointer, 0.0024f, -0.1f );
            xPointer += lItemsOffset + mIcon.bounds.extents.x;       
          
            mCurrentResText.localPosition = new Vector3( xPointer, 0.0024f, -0.1f );
            xPointer += lItemsOffset + mCurrentResText.bounds.size.x;
            
            mRequiedResText.localPosition = new Vector3( xPointer, 0.0024f, -0.1f );
            xPointer += lItemsOffset + mRequiedResText.bounds.size.x;

            mLastSessionResText.localPosition = new Vector3( xPointer, 0.0024f, -0.1f );
            xPointer += lItemsOffset + mLastSessionResText.bounds.size.x;
            
        }
    }
}


/// <summary>
/// Result of deciding what to suggest for an unaffordable price: the shortfall entries shown as
/// icons, a description and the ordered actions that become rows.
/// </summary>
public class SuggestionStrategy
{
    public enum StrategyType
    {
        Resources,
        Gems,
        Coins,
        Keys
    }

    public readonly IEnumerable<CastleManager.PriceConstructor> priceResources;
    public readonly string description;
    public readonly SuggestionAction[] suggestionActions;

    public SuggestionStrategy( IEnumerable<CastleManager.PriceConstructor> iPriceResources, string iDescription, SuggestionAction[] iSuggestionActions )
    {
        priceResources = iPriceResources;
        description = iDescription;
        suggestionActions = iSuggestionActions;
    }



    /// <summary>
    /// Checks resources, then gems, then coins, and returns the strategy for the first category the
    /// player cannot afford. Returns null when every checked category is affordable. An error is
    /// logged only when the coin check is skipped because the price has no coins.
    /// </summary>
    public static SuggestionStrategy CreateStrategy( CastleManager.Price iPrice, bool iInRunSuggestion )
    {
        if ( iPrice.isContainsResources ) {
            List<CastleManager.PriceConstructor> lInsufficientResources;
            bool lCheck = ShopManager.CheckCanAffordPrice( iPrice, out lInsufficientResources, ShopManager.PriceCheck.OnlyResources );

            if ( !lCheck ) {
                return CreateResourcesStrategy( lInsufficientResources );
            }
        }

        if ( iPrice.gems > 0 ) {
            List<CastleManager.PriceConstructor> lInsufficientResources;
            bool lCheck = ShopManager.CheckCanAffordPrice( iPrice, out lInsufficientResources, ShopManager.PriceCheck.OnlyGems );

            if ( !lCheck ) {
                return CreateGemsStrategy( lInsufficientResources, iInRunSuggestion );
            }
        }

        if ( iPrice.coins > 0 ) {
            List<CastleManager.PriceConstructor> lInsufficientResources;
            bool lCheck = ShopManager.CheckCanAffordPrice( iPrice, out lInsufficientResources, ShopManager.PriceCheck.OnlyCoins );

            if ( !lCheck ) {
                return CreateCoinStrategy( lInsufficientResources );
            }
        }
        else {
            Debug.LogError( "SuggestionStrategy: Unable to decide strategy for price: " + iPrice );
        }

        return null;
    }

    private static SuggestionStrategy CreateCoinStrategy( List<CastleManager.PriceConstructor> iInsufficientCoins )
    {
        // Keeps only the coin entries of the shortfall list, as a deferred query.
        IEnumerable<CastleManager.PriceConstructor> lPriceConstructors = iInsufficientCoins.Where( _item => _item.resourceType == Resource.Coins );

        const string lText = "You need more potions to\nbuild castle upgrades.";

        var lActions = new List<SuggestionAction>();
        // Going on a run is always offered first; the chest rows are added only when the shop
        // reports them as available.
        lActions.Add( new SuggestionGoRun( SuggestionGoRun.Reason.GatherPotions ) );

        if ( ShopManager.freeChestAvailable ) {
            lActions.Add( new SuggestionOpenChest( ChestType.Wood ) );
        }

        if ( ShopManager.CheckCanBuySilverChest() ) {
            lActions.Add( new SuggestionOpenChest( ChestType.Silver ) );
        }

        var lResult = new SuggestionStrategy( lPriceConstructors, lText, lActions.ToArray() );

        return lResult;
    }


    private static SuggestionStrategy CreateGemsStrategy( List<CastleManager.PriceConstructor> iInsufficientGems, bool iInRunSuggestion )
    {
        IEnumerable<CastleManager.PriceConstructor> lPriceConstructors = iInsufficientGems.Where( _item => _item.resourceType == Resource.Gems );

        const string lText = "You need more Gems to purchase this.";

        var lActions = new List<SuggestionAction>();
        // During a run the go-run suggestion is left out, so the result can have no actions at all
        // if no in-app product is found.
        if ( !iInRunSuggestion ) {
            lActions.Add( new SuggestionGoRun( SuggestionGoRun.Reason.GatherGems ) );
        }

        // The in-app product is looked up from the value of the first gem entry.
        CastleManager.PriceConstructor lGemsResourcePriceConstructor = lPriceConstructors.FirstOrDefault();
        if ( lGemsResourcePriceConstructor != null ) {
            InAppProduct lInAppSuggestion = ShopManager.GetGemsInAppSuggestion( lGemsResourcePriceConstructor.value );

            if ( lInAppSuggestion != null ) {
                lActions.Add( new SuggestionBuyInApp( lInAppSuggestion ) );
            }
        }

        var lResult = new SuggestionStrategy( lPriceConstructors, lText, lActions.ToArray() );

        return lResult;
    }


    private static SuggestionStrategy CreateResourcesStrategy( List<CastleManager.PriceConstructor> iInsufficientResources )
    {
        // Coins and gems are filtered out; each remaining entry yields both an icon and a debug
        // display row, placed before the run and chest rows.
        IEnumerable<CastleManager.PriceConstructor> lPriceConstructors = iInsufficientResources.Where( _item => _item.resourceType != Resource.Coins && _item.resourceType != Resource.Gems );

        const string lText = "You need those resources to\nbuild castle upgrades.";

        var lActions = new List<SuggestionAction>();

        foreach ( var lResourcePriceConstructor in lPriceConstructors ) {
            lActions.Add( new SuggestionDebugResourceDisplay( lResourcePriceConstructor ) );
        }

        lActions.Add( new SuggestionGoRun( SuggestionGoRun.Reason.GatherResources ) );

        if ( ShopManager.freeChestAvailable ) {
            lActions.Add( new SuggestionOpenChest( ChestType.Wood ) );
        }

        if ( ShopManager.CheckCanBuySilverChest() ) {
            lActions.Add( new SuggestionOpenChest( ChestType.Silver ) );
        }

        var lResult = new SuggestionStrategy( lPriceConstructors, lText, lActions.ToArray() );

        return lResult;
    }
}


/// <summary>
/// Content for one row: text is the row's description and actionText is the button label; each
/// subclass sets them in its constructor.
/// </summary>
public abstract class SuggestionAction
{
    public string text;
    public string actionText;
}

/// <summary>
/// Sets neither text nor actionText, so both stay null; its row shows the resource data instead.
/// </summary>
public class SuggestionDebugResourceDisplay : SuggestionAction
{
    public readonly CastleManager.PriceConstructor mResource;

    public SuggestionDebugResourceDisplay( CastleManager.PriceConstructor iPriceResource )
    {
        mResource = iPriceResource;
    }
}

public class SuggestionOpenChest : SuggestionAction
{
    public readonly ChestType type;

    public SuggestionOpenChest( ChestType iType )
    {
        type = iType;
        text = GetText( iType );
        actionText = "Open";
    }

    /// <summary>
    /// Gold, like any type not listed, yields null text.
    /// </summary>
    public string GetText( ChestType iType )
    {
        switch ( iType ) {
            case ChestType.Wood:
                return "Your Free chest is ready!\nOpen it to get some resources.";

            case ChestType.Silver:
                return "You have unused key!\nOpen silver chest to get a bunch\nof resources.";

            case ChestType.Gold:
                break;
        }

        return null;
    }
}

public class SuggestionGoRun : SuggestionAction
{
    public enum Reason
    {
        GatherResources,
        GatherPotions,
        GatherGems
    }
    
    public SuggestionGoRun( Reason iReason )
    {
        text = GetText( iReason );
        actionText = "Run";
    }

    public string GetText( Reason iReason )
    {
        switch ( iReason ) {
            case Reason.GatherResources:
                return "Go Run and catch Igor with\nmutation to gather resources.";

            case Reason.GatherPotions:
                return "Go Run and collect potions.";

            case Reason.GatherGems:
                return "Go Run and watch for gem drops.";
        }

        return null;
    }
}

public class SuggestionBuyInApp : SuggestionAction
{
    public readonly InAppProduct product;

    public SuggestionBuyInApp( InAppProduct iProduct )
    {
        product = iProduct;
        // The button label is the price followed by the currency symbol, or by the currency code
        // when the symbol is null or empty; price 4.99 with symbol € gives 4.99€.
        actionText = string.IsNullOrEmpty( iProduct.currencySymbol ) ? ( iProduct.price + iProduct.currencyCode ) : ( iProduct.price + iProduct.currencySymbol );
        this.text = "Purchase "+ iProduct.name +"\n" + iProduct.inAppValue + " Gems";
    }
}
