/*
 * Builds and drives the resurrection popup: a private orthographic camera on layer 5 renders a
 * backplate, header texts, a price button, a close button, a countdown badge and at most one
 * challenge display, all under one root. Setting enable to true runs OnEnable, which rebuilds the
 * price button from resurrectionPrice, picks the challenge to show, lays everything out and
 * restarts both the appearance animation and the countdown. The owner calls Update each frame and
 * passes touches to ProcessInput. The two public delegates report the player's choice, and the
 * countdown's expiry also calls ReturnToMenu. Layout is recomputed one frame after any change in
 * screen size.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class ResurrectionGui
{
	/// <summary>
	/// Rendering layer shared by every object built here; the camera's culling mask admits only
	/// this layer, so an object left on another layer is not drawn by it.
	/// </summary>
	private const int				Layer									= 5;
	/// <summary>
	/// Countdown length in seconds. UpdateTimer ends the wait once less than 1 s remains, so with
	/// 9.6 the expiry comes 8.6 s after the appearance animation finishes.
	/// </summary>
	private const float				Timeout									= 9.6f;
	private const float				AnimationAppearanceTime					= 0.7f;
	/// <summary>
	/// Used in two ways: as the 0.5 s step that staggers when challenge displays start updating,
	/// and as the y position of the first challenge display.
	/// </summary>
	private const float				DisplayChallengesAfterCompletion		= 0.5f;
	private const float				BackplateScale							= 0.34f;
	public readonly Camera 			mGuiCamera;
	/// <summary>
	/// Multiplier applied to the backplate, picture, button and generated mesh sizes; at 1.0 it
	/// leaves them unchanged.
	/// </summary>
	private readonly float 			mScale 									= 1.0f;
	private readonly GameObject		mRoot;
	private readonly GameObject		mBackplate;
	private readonly GuiButton		mMenuButton;
	private readonly ResurrectionTimerGui	mTimerGui;
 	public System.Action 			ReturnToMenu;
 	public System.Action 			ResurrectRunner;
	
	/// <summary>
	/// Starts true so that the constructor's enable = false passes the setter's equality check and
	/// really switches the camera and backplate off.
	/// </summary>
	private bool 					mEnabled = true;
	private AnimationCurve			mAnimationBackgroundScaleX;
	private AnimationCurve			mAnimationBackgroundScaleY;
	private AnimationCurve			mAnimationObjectsAlpha;
	private AnimationCurve			mAnimationButtonAlpha;
	private GuiComplexButton 		mResurrectionButton;
	private GuiComplexButton 		mMovieButton;
	/// <summary>
	/// Set by Update when the screen size changes; the layout pass then runs at the start of the
	/// next Update.
	/// </summary>
	private bool					mUpdateGuiElementsPositions				= false;
	private Vector2 				mLastScreenSize 						= Vector2.zero;
	/// <summary>
	/// Ensures only the first Began touch records a start position, until an Ended or Canceled
	/// touch clears it.
	/// </summary>
	private bool					mTouchBegan								= false;
	private Vector2					mInitialTouchPosition;
	private TextMeshShadow 			mHeader;
	private TextMesh 				mSubHeader;
	private TextMesh 				mGetText;
	private GameObject				mEnergyPlusPicture;
	private float					mTimer									= 0.0f;
	private GuiChallengeDisplay[] 	mDisplayedChallenges					= null;
	private TextMeshShadow 			mChallengesHeader;
	/// <summary>
	/// Seconds since the last OnEnable; it drives the staggered start of challenge display updates.
	/// </summary>
	private float					mChallengesAnimation					= 0f;
	private const float				InputMapClickPositionTolerance			= 0.175f;
	private float					mAnimationTimer;
	private bool					mAnimationActive;
	/// <summary>
	/// Backplate scale right after construction. Layout restores it before measuring bounds, and
	/// the appearance animation multiplies it.
	/// </summary>
	private Vector3					mOriginalBackplateScale;
	private GameObject				mTextRoot;
	private float					mResurrectionObjectsTransparency;
	private MeshRenderer			mEnergyPlusPictureRenderer;
	
	/// <summary>
	/// Order matters here: the camera and root come first because everything else is parented to
	/// the root, and the backplate must exist before enable and UpdateGuiPositions read its bounds.
	/// No price button exists until the popup is first enabled, so the layout steps that use it are
	/// skipped here.
	/// </summary>
	public ResurrectionGui()
	{
		mGuiCamera 							= SetupGuiCamera();
		mRoot								= CreateRoot( mGuiCamera );
		
		mAnimationBackgroundScaleX 			= CurveConfig.LoadCurveConfig("Gui/Prorotype/Resurrection Gui/Animation_BackplateScaleX");
		mAnimationBackgroundScaleY 			= CurveConfig.LoadCurveConfig("Gui/Prorotype/Resurrection Gui/Animation_BackplateScaleY");
		mAnimationObjectsAlpha     			= CurveConfig.LoadCurveConfig("Gui/Prorotype/Resurrection Gui/Animation_ObjectsAlpha");
		mAnimationButtonAlpha				= CurveConfig.LoadCurveConfig("Gui/Prorotype/Resurrection Gui/Animation_ButtonAlpha");
		
		mBackplate 							= CreateResurrectionBackplate( mRoot );
		mTimerGui							= new ResurrectionTimerGui( mRoot );
		
		mTextRoot 							= new GameObject("Text Root");
		mTextRoot.transform.parent 			= mRoot.transform;
		mTextRoot.transform.localPosition 	= Vector3.zero;
		
		mEnergyPlusPicture 					= CreateEnergyPlusPicture( mTextRoot, out mEnergyPlusPictureRenderer );
				
		mHeader								= new TextMeshShadow("Gui/Font/GOTHICB HiRes");
		mHeader.text 						= TextManager.GetText("Resurrection_Resurrect");
		mHeader.alignment 					= TextAlignment.Center;
		mHeader.anchor 						= TextAnchor.UpperCenter;
		mHeader.parent						= mTextRoot.transform;
		mHeader.localScale 					*= 0.014f;
		mHeader.layer						= ResurrectionGui.Layer;
		
		mSubHeader 							= TextMeshCreator.Create("Gui/Font/GOTHICB HiRes");
		mSubHeader.text						= TextManager.GetText("Resurrection_ContinueRun");
		mSubHeader.alignment				= TextAlignment.Center;
		mSubHeader.anchor					= TextAnchor.UpperCenter;
		mSubHeader.transform.parent			= mTextRoot.transform;
		mSubHeader.transform.localScale 	*= 0.00775f;
		mSubHeader.gameObject.layer			= ResurrectionGui.Layer;
		mSubHeader.color					= new Color32( 254, 211, 80, Byte.MaxValue );
		
		mGetText 							= TextMeshCreator.Create("Gui/Font/GOTHICB HiRes");
		mGetText.text						= TextManager.GetText("Resurrection_Get");
		mGetText.alignment					= TextAlignment.Center;
		mGetText.anchor						= TextAnchor.LowerLeft;
		mGetText.transform.parent			= mTextRoot.transform;
		mGetText.transform.localScale 		*= 0.013f;
		mGetText.gameObject.layer			= ResurrectionGui.Layer;
		mGetText.color						= new Color32( 107, 227, 76, Byte.MaxValue );
		
		mChallengesHeader					= new TextMeshShadow(null);
		mChallengesHeader.text 				= TextManager.GetText("Resurrection_AlmoustThere");
		mChallengesHeader.alignment 		= TextAlignment.Center;
		mChallengesHeader.anchor 			= TextAnchor.MiddleCenter;
		mChallengesHeader.parent			= mRoot.transform;
		mChallengesHeader.localScale 		*= 0.025f;
		mChallengesHeader.layer				= ResurrectionGui.Layer;
		mChallengesHeader.enable			= false;
		
		mMenuButton 						= new GuiButton(mRoot, null);
		mMenuButton.buttonName				= "Gui Resurrection Menu Button";
		mMenuButton.material 				= ResourceUtils.LoadMaterial( ResourceUtils.MaterialType.GuiAlpha );
		mMenuButton.texture 				= Resources.Load("Gui/Prorotype/Buttons/Button_Close_Inactive") as Texture2D;
		mMenuButton.localPosition 			= new Vector3( -0.21f, -0.506f, 0.0f ) * mScale;
		mMenuButton.size 					= 0.15f;
		mMenuButton.layer					= ResurrectionGui.Layer;
		mMenuButton.material.SetFloat( "_Alpha", 1.0f );
		
		enable 								= false;
		UpdateGuiPositions();
	}
	
	public bool enable
	{
		get
		{
			return mEnabled;
		}
		
		set
		{
			// Repeated assignments of the same value are ignored, so OnEnable runs only on a
			// change from false to true.
			if (mEnabled == value)
				return;
			
			mEnabled = value;
			mGuiCamera.enabled = value;
			mGuiCamera.gameObject.SetActive(value);
			mBackplate.SetActive(value);
			
			// Disabling hides the buttons and challenge displays along with the camera; the next
			// OnEnable destroys and rebuilds them.
			if (value)
				OnEnable();
		}
	}
	
	/// <summary>
	/// Read only when OnEnable builds the price button, so it must be set before enabling; a later
	/// change appears at the next enable.
	/// </summary>
	public int resurrectionPrice
	{
		get; set;
	}
	
	private float resurrectionObjectsTransparency
	{
		get
		{
			return mResurrectionObjectsTransparency;
		}
		
		set
		{
			// The value is clamped to 0..1, and an unchanged value returns early, so materials and
			// colours are not rewritten on every frame.
			float wValue		= Mathf.Clamp01(value);
			if (mResurrectionObjectsTransparency == wValue)
				return;
			mResurrectionObjectsTransparency		= wValue;
			
			mHeader.alpha									= wValue;
			mSubHeader.color 								= new Color(mSubHeader.color.r, mSubHeader.color.g, mSubHeader.color.b, wValue);
			mGetText.color									= new Color(mGetText.color.r, mGetText.color.g, mGetText.color.b, wValue);
			mEnergyPlusPictureRenderer.material.SetFloat("_Alpha", wValue);
		}
	}
		
	/// <summary>
	/// While the appearance animation runs, the countdown is paused; UpdateTimer only advances once
	/// mAnimationActive turns false.
	/// </summary>
	public void Update(float iDeltaTime)
	{
		// Layout flagged on the previous frame is applied before animating, so the animation
		// scales elements that are already freshly positioned.
		if (mUpdateGuiElementsPositions)
		{
			mUpdateGuiElementsPositions 		= false;
			UpdateGuiPositions();
		}
		
		if (mAnimationActive)
		{
			UpdateAnimation(iDeltaTime);
		}
		else
		{
			UpdateTimer(iDeltaTime);
		}
		
		mTimerGui.Update(iDeltaTime);
		
		if (mDisplayedChallenges != null)
		{
			mChallengesAnimation += iDeltaTime;
			
			float wTimeOffset = DisplayChallengesAfterCompletion;
			for (int wChallengeDisplay = 0; wChallengeDisplay < mDisplayedChallenges.Length; ++wChallengeDisplay)
			{
				// Display i starts updating once (i + 2) * 0.5 s have passed since enabling. The
				// single display used here (i = 0) starts after 1.0 s.
				if ((wChallengeDisplay + 2) * wTimeOffset < mChallengesAnimation)
				{
					mDisplayedChallenges[wChallengeDisplay].Update(iDeltaTime);
				}
			}
		}
		
		// The first call always reports a change because mLastScreenSize starts at zero, so a
		// layout pass follows on the next frame.
		if (CheckScreenResize())
		{
			mUpdateGuiElementsPositions 		= true;
		}
	}
	
	/// <summary>
	/// A tap counts only if the release lies within 0.175 viewport units of the press.
	/// </summary>
	public void ProcessInput(Touch iTouch)
	{
		if ( iTouch.phase == TouchPhase.Began && !mTouchBegan )
		{
			// Stored in viewport units (0..1 across the screen), the same space the tolerance is
			// measured in.
			mInitialTouchPosition 		= mGuiCamera.ScreenToViewportPoint( iTouch.position );
			mTouchBegan					= true;
		}
		else
		if ( iTouch.phase == TouchPhase.Ended )
		{
			mTouchBegan					= false;
			Vector3 wEndPosition 	= mGuiCamera.ScreenToViewportPoint( iTouch.position );
						
			// Example: a press at (0.50, 0.20) and a release at (0.60, 0.30) are about 0.141
			// apart, which is within 0.175, so the touch counts as a tap.
			if ( (mInitialTouchPosition - new Vector2(wEndPosition.x, wEndPosition.y)).magnitude <= InputMapClickPositionTolerance )
			{
				// The ray is cast from the release point. This relies on mResurrectionButton
				// having been built by OnEnable, so touches should only be passed in after the
				// popup has been enabled.
				Ray wRay = mGuiCamera.ScreenPointToRay( iTouch.position );
				
				// The price button is tested first, so if the ray hit both buttons only
				// ResurrectRunner would fire.
				if ( mResurrectionButton.Raycast(wRay) )
				{
					if ( ResurrectRunner != null )
						ResurrectRunner();
				}
				else 
				if ( mMenuButton.Raycast(wRay) )
				{
					if ( ReturnToMenu != null )
						ReturnToMenu();
				}
			}
		}
		else
		if ( iTouch.phase == TouchPhase.Canceled )
		{
			mTouchBegan					= false;
		}
	}
	
	private void UpdateAnimation(float iDeltaTime)
	{
		mAnimationTimer 					+= iDeltaTime;
		
		// Normalised progress: at 0.35 s it is 0.5. The curves are sampled on 0..1, and the final
		// frame samples slightly past 1.
		float wTimeProgress					= mAnimationTimer / AnimationAppearanceTime;
		
		float wScaleX 						= mAnimationBackgroundScaleX.Evaluate(wTimeProgress);
		float wScaleY 						= mAnimationBackgroundScaleY.Evaluate(wTimeProgress);
		float wActuallScaleX				= mOriginalBackplateScale.x * wScaleX;
		float wActualScaleY					= mOriginalBackplateScale.y * wScaleY;
		// The Y curve scales the backplate on its z axis and the text root on its y axis; the
		// backplate's y scale stays fixed at 1.
		mBackplate.transform.localScale   	= new Vector3( wActuallScaleX, 1.0f, wActualScaleY );
		mTextRoot.transform.localScale		= new Vector3( 1.0f * wScaleX, 1.0f * wScaleY, 1.0f );
		// The texts are repositioned because the backplate bounds they depend on change with its
		// scale.
		UpdateTextPosition();
		
		resurrectionObjectsTransparency 	= mAnimationObjectsAlpha.Evaluate( wTimeProgress );
		mTimerGui.transparency				= mAnimationButtonAlpha.Evaluate( wTimeProgress );
		mMenuButton.material.SetFloat("_Alpha", mAnimationButtonAlpha.Evaluate( wTimeProgress ));
		// The timer, the close button, the challenge header and the price and movie buttons all
		// follow the button-alpha curve, while the texts and the picture follow the objects-alpha
		// curve.
		mChallengesHeader.alpha				= mAnimationButtonAlpha.Evaluate( wTimeProgress );
		
		if ( mResurrectionButton != null )
		{
			mResurrectionButton.transparency = mAnimationButtonAlpha.Evaluate( wTimeProgress );
		}
		if ( mMovieButton != null )
		{
			mMovieButton.transparency		= mAnimationButtonAlpha.Evaluate( wTimeProgress );
		}
		
		// The animation ends on the first frame past 0.7 s; from then on Update runs the countdown
		// instead.
		if ( mAnimationTimer > AnimationAppearanceTime )
		{
			mAnimationActive 				= false;
		}
	}
	
	private void UpdateTimer(float iDeltaTime)
	{
		// The countdown does not advance while the popup is hidden, even though Update keeps being
		// called.
		if (!enable) return;
	    
		mTimer += iDeltaTime;
		// The timer badge truncates to whole seconds, so 9.6 shows as 9. Because expiry comes when
		// less than 1 s remains, the last number shown is 1.
		mTimerGui.displayedTime = Timeout - mTimer;
		
		if ( Timeout - mTimer <= 1.0f )
		{
			OnTimeout();
		}
	}
	
	private void OnTimeout()
	{
		if ( ReturnToMenu != null )
			ReturnToMenu();
	}
	
	/// <summary>
	/// Lays everything out relative to the backplate's world-space renderer bounds. Horizontal
	/// placement uses the bounds extents around x = 0, which matches the backplate's near-zero x
	/// position.
	/// </summary>
	private void UpdateGuiPositions()
	{
		float wUpDownBalanceOffset		= 0.003f;
		mBackplate.transform.position 	= new Vector3( wUpDownBalanceOffset, -0.54f, 0.100f );
		// Resetting to the original scale first means the bounds are measured at full size even
		// when this runs mid-animation; UpdateAnimation then overwrites the scale on its next
		// frame.
		mBackplate.transform.localScale = mOriginalBackplateScale;
		
		Bounds wBackplateBounds			= mBackplate.GetComponent<MeshRenderer>().bounds;
		Vector3 wBackPlatePosition 		= mBackplate.transform.position;
		
		UpdateTextPosition();
		
		Vector2 wMenuOffset				= new Vector2( -0.020f, -0.010f );
		// The close button sits at the backplate's top-right corner, pulled 0.02 inward and 0.01
		// down.
		mMenuButton.localPosition 		= new Vector3( wBackplateBounds.max.x + wMenuOffset.x, wBackPlatePosition.y + wBackplateBounds.extents.y + wMenuOffset.y, -0.1f );
		
		float wResurrectionButtonOffset = 0.006f;
		// With two buttons, they sit side by side below the backplate, each 0.006 from the centre;
		// with one, the price button is centred. In both cases each button's top edge meets the
		// backplate's bottom edge.
		if ( mMovieButton != null )
		{
			mMovieButton.localPosition 		= new Vector3( mResurrectionButton.bounds.extents.x  + wResurrectionButtonOffset, wBackPlatePosition.y - wBackplateBounds.extents.y - mResurrectionButton.bounds.extents.y, -0.12f );
		}
		
		if ( mResurrectionButton != null )
		{
			if ( mMovieButton != null )
			{
				mResurrectionButton.localPosition 	= new Vector3( -mResurrectionButton.bounds.extents.x - wResurrectionButtonOffset, wBackPlatePosition.y - wBackplateBounds.extents.y - mResurrectionButton.bounds.extents.y, -0.12f );
				
			}
			else
			{
				mResurrectionButton.localPosition 	= new Vector3( 0f, wBackPlatePosition.y - wBackplateBounds.extents.y - mResurrectionButton.bounds.extents.y, -0.12f );
			}
		}
		
		Vector2 wTimerOffset			= new Vector2( -0.06f, 0.011f );
		// The timer goes at the top-left corner: x = -extents.x + 0.06 and y = top - 0.011, so the
		// badge overlaps the corner.
		mTimerGui.localPosition			= new Vector3( -wBackplateBounds.extents.x - wTimerOffset.x, wBackPlatePosition.y + wBackplateBounds.extents.y - wTimerOffset.y, -0.100f );
		
		if ( mDisplayedChallenges != null )
		{
			// The header's y reuses the 0.7 constant as a position, and the challenge displays
			// step down from 0.5 by 0.25 each.
			mChallengesHeader.localPosition 	= new Vector3( 0.0f, AnimationAppearanceTime, 0.0f );
			
			float wOffset = DisplayChallengesAfterCompletion;
			for ( int wChallengeDisplay = 0; wChallengeDisplay < mDisplayedChallenges.Length; ++wChallengeDisplay )
			{
				mDisplayedChallenges[wChallengeDisplay].localPosition = new Vector3( 0.0f, wOffset, 0.0f );
				wOffset 													-= 0.25f;
			}
		}
	}
	
	/// <summary>
	/// Places the texts relative to the backplate's current bounds, so during the animation they
	/// follow the plate as it grows.
	/// </summary>
	private void UpdateTextPosition()
	{
		Bounds wBackplateBounds				= mBackplate.GetComponent<MeshRenderer>().bounds;
		mTextRoot.transform.position 		= new Vector3( 0.0f, mBackplate.transform.position.y, -0.100f );
		
		Vector3 wBackPlatePosition 			= mBackplate.transform.position;
		
		float wTextYOffset					= 0.016f;
		// The header hangs from the backplate's top edge, 0.016 below it; its upper-centre anchor
		// makes that point the top of the text.
		mHeader.position		 			= new Vector3( 0.0f, wBackPlatePosition.y + wBackplateBounds.extents.y - wTextYOffset, -0.1f );
		

		
		float wSubHeader				= -0.004f;
		// Subtracting the negative offset puts the subheader's top 0.004 above the header's
		// bottom.
		mSubHeader.transform.position 	= new Vector3( 0.0f, mHeader.bounds.min.y - wSubHeader, -0.100f );
		
		Vector2 wOffsetButtonText		= new Vector2(0.105f, -0.074f);
		Vector2 wOffsetText				= new Vector2(0.030f, -0.028f);
		
		float wGetTextLenght			= mGetText.GetComponent<MeshRenderer>().bounds.size.x;
		float wEnergyPlusLength			= mEnergyPlusPicture.GetComponent<MeshRenderer>().bounds.size.x;
		
		// Combined width of the "get" text, the picture and a 0.02 gap. Example: a text 0.10 wide
		// and a picture 0.06 wide give wSum 0.18, so the text's left-anchored x is 0.05 - 0.09 =
		// -0.04, and the picture's x reduces to 0.05, half the text width.
		float wSum						= wGetTextLenght + wEnergyPlusLength + 0.02f;
		// In y, the text's baseline sits 0.028 above the backplate's bottom edge and the picture
		// 0.074 above it.
		mGetText.transform.position		= new Vector3( wGetTextLenght * 0.5f - wSum*0.5f, wBackPlatePosition.y - wBackplateBounds.extents.y - wOffsetText.y, -0.100f );
		mEnergyPlusPicture.transform.position 	= new Vector3( wGetTextLenght * 0.5f + wSum* 0.5f - wSum*0.5f, wBackPlatePosition.y - wBackplateBounds.extents.y - wOffsetButtonText.y, -0.100f );
	}
	
	private GameObject CreateRoot(Camera iGuiCamera)
	{
		GameObject wGOGuiResurrectionRoot					= new GameObject("Gui Resurrection Root");
		// The root is parented to the camera, so the whole popup moves with it.
		wGOGuiResurrectionRoot.transform.parent				= iGuiCamera.transform;
		return wGOGuiResurrectionRoot;
	}
	
	private GameObject CreateResurrectionBackplate(GameObject iRoot)
	{
		GameObject wGOGuiResurrectionBackplate					= ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Resurrection Gui/Gui Resurrection Backplate", ResourceUtils.MaterialType.Gui, "Gui Resurrection Backplate");
		wGOGuiResurrectionBackplate.layer						= ResurrectionGui.Layer;
		wGOGuiResurrectionBackplate.transform.parent			= iRoot.transform;
		// Scales the plane to 0.34 of its default size; the result is kept as
		// mOriginalBackplateScale before anything animates it.
		wGOGuiResurrectionBackplate.transform.localScale		*= BackplateScale * mScale;
		mOriginalBackplateScale									= wGOGuiResurrectionBackplate.transform.localScale;
		return wGOGuiResurrectionBackplate;
	}
	
	private GameObject CreateEnergyPlusPicture(GameObject iRoot, out MeshRenderer outMeshRenderer)
	{
		GameObject wGOGuiResurrectionEnergyPlus					= ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Resurrection Gui/Gui EnergyPlus", ResourceUtils.MaterialType.GuiAlpha, "Gui Resurrection EnergyPlus Picture");
		wGOGuiResurrectionEnergyPlus.layer						= ResurrectionGui.Layer;
		wGOGuiResurrectionEnergyPlus.transform.parent			= iRoot.transform;
		wGOGuiResurrectionEnergyPlus.transform.localScale		*= 0.11f * mScale;
		// The renderer is handed back through the out parameter; the transparency setter later
		// writes _Alpha on its material.
		outMeshRenderer											= wGOGuiResurrectionEnergyPlus.GetComponent<MeshRenderer>();
		return wGOGuiResurrectionEnergyPlus;
	}
	
	private Camera SetupGuiCamera()
	{
		GameObject wGoPopupCamera 		= new GameObject
		{
			name = "Resurrection Gui"
		};
		
		Camera wPopupCamera 			= wGoPopupCamera.AddComponent<Camera>();
		// Clears only depth, so the popup draws over whatever cameras of lower depth have
		// rendered; the culling mask limits it to layer 5.
		wPopupCamera.clearFlags 		= CameraClearFlags.Depth;
		wPopupCamera.backgroundColor 	= new Color( 0,0,0,0 );
		wPopupCamera.orthographic 		= true;
		wPopupCamera.cullingMask 		= 1 << ResurrectionGui.Layer;
		wPopupCamera.eventMask 			= 0;
		// An orthographic size of 1 gives a view two units tall, and clip planes from -1 to 1 keep
		// objects with z around ±0.1 in view.
		wPopupCamera.orthographicSize	= 1;
		wPopupCamera.farClipPlane	 	= 1;
		wPopupCamera.nearClipPlane 		= -1;
		wPopupCamera.depth 				= 1;
		return wPopupCamera;
	}
	
	private void CheckTutorial()
	{
		// Shows the popup only while the profile is at the resurrection step, then moves the enum
		// on by one, so it appears once.
		if ( ProfileManager.profile.tutorialState != TutorialController.TutorialState.Resurrection )
		{
			return;
		}

		const string wTempTutorialDisplayString = "Resurrection Tutorial\n" +
													"will be added with resurrection Gui\n" +
													"finalization.\n" +
													"Next Monster Tutorial";
		new ResurrectionTutorialPopup(mGuiCamera, wTempTutorialDisplayString);

		++ProfileManager.profile.tutorialState;
	}
	
	private bool CheckScreenResize()
	{
		// Compares against the stored pixel size and stores the new one, so this returns true only
		// on the first call after a change.
		if (mLastScreenSize != new Vector2( Screen.width, Screen.height ) )
		{
	    	mLastScreenSize = new Vector2( Screen.width, Screen.height );
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Runs on every change of enable from false to true. Old buttons are destroyed first, so
	/// repeated enables do not stack copies.
	/// </summary>
	private void OnEnable()
	{
		CheckTutorial();
        
		mChallengesAnimation								= 0f;
		
		if ( mMovieButton != null )
		{
			mMovieButton.Destroy();
			mMovieButton 									= null;
		}
		
		if ( mResurrectionButton != null )
		{
			mResurrectionButton.Destroy();
			mResurrectionButton								= null;
		}
			
		TextElement wMainButtonText						= new TextElement(TextManager.GetText("Button_SAVEME"));
			
		// mMovieButton has just been set to null, so this always chooses OrangeSuperWide.
		ButtonTexture wButtonTexture	= (mMovieButton != null) ? ButtonTexture.OrangeWide : ButtonTexture.OrangeSuperWide;
		// Built after CheckTutorial and before UpdateGuiPositions, which reads this button's
		// bounds to place it. The price label takes resurrectionPrice at this moment.
		mResurrectionButton = new GuiComplexButton(mRoot, wButtonTexture, 0.136f,
														true,
														new ButtonConstructionElement[]
														{
															wMainButtonText,
															new IconElement(IconElement.IconType.Gem),
															new TextElement(resurrectionPrice.ToString())
															{
																allowRescale = false, 
																scale = 0.013f,
																positionAdjustment = new Vector3(-0.01f, 0.0f, 0.0f)
															}
														});
														
		// The challenge is chosen again from the controller's current list each time the popup
		// opens.
		DisplayChallenges( CommonObjects.challengeController.activeChallenges );
	   	mTimerGui.displayedTime							= Timeout;
		UpdateGuiPositions();
		
		// The animation and the countdown are reset last; the countdown resumes only after the 0.7
		// s appearance.
		mAnimationActive			= true;
		mAnimationTimer				= 0.0f;
		mTimer 						= 0.0f;
	}
	
	private void DisplayChallenges(Challenge[] iChallenges)
	{
		// Previous displays are destroyed before choosing again, so at most one display exists.
		if ( mDisplayedChallenges != null )
		{
			foreach( GuiChallengeDisplay wDisplay in mDisplayedChallenges )
			{
				wDisplay.Destroy();
			}
			
			mDisplayedChallenges = null;
		}
		
		if ( iChallenges != null && iChallenges.Length > 0 )
		{
			// Sorted by completion descending, with ties broken by the smaller target. Example: A
			// at 0.9 and completed, B at 0.6 with target 20 and C at 0.6 with target 10 sort as A,
			// C, B. A is skipped as completed, so C is shown.
			List<Challenge> wCahllenges = iChallenges.OrderByDescending((Challenge _item) => { return _item.completion; } )
															.ThenBy( (Challenge _item) => { return _item.targetValue; }).ToList();
			Challenge wDisplayedChallenge = wCahllenges.FirstOrDefault( (Challenge _item) => { return !_item.completed; } );
			
			// If every challenge is completed, or the array is null or empty, nothing is displayed
			// and the header is hidden.
			if ( wDisplayedChallenge != null )
			{
				mDisplayedChallenges = new GuiChallengeDisplay[] { new GuiChallengeDisplay(mRoot, wDisplayedChallenge, true, false) };
			}
		}
		
		mChallengesHeader.enable = ( mDisplayedChallenges != null && mDisplayedChallenges.Length > 0);
	}
	
	/// <summary>
	/// Builds a resized copy of a template mesh, using vertex colours to mark which vertices move.
	/// If the template cannot be loaded, it logs an error and returns null.
	/// </summary>
	private Mesh GenerateBackplateMesh(Vector2 iSize)
	{
		Mesh wMesh = ResourceUtils.LoadMesh("Gui/Prorotype/Popup Gui/Mesh/Popup Backplate Mesh");
		if ( wMesh == null )
		{
			Debug.LogError("Gui Popup Screen: Unable to load Mesh at Gui/Prorotype/Popup Gui/Mesh/Popup Backplate Mesh");
			return null;
		}
		
		Bounds wMeshBounds		= wMesh.bounds;
		// Difference between the requested size and the template size; it is positive when the
		// requested size is larger.
		Vector2 wAdjustment		= iSize - new Vector2( wMeshBounds.size.x, wMeshBounds.size.y );
		
		Vector3[] wVertices		= wMesh.vertices;
		Color[] wColors			= wMesh.colors;
		
		for( int wVertex = 0; wVertex < wVertices.Length; ++wVertex)
		{
			wVertices[wVertex]	*= mScale;
			// Each vertex is scaled, then shifted by half the template size.
			wVertices[wVertex]  -= new Vector3( wMeshBounds.size.x, wMeshBounds.size.y, 0.0f ) * 0.5f;
			
			// A red channel near 1 marks a vertex moved by minus the x adjustment, and a green
			// channel near 1 one moved by minus the y adjustment; a vertex with both moves on both
			// axes.
			if ( wColors[wVertex].r > 0.99f )
			{
				wVertices[wVertex] = wVertices[wVertex] - new Vector3( wAdjustment.x, 0.0f, 0.0f );
			}
			
			if ( wColors[wVertex].g > 0.99f )
			{
				wVertices[wVertex] = wVertices[wVertex] - new Vector3( 0.0f, wAdjustment.y, 0.0f );
			}
		}
		
		// The copy keeps the template's triangles and UVs but not its colours.
		Mesh wAdjustedMesh		= new Mesh
		{ 
		 	name 				= "Generated Popup () Backpalte Mesh",
			vertices 			= wVertices,
			triangles 			= wMesh.triangles,
			uv 					= wMesh.uv
		};	
		return wAdjustedMesh;
	}
}
