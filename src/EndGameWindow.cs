/*
 * Runs the end-of-session results screen. It counts the session's distance, coins and resources
 * into a running score in stages, plays glow effects, and shows challenge panels whose keys fly to
 * the resource indicator. LoadSessionStats must supply the stats before the window is enabled,
 * because OnEnable builds the challenge displays and resource icons from them and starts the
 * Distance stage. Each frame, Update drives UpdateScoreCounter, and the counter writes to property
 * setters that refresh text, alpha and layout. UpdateGuiPositions computes the shared vertical
 * anchor that the row-layout helpers read. A close or bottom-panel action starts a shutdown that
 * waits for all keys before switching menu state or starting a session.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

public class EndGameWindow : MenuWindow 
{
	/// <summary>
	/// Counting stages, in the order UpdateScoreCounter walks them by adding 1 to the current
	/// value. None means idle, and StateCount only marks the end: reaching it sends the state back
	/// to None.
	/// </summary>
	private enum ScoreCountingState
	{
		None = 0,
		Distance = 1,
		Coins = 2,
		Resources = 3,
		StateCount = 4,
	}
	
	/// <summary>
	/// Seconds each counting stage lasts at normal speed, giving progression = mStateTime / 2.
	/// Displayed numbers use mStateTime / 1.2 instead, so they reach their final value at 1.2 s
	/// while the alpha and offset curves run the full 2 s.
	/// </summary>
	private const float	ScoreCountingStateTime	= 2f;
	/// <summary>
	/// Scale handed to every GuiPriceIcon built in OnEnable.
	/// </summary>
	private const float	ResourceIconScale		= .175f;
	/// <summary>
	/// Seconds after enable before the first challenge display starts updating; each later index
	/// waits another 0.65 s, so index 2 starts at 0.8 + 2 * 0.65 = 2.1 s.
	/// </summary>
	private const float	ChallengesDelay			= .8f;
	
	private GameObject				mRoot;
	private MenuBottomControlPanel	mBottomControlPanel;
	private MenuResourceIndicator	mResourceIndicator;
	private AnimationCurve			mGlowSparkAnimation;
	private AnimationCurve			mDisplayOffsetAnimation;
	private AnimationCurve			mDisplayAlphaAnimation;
	private AnimationCurve			mDisplayResourceIconsScaleAnimation;
	private NewRecordDisplay		mNewRecordDisplay;
	private GuiScoreMultiplier		mMultiplierDisplay;
    private readonly Action			StartSession;
	private SessionStats			mSessionStats;
	private GameObject				mBackplate;

	private GuiChallengeDisplay[]	mDisplayedChallenges;
	
	private GameObject		mRedBackplate;
	private TextMeshShadow	mCoinsText;
	private TextMeshShadow	mScoreText;
	private int				mDisplayedCoins;
	private int				mTargetDisplayCoins;
	private GameObject		mPotionIcon;
	private MeshRenderer	mPotionRenderer;	
	/// <summary>
	/// Vertical centre shared by the coin row, the distance row and the resource icons.
	/// UpdateGuiPositions sets it midway between the red band's top and the first challenge's
	/// bottom.
	/// </summary>
	private float			mCoinDisplayYAnchor;
	private int				mDisplayedScore;
	private int				mTargetDisplayScore;
	/// <summary>
	/// Seconds since enable, compared against ChallengesDelay to stagger the challenge displays.
	/// </summary>
	private float			mChallengesAnimation;
	private GameObject		mGlowSparkleSprite;
	/// <summary>
	/// Horizontal span the sparkle travels across; set to 1.5 times the view's top-left x in
	/// UpdateGuiPositions.
	/// </summary>
	private float			mGlowSparkleXBounds;
	private float			mGlowSparkProgression;
	private MeshRenderer 	mGlowSparkleRenderer;
	private GameObject		mGlowRaysGO;
	private AnimationCurve	mGlowRaysAnimation;
	private MeshRenderer	mGlowRaysRenderer;
	/// <summary>
	/// Seconds since enable; sampled on the glow rays curve each frame.
	/// </summary>
	private float			mActivityTime;
	private float			mGlowRaysAlpha;
	
	private float				mScale					= 1f;
	private float				mCoinDisplayAlpha		= 1f;
	private float				mDistanceDisplayAlpha	= 1f;
	private ScoreCountingState	mScoreCountingState;
	private float				mStateTime;
	private GameObject			mDistanceIcon;
	private MeshRenderer		mDistanceRenderer;
	private TextMeshShadow		mDistanceText;
	private int					mDisplayedDistance;
	private float				mCoinDisplayOffset;
	private float				mDistanceDisplayOffset;
	
	/// <summary>
	/// Keys flying toward the resource indicator. Each one that reports readyForDestruction is
	/// destroyed and lowers obscuredKeysValue by one.
	/// </summary>
	private List<GuiFlyingKey>	mFlyingKeys				= new List<GuiFlyingKey>(2);
	private GuiPriceIcon[]		mResourcesIcons;
	/// <summary>
	/// True from OnEnable until OnScoreCountingFinish; while false, UpdateScoreCounter does
	/// nothing.
	/// </summary>
	private bool				mScoreCountInProgress;
	private float				mLastClickTime;
	/// <summary>
	/// Once set by a quick double input, counting runs 2.5 times faster; OnEnable clears it.
	/// </summary>
	private bool				mEnableFastAnimation;
    private int mObscuredCoinsValue;
    private int mObscuredKeysValue;
    private float mShutdownTime;
    private bool mShutdownInProgress;
    /// <summary>
    /// Action Update carries out once no challenge is animating and no key is in flight.
    /// </summary>
    private MenuBottomControlPanel.ActionFeedback mActionOnShutdown;
    /// <summary>
    /// Seconds since the last automatic key pick during shutdown; compared against 0.4 s.
    /// </summary>
    private float mTimeAfterLastAutopick;

    /// <summary>
    /// Builds every GUI object under a dedicated camera and loads the animation curves. The
    /// resource indicator's close callback starts a shutdown with Cancel, which Update later turns
    /// into a switch to the Main state.
    /// </summary>
    public EndGameWindow(GameObject iRoot, Action<MainMenuGui.State> iStateSwitch, Action iStartSession, MainMenuGui iMainMenuGui) 
        : base(iStateSwitch, iMainMenuGui)
    {
		mRoot = iRoot;
		StartSession = iStartSession;
		
		mGuiCamera = CreateCamera(iRoot, "End Game Window");
		
		mBottomControlPanel = new MenuBottomControlPanel(mGuiCamera, MenuBottomControlPanel.PanelState.Displayed);
		mResourceIndicator = new MenuResourceIndicator(mGuiCamera, delegate {
            Shutdown(MenuBottomControlPanel.ActionFeedback.Cancel);
		});
		
		mNewRecordDisplay = new NewRecordDisplay(mGuiCamera);
		
		mBackplate = AssamblePlaneGameObject(mGuiCamera, mScale, 
										"Gui/Prorotype/EndGame Gui/Menu Backplate", 
										"Menu Backplate",
										ResourceUtils.MaterialType.Gui);
		
		mRedBackplate = AssamblePlaneGameObject(mGuiCamera, mScale, 
												"Gui/Prorotype/EndGame Gui/Red Backplate", 
												"Red Backplate",
												ResourceUtils.MaterialType.Gui);
		
		mGlowSparkleSprite = AssamblePlaneGameObject(mGuiCamera, mScale, 
													"Gui/Prorotype/EndGame Gui/Red Backplate Sparcle Glow", 
													"Menu Backplate",
													ResourceUtils.MaterialType.GuiAlpha);
		mGlowSparkleSprite.transform.localScale = new Vector3(0.06472657f, 0.05178123f, 0.05178123f);
		mGlowSparkleRenderer = mGlowSparkleSprite.GetComponent<MeshRenderer>();
		
		mMultiplierDisplay = new GuiScoreMultiplier("Gui/Font/GOTHICB HiRes");
		mMultiplierDisplay.layer = Layer;
		mMultiplierDisplay.parent = mGuiCamera.transform;
		mMultiplierDisplay.localScale = Vector3.one * 0.023f;
		mMultiplierDisplay.color = new Color32(172, 249, 21, 255);
		mMultiplierDisplay.colorBack = new Color32(80, 153, 34, 255);
		mMultiplierDisplay.anchor = TextAnchor.MiddleCenter;
		mMultiplierDisplay.angle = 15;
		
		mPotionIcon = CreateIcon("Gui/Prorotype/Icons/Icon_Potion_Whiteframe", mGuiCamera.gameObject, out mPotionRenderer);
		
		mCoinsText			= new TextMeshShadow("Gui/Font/GOTHICB HiRes");
		mCoinsText.layer	= Layer;
		mCoinsText.parent	= mGuiCamera.transform;
		mCoinsText.localScale	= Vector3.one * 0.019f;
		mCoinsText.color		= new Color32(255, 239, 56, 255);
		mCoinsText.anchor		= TextAnchor.MiddleLeft;
		
		mDistanceIcon = CreateIcon("Gui/Prorotype/Icons/Icon_Distance_White", mGuiCamera.gameObject, out mDistanceRenderer);
		
		mDistanceText			= new TextMeshShadow("Gui/Font/GOTHICB HiRes");
		mDistanceText.layer		= Layer;
		mDistanceText.parent	= mGuiCamera.transform;
		mDistanceText.localScale	= Vector3.one * 0.019f;
		mDistanceText.color			= new Color32(255, 255, 255, 255);
		mDistanceText.anchor		= TextAnchor.MiddleLeft;
		
		// Both rows start invisible. The setters push the alpha to the text and to the icon
		// material.
		coinDisplayAlpha		= 0f;
		distanceDisplayAlpha	= 0f;
		
		mScoreText			= new TextMeshShadow("Gui/Font/GOTHICB HiRes");
		mScoreText.layer	= Layer;
		mScoreText.parent	= mGuiCamera.transform;
		mScoreText.localScale	= Vector3.one * 0.023f;		
		mScoreText.anchor		= TextAnchor.MiddleCenter;
		
		mGlowRaysAnimation = CurveConfig.LoadCurveConfig("Gui/Prorotype/EndGame Gui/Glow Rays/Glow Rays Animation");
		var glowRaysAsset = Resources.Load("Gui/Prorotype/EndGame Gui/Glow Rays/Glow Rays Prefab") as GameObject;
		mGlowRaysGO = GameObject.Instantiate(glowRaysAsset);
		mGlowRaysGO.layer = Layer;
		mGlowRaysGO.transform.parent = mGuiCamera.transform;
		mGlowRaysRenderer = mGlowRaysGO.GetComponent<MeshRenderer>();
		
		mGlowSparkAnimation				= CurveConfig.LoadCurveConfig("Gui/Prorotype/EndGame Gui/GlowSparkAnimation");
		mDisplayOffsetAnimation			= CurveConfig.LoadCurveConfig("Gui/Prorotype/EndGame Gui/DisplayOffsetAnimation");
		mDisplayAlphaAnimation			= CurveConfig.LoadCurveConfig("Gui/Prorotype/EndGame Gui/DisplayAlphaAnimation");
		mDisplayResourceIconsScaleAnimation	= CurveConfig.LoadCurveConfig("Gui/Prorotype/EndGame Gui/DisplayResourceIconsScaleAnimation");
    }

    /// <summary>
    /// Skips unchanged values. Otherwise it writes "+N" and re-lays out the row, because the text
    /// width has changed. OnEnable assigns -1 so that the first counted value, even 0, differs and
    /// rewrites the text.
    /// </summary>
    private int displayedCoins
	{
		get
		{
			return mDisplayedCoins;
		}
		set
		{
			if (mDisplayedCoins == value)
			{
				return;
			}
			
			mDisplayedCoins = value;
			
			mCoinsText.text = "+" + value;
			
			UpdateCoinDisplayGuiPosition(mCoinDisplayOffset);
		}
	}
	
	/// <summary>
	/// Same pattern as displayedCoins: it rewrites the text only on change, then re-centres the
	/// distance row for the new width.
	/// </summary>
	private int displayedDistance
	{
		get
		{
			return mDisplayedDistance;
		}
		set
		{
			if (mDisplayedDistance == value)
			{
				return;
			}
			
			mDisplayedDistance = value;
			
			mDistanceText.text = value.ToString();
			
			UpdateDistanceDisplayGuiPosition(mDistanceDisplayOffset);
			
		}
	}
	
	/// <summary>
	/// Horizontal shift added to the coin row's centred layout, driven by the offset curve while
	/// coins are counted.
	/// </summary>
	private float coinDisplayOffset
	{
		get
		{
			return mCoinDisplayOffset;
		}
		set
		{
			if (mCoinDisplayOffset == value)
			{
				return;
			}
			
			mCoinDisplayOffset = value;
			
			UpdateCoinDisplayGuiPosition(mCoinDisplayOffset);
		}		
	}
	
	private float distanceDisplayOffset
	{
		get
		{
			return mDistanceDisplayOffset;
		}
		set
		{
			if (mDistanceDisplayOffset == value)
			{
				return;
			}
			
			mDistanceDisplayOffset = value;
			
			UpdateDistanceDisplayGuiPosition(mDistanceDisplayOffset);
		}		
	}
	
	/// <summary>
	/// Applies alpha to both the coin text and the potion icon's "_Alpha" material property. The
	/// equality guard avoids rewriting the material every frame once the curve settles.
	/// </summary>
	private float coinDisplayAlpha
	{
		get
		{
			return mCoinDisplayAlpha;
		}
		set
		{
			if (mCoinDisplayAlpha == value)
			{
				return;
			}
			
			mCoinDisplayAlpha = value;
			
			mCoinsText.alpha = value;
			mPotionRenderer.material.SetFloat("_Alpha", value);
		}		
	}
	
	private float distanceDisplayAlpha
	{
		get
		{
			return mDistanceDisplayAlpha;
		}
		set
		{
			if (mDistanceDisplayAlpha == value)
			{
				return;
			}
			
			mDistanceDisplayAlpha = value;
			
			mDistanceText.alpha = value;
			mDistanceRenderer.material.SetFloat("_Alpha", value);
		}		
	}
	
	/// <summary>
	/// Formats the score with spaces between thousands, so 1234567 becomes "1 234 567". It then
	/// places the multiplier so its centre sits one score half-width plus one multiplier half-width
	/// left of the score's origin. It also raises the multiplier by 0.3 of its own half-height.
	/// </summary>
	private int displayedScore
	{
		get
		{
			return mDisplayedScore;
		}
		set
		{
			if (mDisplayedScore == value)
			{
				return;
			}
			
			mDisplayedScore = value;
			
			// InvariantCulture's NumberFormatInfo is read-only, so a clone is needed before the
			// group separator can be changed.
			NumberFormatInfo numberFormat = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
			numberFormat.NumberGroupSeparator = " ";

            mScoreText.text = value.ToString("#,0", numberFormat);
			
			mMultiplierDisplay.localPosition = new Vector3(
				-mScoreText.bounds.extents.x - mMultiplierDisplay.bounds.extents.x,
				mScoreText.localPosition.y + mMultiplierDisplay.bounds.extents.y * 0.3f,
				mScoreText.localPosition.z
				);
		}

    }

    /// <summary>
    /// Clamps to [0,1] and ignores unchanged values. Alpha comes from the spark curve plus a
    /// ping-pong flicker of up to 0.2 times that alpha, all halved. X moves from +bounds/2 at 0 to
    /// -bounds/2 at 1; with bounds 3 that is 1.5, then 0 at 0.5, then -1.5. Because of the guard,
    /// the flicker only changes while the value itself changes.
    /// </summary>
    private float glowSparkProgression
	{
		get
		{
			return mGlowSparkProgression;
		}
		set
		{
			float fixedValue = Mathf.Clamp01(value);
			
			if (fixedValue == mGlowSparkProgression)
			{
				return;
			}
			
			mGlowSparkProgression = fixedValue;
			
			float alpha = mGlowSparkAnimation.Evaluate(fixedValue);
			
			float flickering = Mathf.PingPong(Time.time * 3.5f, 0.2f) * alpha;
			mGlowSparkleRenderer.material.SetFloat("_Alpha", (alpha + flickering) * 0.5f);
			
			float posX = mGlowSparkleXBounds * 0.5f - mGlowSparkleXBounds * fixedValue;
			mGlowSparkleSprite.transform.position = new Vector3(posX, 
				                                                mGlowSparkleSprite.transform.position.y,
				                                                mGlowSparkleSprite.transform.position.z);
			
		}
	}
	
	/// <summary>
	/// Clamps to [0,1] before writing "_Alpha". With Update's 0.3 + curve * 1.5, any curve value of
	/// about 0.467 or more saturates at 1.
	/// </summary>
	private float glowRaysAlpha
	{
		get
		{
			return mGlowRaysAlpha;
		}
		set
		{
			float fixedValue = Mathf.Clamp01(value);
			
			if (fixedValue == mGlowRaysAlpha)
			{
				return;
			}
			mGlowRaysAlpha = fixedValue;
            mGlowRaysRenderer.material.SetFloat("_Alpha", fixedValue);
		}
	}
    /// <summary>
    /// Mirrors the value into the resource indicator. OnEnable starts it at the session's coins,
    /// and the Coins stage lerps it down to 0 as the displayed coins rise.
    /// </summary>
    private int obscuredCoinsValue
    {
        get
        {
            return mObscuredCoinsValue;
        }
        set
        {
            if (mObscuredCoinsValue == value)
            {
                return;
            }
            mObscuredCoinsValue = value;
            mResourceIndicator.obscuredCoins = value;
        }
    }

    /// <summary>
    /// Mirrors the value into the resource indicator. OnEnable sets it to the number of completed
    /// session challenges, and Update lowers it as each flying key finishes.
    /// </summary>
    private int obscuredKeysValue
    {
        get
        {
            return mObscuredKeysValue;
        }
        set
        {
            if (mObscuredKeysValue == value)
            {
                return;
            }
            mObscuredKeysValue = value;
            mResourceIndicator.obscuredKeys = value;
        }
    }

    /// <summary>
    /// A real change restarts the stage timer and hides both rows, so the distance row vanishes as
    /// coin counting begins. Assigning the current state changes nothing, including the timer.
    /// </summary>
    private ScoreCountingState scoreCountingState
	{
		get
		{
			return mScoreCountingState;
		}
		set
		{
			if (mScoreCountingState == value)
			{
				return;
			}
			mScoreCountingState = value;
			
			mStateTime = 0f;
			
			coinDisplayAlpha		= 0f;
			distanceDisplayAlpha	= 0f;
		}
    }

    public override void Update(float iDeltaTime)
    {
        // Caps each step at 20 ms, so a long frame cannot make the counters or fades jump.
        iDeltaTime = Mathf.Clamp(iDeltaTime, 0f, 0.02f);
		mResourceIndicator.Update(iDeltaTime);
		mBottomControlPanel.Update(iDeltaTime);
		mNewRecordDisplay.Update(iDeltaTime);

		// Walks backwards so removing a finished key does not skip the next one.
		for (int i = mFlyingKeys.Count - 1; i >= 0; i--)
		{
			mFlyingKeys[i].Update(iDeltaTime);
            if (mFlyingKeys[i].readyForDestruction)
			{
				mFlyingKeys[i].Destroy();
				mFlyingKeys.Remove(mFlyingKeys[i]);
                obscuredKeysValue--;
			}
		}
		
		mActivityTime += iDeltaTime;
		
		if (mDisplayedChallenges != null)
		{
			mChallengesAnimation += iDeltaTime;
			float delayCoef = .65f;
			
			for (int i = mDisplayedChallenges.Length - 1; i >= 0; i--)
			{
				// Only displays whose staggered start time has passed get updated.
				if (ChallengesDelay + i * delayCoef < mChallengesAnimation)
				{
					mDisplayedChallenges[i].Update(iDeltaTime);
					// After a display's key has animated, its backplate, icon and text fade at one
					// unit per second. Below 0.001, it is rebuilt from the challenge controller's
					// active challenge at the same index, in end-game mode without a push button,
					// and the layout is rerun.
					if (mDisplayedChallenges[i].keyAnimated)
					{
						const float shutdownSpeed = 1f;
						float fadeStep = iDeltaTime * shutdownSpeed;
						mDisplayedChallenges[i].backpalteGroupTransparency -= fadeStep;
						mDisplayedChallenges[i].iconTransparency -= fadeStep;
						mDisplayedChallenges[i].textTransparency -= fadeStep;
						if (mDisplayedChallenges[i].backpalteGroupTransparency < .001f)
						{
							    Challenge _challenge = CommonObjects.challengeController.activeChallenges[i];
								mDisplayedChallenges[i].Destroy();
								mDisplayedChallenges[i] = new GuiChallengeDisplay(mRoot, _challenge,
																				  _inEndGame : true, _enablePushButton : false);
								UpdateGuiPositions();
						}
					}
				}
			}
		}
		
		UpdateScoreCounter(iDeltaTime);
		
		// The 0.3 base keeps the rays partly visible even where the curve is zero.
		glowRaysAlpha = 0.3f + mGlowRaysAnimation.Evaluate(mActivityTime) * 1.5f;
		
		// Shutdown waits for any display still animating its appearance and for any display whose
		// pick-up button is still enabled. Every 0.4 s it picks one such key automatically and
		// launches it toward the indicator. Any enabled button keeps the shutdown pending, so it
		// finishes only after every key has been picked and has landed.
		if (mShutdownInProgress)
		{
			bool isAnyChallengeActive = false;
            if (mDisplayedChallenges != null)
            {
                var activeChallenge = mDisplayedChallenges.FirstOrDefault(_item => _item.animateAppearance == true);
                isAnyChallengeActive = activeChallenge != null;

                mTimeAfterLastAutopick += iDeltaTime;
                float delayNextAutopickKey = .4f;
                var challenge = mDisplayedChallenges.FirstOrDefault(_item => _item.pickUpButtonEnabled);
                if (challenge != null)
                {
                    if (mTimeAfterLastAutopick >= delayNextAutopickKey)
                    {
                        Vector3 keyPosition;
                        challenge.AnimateKey(out keyPosition);
                        mFlyingKeys.Add(new GuiFlyingKey(mRoot, keyPosition, mResourceIndicator.keyPosition));
                        mTimeAfterLastAutopick = 0;
                    }
                    isAnyChallengeActive = true;
                }
            }

			bool isAnyKeyInFlight = mFlyingKeys.Count > 0;
			
            bool canGoForNextState = !isAnyChallengeActive && !isAnyKeyInFlight;
			
			if (canGoForNextState)
			{
                // The state is switched only when nothing is pending. Avatars, Castle and Cancel
                // go through mStateSwitch, and StartSession calls its delegate; any other action
                // leaves the shutdown waiting.
                if (mActionOnShutdown == MenuBottomControlPanel.ActionFeedback.Avatars)
                {
                    if (mStateSwitch != null)
                    {
                        mStateSwitch(MainMenuGui.State.Avatars);
                    }
                    return;
                }

                if (mActionOnShutdown == MenuBottomControlPanel.ActionFeedback.Castle)
                {
                    if (mStateSwitch != null)
                    {
                        mStateSwitch(MainMenuGui.State.Castle);
                    }
                    return;
                }

                if (mActionOnShutdown == MenuBottomControlPanel.ActionFeedback.StartSession)
                {
                    if (StartSession != null)
                    {
                        StartSession();
                    }
                    return;
                }

                if (mActionOnShutdown == MenuBottomControlPanel.ActionFeedback.Cancel)
                {
                    if (mStateSwitch != null)
                    {
                        mStateSwitch(MainMenuGui.State.Main);
                    }
                    return;
                }
			}
        }
    }
    /// <summary>
    /// Advances the current stage. At normal speed, mStateTime 0.6 gives progression 0.3 and value
    /// progression 0.5, so a 1000 m distance shows 500. Mathf.Lerp clamps t to [0,1], so values
    /// hold their totals after 1.2 s. Each stage adds the earlier stages' totals to the displayed
    /// score.
    /// </summary>
    private void	UpdateScoreCounter(float iDeltaTime)
	{
		if (scoreCountingState == ScoreCountingState.None || !mScoreCountInProgress)
		{
			return;
		}
		
		if (mEnableFastAnimation)
		{
			// At 2.5 times speed, a 2 s stage completes in 0.8 s.
			iDeltaTime *= 2.5f;
		}
		
		mStateTime += iDeltaTime;
		float progression = mStateTime / ScoreCountingStateTime;
		float valueProgression = mStateTime / 1.2f;

		if (scoreCountingState == ScoreCountingState.Distance)
		{
			displayedDistance = (int)Mathf.Lerp(0f, mSessionStats.distance, valueProgression);
			distanceDisplayAlpha = mDisplayAlphaAnimation.Evaluate(progression);
			distanceDisplayOffset = mDisplayOffsetAnimation.Evaluate(progression);
			
			displayedScore = (int)Mathf.Lerp(0f, mSessionStats.distanceScore, valueProgression);
			glowSparkProgression = valueProgression;
		}
		else if (scoreCountingState == ScoreCountingState.Coins)
		{
			// When there are no resource icons, the Coins stage is cut off at progression 0.6. The
			// curves are held there so the coin row stays visible, and counting finishes. The
			// state stays Coins, but the cleared in-progress flag stops further updates.
			if (mResourcesIcons == null)
			{
				progression = Mathf.Clamp(progression, 0f, 0.6f);
			}
			displayedCoins = (int)Mathf.Lerp(0f, mSessionStats.coins, valueProgression);
			coinDisplayAlpha = mDisplayAlphaAnimation.Evaluate(progression);
			coinDisplayOffset = mDisplayOffsetAnimation.Evaluate(progression);
			
			displayedScore = mSessionStats.distanceScore + (int)Mathf.Lerp(0f, 
																					mSessionStats.coinScore, 
																					valueProgression);
			glowSparkProgression = valueProgression;
            // The indicator's pending coins count down as the displayed coins count up, so the two
            // move in opposite directions.
            obscuredCoinsValue = (int)Mathf.Lerp(mSessionStats.coins, 0f, valueProgression);
			if (mResourcesIcons == null && progression >= 0.6f)
			{
				OnScoreCountingFinish();
			}
		}
		else if (scoreCountingState == ScoreCountingState.Resources)
		{
			// Each icon owns a 1/n slice of progression, scaled back to [0,1]. With 4 icons at
			// progression 0.3, icons 0 to 3 get offsets 1, 0.2, 0 and 0. This stage uses
			// progression rather than value progression, so its score fills over the full 2 s.
			float iconSlice = 1f / mResourcesIcons.Length;
			for (int i = 0; i < mResourcesIcons.Length; i++)
			{
				float offset = Mathf.Clamp01((progression - iconSlice * i) * mResourcesIcons.Length);
				mResourcesIcons[i].enable = true;
				mResourcesIcons[i].transparency = offset;
				mResourcesIcons[i].scale = Vector3.one * mDisplayResourceIconsScaleAnimation.Evaluate(offset);
			}
			
			displayedScore = mSessionStats.distanceScore + 
								mSessionStats.coinScore + 
								(int)Mathf.Lerp(0f, 
													mSessionStats.resourcesScore, 
													progression);
			
			glowSparkProgression = progression;
		}
		
		// The leftover stage time is dropped, because the state setter resets the timer to 0.
		// Resources is the last stage, since 3 + 1 equals StateCount.
		if (progression >= 1f)
		{
			if ((int)scoreCountingState + 1 == (int)ScoreCountingState.StateCount)
			{
				scoreCountingState = ScoreCountingState.None;
				OnScoreCountingFinish();
			}
			else
			{
				scoreCountingState = scoreCountingState + 1;
			}
		}
	}
	
	/// <summary>
	/// Shows the new-record banner once if the total beats the profile record, and re-lays out the
	/// screen to make room. It then ends counting and shows the bottom panel and the extended close
	/// button.
	/// </summary>
	private void		OnScoreCountingFinish()
	{
		if (!mNewRecordDisplay.enabled && mSessionStats.profileScoreRecord < mSessionStats.totalScore)
		{
			mNewRecordDisplay.Animate();
			UpdateGuiPositions();
		}
		mScoreCountInProgress = false;
        mBottomControlPanel.UpdateIndicators(true);
		
		mBottomControlPanel.panelState = MenuBottomControlPanel.PanelState.Displayed;
		mResourceIndicator.closeButtonState = MenuResourceIndicator.CloseButtonState.Extended;
	}
	
	/// <summary>
	/// Lays out the screen from the camera's top-left world corner. Challenge positions are set
	/// before the first challenge's bounds are read, and the shared Y anchor is computed before the
	/// rows and icons are placed. With no challenges, the anchor uses 0 as the lower bound.
	/// </summary>
	public override void	UpdateGuiPositions()
	{
        mBottomControlPanel.UpdateGuiPositions();
		mResourceIndicator.UpdateGuiPositions(0f);
		
		// Viewport (0,1) is the top-left corner of the camera view in world space. Its x and y are
		// doubled below to scale the backplate across the whole screen.
		Vector3 topLeftCorner = mGuiCamera.ViewportToWorldPoint(new Vector3(0f, 1f, 0f));
		
		mBackplate.transform.position = new Vector3(0f, 0f, .1f);
		// Scale x and z span twice the corner coordinates, enlarged by 1.001 so the edges reach
		// just past the view.
		mBackplate.transform.localScale = new Vector3(topLeftCorner.x * 2f, 0f, topLeftCorner.y * 2f) * 1.001f;
		
		mRedBackplate.transform.position = new Vector3(0f, 0.45f, 0.08f);
		mRedBackplate.transform.localScale = new Vector3(topLeftCorner.x * 2.001f, 0f, 0.2f);
		
		mGlowRaysGO.transform.position = mRedBackplate.transform.position + new Vector3(0f, 0f, 0.01f);
		
		Bounds redBackplateBounds = mRedBackplate.GetComponent<MeshRenderer>().bounds;
		
		// Centres the record banner between the resource indicator's icon bound and the red band's
		// top.
		mNewRecordDisplay.UpdateGuiPositions((mResourceIndicator.iconBoundY + redBackplateBounds.max.y) * 0.5f);
		
		// Puts the sparkle on the red band's lower edge, slightly in front of it.
		mGlowSparkleSprite.transform.position = mRedBackplate.transform.position + 
													new Vector3(0f, -redBackplateBounds.extents.y + 0.01f, -0.05f);
		
		mGlowSparkleXBounds = topLeftCorner.x * 1.5f;
		
		float challengesIconGroupBoundsMinY = 0f;
		if (mDisplayedChallenges != null)
		{
			float offsetCoef = -0.02f;
			
			// Stacks the challenges downward from -0.02 in steps of 0.23; three of them sit at
			// -0.02, -0.25 and -0.48.
			for (int i = 0; i < mDisplayedChallenges.Length; i++)
			{
				mDisplayedChallenges[i].localPosition = new Vector3(0f, offsetCoef, 0f);
				offsetCoef -= 0.23f;
			}
			challengesIconGroupBoundsMinY = mDisplayedChallenges[0].bounds.min.y;
		}
		
		mCoinDisplayYAnchor = (redBackplateBounds.max.y + challengesIconGroupBoundsMinY) * .5f;
		
		UpdateCoinDisplayGuiPosition(mCoinDisplayOffset);
		UpdateDistanceDisplayGuiPosition(mDistanceDisplayOffset);
		UpdateResourcesGuiPositions();
		
		mScoreText.localPosition = mRedBackplate.transform.position + new Vector3(0f, 0.01f, -0.05f);
	}
	
	/// <summary>
	/// Two input releases within 0.5 s of real time turn on fast counting for the rest of this
	/// showing. Real time is used so the check ignores time scale.
	/// </summary>
	protected override void	OnInputEnded(Ray iRay)
	{
		base.OnInputEnded(iRay);
		
		const float fastAnimationDeltaTime = 0.5f;
		if (Time.realtimeSinceStartup - mLastClickTime <= fastAnimationDeltaTime)
		{
			mEnableFastAnimation = true;
		}
		
		mLastClickTime = Time.realtimeSinceStartup;
	}
	
	/// <summary>
	/// Centres the text-plus-icon pair on iOffset. The left-anchored text starts at -width/2, and
	/// the icon follows after a 0.01 gap, centred by its half-width. With a 0.1 icon and 0.3 text,
	/// width is 0.41, the text starts at -0.205 and the icon centre lands at 0.155.
	/// </summary>
	private void			UpdateCoinDisplayGuiPosition(float iOffset)
	{
        Bounds potionIconBounds = mPotionIcon.GetComponent<MeshRenderer>().bounds;

		float width = potionIconBounds.size.x + mCoinsText.bounds.size.x + 0.01f;
		
		mCoinsText.position = new Vector3(-width * 0.5f + iOffset, 
			mCoinDisplayYAnchor + -.02f,
			-0.05f);
		
		mPotionIcon.transform.position = new Vector3(mCoinsText.position.x + mCoinsText.bounds.size.x + 0.01f + potionIconBounds.extents.x,
			mCoinsText.position.y - 0.01f,
			mCoinsText.position.z);
	}
	
	/// <summary>
	/// Uses the same layout and Y anchor as the coin row. Both rows occupy one spot, and they do
	/// not overlap visibly because each stage change zeroes both alphas.
	/// </summary>
	private void			UpdateDistanceDisplayGuiPosition(float iOffset)
	{
        Bounds distanceIconBounds = mDistanceIcon.GetComponent<MeshRenderer>().bounds;

		float width = distanceIconBounds.size.x + mDistanceText.bounds.size.x + 0.01f;
		
		mDistanceText.position = new Vector3(-width * 0.5f + iOffset, 
			mCoinDisplayYAnchor + -.02f,
			-0.05f);
		
		mDistanceIcon.transform.position = new Vector3(mDistanceText.position.x + mDistanceText.bounds.size.x + 0.01f + distanceIconBounds.extents.x,
			mDistanceText.position.y - 0.01f,
			mDistanceText.position.z);
	}

    /// <summary>
    /// Centres the icon row horizontally. The total length sums every icon's width plus the gaps,
    /// but each step uses icon 0's width, so the spacing assumes equal widths. Three 0.1-wide icons
    /// with 0.02 gaps give a length of 0.34, a start of -0.12 and centres at -0.12, 0 and 0.12.
    /// </summary>
    private void			UpdateResourcesGuiPositions()
	{
		if (mResourcesIcons == null || mResourcesIcons.Length == 0)
		{
			return;
		}
		
		const float iconIndent = 0.02f;
		
		float groupLength = mResourcesIcons.Sum(item => item.bounds.size.x);
		
		if (mResourcesIcons.Length > 1)
		{
			groupLength += iconIndent * (mResourcesIcons.Length - 1);
		}
		
		float iconBoundsX = mResourcesIcons[0].bounds.size.x;
		float iconBoundsY = mResourcesIcons[0].bounds.size.y;
		
		float startAnchor = -groupLength * 0.5f + iconBoundsX * 0.5f;
		
		for (int i = 0; i < mResourcesIcons.Length; i++)
		{
			float xOffset = startAnchor + iconBoundsX * i + iconIndent * i;	
			mResourcesIcons[i].position = new Vector3(xOffset, 
				mCoinDisplayYAnchor + 0.07f + -iconBoundsY * 0.5f, 
				-0.05f
				);
		}
	}
	
	/// <summary>
	/// Must be called before each enable. OnEnable reads these stats, and OnDisable clears them.
	/// </summary>
	public void			LoadSessionStats(SessionStats iSessionStats)
	{
		mSessionStats = iSessionStats;
	}
	
	/// <summary>
	/// Stops counting and shutdown, hides the overlays and releases this showing's displays and
	/// icons. The panel and close button are updated with a 100-second step right after being set
	/// to Hidden. Resetting to None also zeroes both row alphas.
	/// </summary>
	protected override void	OnDisable()
	{
		mScoreCountInProgress = false;
		mResourceIndicator.enable = false;
		mNewRecordDisplay.enabled = false;
		mShutdownInProgress = false;
		mSessionStats = null;
		
		mBottomControlPanel.panelState = MenuBottomControlPanel.PanelState.Hidden;
		mBottomControlPanel.Update(100f);
		
		mResourceIndicator.closeButtonState = MenuResourceIndicator.CloseButtonState.Hidden;
		mResourceIndicator.Update(100f);
		
		scoreCountingState = ScoreCountingState.None;

        if (mDisplayedChallenges != null)
		{
			foreach (var item in mDisplayedChallenges)
			{
				item.Destroy();
			}
			mDisplayedChallenges = null;
		}
		
		if (mResourcesIcons != null)
		{
			foreach (var item in mResourcesIcons)
			{
				item.Destroy();
			}
			mResourcesIcons = null;
		}
	}
	
	/// <summary>
	/// Without stats, it logs an error, cleans up and returns to Main. Otherwise it resets the
	/// flags, starts the Distance stage and builds challenge displays with their push buttons
	/// enabled. The key count comes from the completed challenges. Resource icons are created
	/// hidden and stay hidden until the Resources stage reveals them.
	/// </summary>
	protected override void	OnEnable()
	{
		if (mSessionStats == null)
		{
			Debug.LogError("Unable to load EndGameWindow: Session stats is null");
			OnDisable();
			mStateSwitch(MainMenuGui.State.Main);
			return;
		}
		
		mEnableFastAnimation = false;
		mResourceIndicator.enable = true;
		mNewRecordDisplay.enabled = false;
		mShutdownInProgress = false;
		mScoreCountInProgress = true;
        obscuredCoinsValue = mSessionStats.coins;
		mActivityTime = 0f;
		
		scoreCountingState = ScoreCountingState.Distance;
		
		mMultiplierDisplay.text = "x" + mSessionStats.scoreMultilayer;
		
		displayedCoins = -1;
		mTargetDisplayCoins = mSessionStats.coins;
		
		displayedScore = -1;
		mTargetDisplayScore = mSessionStats.totalScore;
		
		mChallengesAnimation = 0f;
		Challenge[] completedChallenges = mSessionStats.sessionChallenges;
		
		mDisplayedChallenges = completedChallenges.Select(delegate(Challenge _challenge) { 
			return new GuiChallengeDisplay(mRoot, _challenge, true, true);
		}).ToArray();

        obscuredKeysValue = completedChallenges.Count(_item => _item.completed == true);
		
		if (mSessionStats.resources != null && mSessionStats.resources.Count > 0)
		{
			mResourcesIcons = mSessionStats.resources.Select(delegate(CastleManager.PriceConstructor _resource) {
				return new GuiPriceIcon(mRoot, _resource.resourceType, _resource.value, ResourceIconScale, true);
			}).ToArray();
			
			
			foreach (var item in mResourcesIcons)
			{
				item.enable = false;
			}
			
			UpdateResourcesGuiPositions();
		}
	}
	
	/// <summary>
	/// Forwards the release to the resource indicator, whose close callback can start a Cancel
	/// shutdown. It launches a key from each challenge whose pick-up button was hit, and any
	/// bottom-panel result other than None starts a shutdown.
	/// </summary>
	protected override void	OnInputClick(Ray	iRay)
	{
		mResourceIndicator.OnInputRelease(iRay);
		
		if (mDisplayedChallenges != null)
		{
			foreach (var item in mDisplayedChallenges)
			{
				bool wasPushButtonPressed = item.RaycastPickUpButton(iRay);
				if (wasPushButtonPressed)
				{
					Vector3 startPoint;
					item.AnimateKey(out startPoint);
					mFlyingKeys.Add(new GuiFlyingKey(mRoot, startPoint, mResourceIndicator.keyPosition));
				}
			}
		}
		
		MenuBottomControlPanel.ActionFeedback feedback = mBottomControlPanel.Raycast(iRay);
		if (feedback != MenuBottomControlPanel.ActionFeedback.None)
		{
            Shutdown(feedback);
		}
    }

    /// <summary>
    /// Records the action and starts the shutdown. The autopick timer starts at 1, above the 0.4 s
    /// threshold, so the first automatic pick happens on the next Update. A later call replaces the
    /// stored action.
    /// </summary>
    private void Shutdown(MenuBottomControlPanel.ActionFeedback iResponse)
    {
        mActionOnShutdown = iResponse;
        mShutdownInProgress = true;
        mShutdownTime = 0;
        mTimeAfterLastAutopick = 1f;
    }

    /// <summary>
    /// Builds an alpha-blended textured plane under the given root at a fixed local position,
    /// scaled by 0.11. The renderer is returned through the out parameter so callers can drive its
    /// "_Alpha" property.
    /// </summary>
    private GameObject	CreateIcon(string iTextureLocation, GameObject iRoot, out MeshRenderer outMeshRenderer)
	{
		var icon = ResourceUtils.AssemblePlaneGOFromTexture(iTextureLocation, ResourceUtils.MaterialType.GuiAlpha,
															"PriceTag CurrencyIcon");
		icon.layer = Layer;
		
        icon.transform.parent = iRoot.transform; 
		
        icon.transform.localPosition = new Vector3(0.255f, 0.107f, 0.009f);
        icon.transform.localScale *= 0.11f;
        outMeshRenderer = icon.GetComponent<MeshRenderer>();
		return icon;
    }
}
