/*
 * Lays out three buttons along the bottom of the view: a large start button at the bottom-right,
 * and avatar and castle buttons spread across the space to its left. A castle indicator shows the
 * number of possible upgrades. The whole row slides up and down between a shown shift of 0 and a
 * hidden shift of HiddenPanelOffset. panelState sets the target, and Update eases toward it and
 * lays the buttons out again. Raycast turns a hit into an ActionFeedback for the owning window.
 */
using System;
using UnityEngine;

	public class MenuBottomControlPanel
	{
		public enum PanelState
		{
			Hidden,
			Displayed
		}

		public enum ActionFeedback
		{
			None,
			StartSession,
			Avatars,
			Castle,
			Cancel
		}

		/// <summary>
		/// This vertical shift, in world units, is added to every button's y position when the
		/// panel is hidden.
		/// </summary>
		public const float HiddenPanelOffset = -0.4f;
		
		private const int Layer = 5;
		
		private const float mScale = 1f;

		public MenuBottomControlPanel(Camera iCamera, PanelState iPanelState = PanelState.Displayed)
		{
			mCamera = iCamera;
			// mPanelShift starts at 0, so a new panel appears fully extended unless ResetDisplay
			// is called.
			mPanelState = iPanelState;
			var wCommonButtonSize = 0.32f;
			
			mStartSessionButton = LoadButton(iCamera, wCommonButtonSize * 1.2f, "Gui/Prorotype/Buttons/Button_StartRun_Inactive");
			mAvatarButton = LoadButton(iCamera, wCommonButtonSize * 0.86f, "Gui/Prorotype/Buttons/Button_CharacterSelector_Inactive");
			mCastleButton = LoadButton(iCamera, wCommonButtonSize * 0.86f, "Gui/Prorotype/Buttons/Button_Castle_Inactive");

			// The indicator stays hidden until UpdateIndicators finds at least one possible
			// upgrade.
			mCastleIndicator = new GuiButtonIndicator(iCamera.gameObject, 1.6f);
			mCastleIndicator.enabled = false;
		}

		public PanelState panelState
		{
			get
			{
				return mPanelState;
			}
			set
			{
				if(mPanelState == value)
				{
					return;
				}
				// This only stores the target; the movement happens in Update.
				mPanelState = value;
			}
		}
		
		public bool enabled 
		{
			get
			{
				return mPanelEnabled;
			}
			set
			{
				// mPanelEnabled starts false, so setting false first does nothing and leaves the
				// buttons in their own state.
				if(mPanelEnabled == value)
				{
					return;
				}
				
				mPanelEnabled = value;
				
				mStartSessionButton.enabled = value;
				mAvatarButton.enabled = value;
				mCastleButton.enabled = value;
				mCastleIndicator.enabled = value;
			}
		}
		
		public void Update(float iDeltaTime)
		{
			float wTargetPanelShift = 0f;
			if(panelState == PanelState.Displayed)
			{
				wTargetPanelShift = 0f;
			}
			else
			{
				wTargetPanelShift = HiddenPanelOffset;
			}

			// This is an exponential approach that covers deltaTime*6 of the gap each frame, and
			// Lerp clamps t at 1. From -0.4 with a delta of 0.02, the shift becomes -0.4 +
			// 0.12*0.4 = -0.352.
			float wNewPanelShift = Mathf.Lerp(mPanelShift, wTargetPanelShift, iDeltaTime*6f);
			
			if(wNewPanelShift != mPanelShift)
			{
				mPanelShift = wNewPanelShift;
				UpdateGuiPositions();
			}
			// The panel counts as fully extended within 0.01 of zero. This is also true when the
			// panel is hidden and the offset is near zero.
			bool wPanelFullyExtended = Math.Abs(mPanelShift) < 0.01f;
			
			mCastleIndicator.Update(iDeltaTime);
			
			// An armed pulse fires on the first extended frame, and only if the indicator shows a
			// positive count. The flag is cleared either way.
			if(mPulseIndicatorsOnExtendedPanel && wPanelFullyExtended)
			{
				if(mCastleIndicator.displayedInt > 0)
				{
					mCastleIndicator.AnimatePulse();
				}
				
				mPulseIndicatorsOnExtendedPanel = false;
			}
		}
		
		public void UpdateGuiPositions ()
		{
			var wRightEdgeOffset = new Vector2(-0.03f, 0.01f) * mScale;
			
			Vector3 wBottomRightPoint = mCamera.ViewportToWorldPoint(new Vector3(1, 0, 0)); 

			// The start button's right edge is 0.03 in from the right side and its bottom is 0.01
			// up, both moved by the panel shift.
			mStartSessionButton.position = wBottomRightPoint + 
				new Vector3(-mStartSessionButton.bounds.extents.x + wRightEdgeOffset.x, 
				            mStartSessionButton.bounds.extents.y + wRightEdgeOffset.y + mPanelShift, 0);
			
			// compute space between GameObjects
			Vector3 wBottomLeftPoint = mCamera.ViewportToWorldPoint(new Vector3(0, 0, 0)); 
			
			float wEdgeOfStartButton = mStartSessionButton.position.x - mStartSessionButton.bounds.extents.x;
			
			// This width is |left x| plus the start button's left edge x, which equals the
			// distance between them when the view's left edge is at x ≤ 0.
			float wTotalPanelWidth = Math.Abs(wBottomLeftPoint.x) + wEdgeOfStartButton;
			// The leftover width is split into thirds. The left margin is 1.15 thirds and the gap
			// between buttons is 0.7 thirds. For a width of 1.0 and buttons totalling 0.5, the
			// third is 0.1667, the margin 0.1917 and the gap 0.1167.
			float wSpaceWidth = (wTotalPanelWidth - (mAvatarButton.bounds.size.x + mCastleButton.bounds.size.x)) * 0.33333f;
			
			float wLeftOffset = wSpaceWidth + wSpaceWidth * 0.15f;
			float wBetweenButtonsOffset = wSpaceWidth - wSpaceWidth *0.30f;
			
			float wOffsetBetweenButtons = mStartSessionButton.bounds.extents.y - mAvatarButton.bounds.extents.y;
			
			// This works out to bottom y plus the start button's half-height plus the shift. So
			// the smaller buttons' centres sit 0.01 below the start button's centre.
			float wCombinedButtonsYOffset = wBottomLeftPoint.y + 
				mAvatarButton.bounds.extents.y + mPanelShift + wOffsetBetweenButtons;
			
			mAvatarButton.position = new Vector3(wBottomLeftPoint.x + wLeftOffset + mAvatarButton.bounds.extents.x,
				                                 wCombinedButtonsYOffset, 0);
			
			mCastleButton.position = new Vector3(wBottomLeftPoint.x + wLeftOffset + mAvatarButton.bounds.size.x +
				                                 wBetweenButtonsOffset + mCastleButton.bounds.extents.x,
				                                 wCombinedButtonsYOffset, 0); 
			
			// only top edge offset (the rest is computed)
			var wCastleButtonIndicatorOffset = new Vector3(-0.12f, 0.13f, -0.02f) * mScale;
			
			mCastleIndicator.position = mCastleButton.position + wCastleButtonIndicatorOffset;
		}
		
		public void ResetDisplay()
		{
			// The panel snaps to hidden with no animation and any armed pulse is dropped.
			panelState = PanelState.Hidden;
			mPanelShift = HiddenPanelOffset;
			mPulseIndicatorsOnExtendedPanel = false;
		}
		
		public void ForceExtendDisplay()
		{
			panelState = PanelState.Displayed;
			mPanelShift = 0f;
			mPulseIndicatorsOnExtendedPanel = false;
		}
		
		public void UpdateIndicators(bool iPulseIndicatorsOnExtendedPanel = false)
		{
			// Passing false never clears a pulse that is already armed.
			if(iPulseIndicatorsOnExtendedPanel == true)
			{
				mPulseIndicatorsOnExtendedPanel = true;
			}
			
			//update cestle indicator
			int wCountOfUpgrades = CastleManager.GetCountOfPossibleUpgrades();
			if(wCountOfUpgrades == 0)
			{
				// With zero upgrades the indicator is hidden and its last count is left as it was.
				mCastleIndicator.enabled = false;
			}
			else
			{
				mCastleIndicator.enabled = true;
				mCastleIndicator.displayedInt =  wCountOfUpgrades;
			}
		}
		
		public ActionFeedback Raycast(Ray iRay)
		{
			// Buttons are tested in a fixed order, and the first hit wins.
			if (mStartSessionButton.Raycast(iRay))
			{
				return ActionFeedback.StartSession;
			}
			if (mAvatarButton.Raycast(iRay))
			{
				return ActionFeedback.Avatars;
			}
			if (mCastleButton.Raycast(iRay))
			{
				return ActionFeedback.Castle;
			}
			return ActionFeedback.None;
		}
		
		private GuiButton LoadButton(Camera iCamera, float iSize, string iTextureLocation)
		{
			Texture2D wTexture = Resources.Load(iTextureLocation, typeof(Texture2D)) as Texture2D;
			// A missing texture is only logged, and the button is still built with a null texture.
			if (wTexture == null)
			{
				Debug.LogError("RunGui: Unable to load Button texture at " + iTextureLocation);
			}

			var wButton = new GuiButton(iCamera.gameObject, null)
			{
				texture = wTexture,
				size = iSize,
				layer = Layer,
			};
			wButton.ApplyTextureProportionalSize();
			return wButton;
		}

		private readonly Camera mCamera;
		private readonly GuiButton mStartSessionButton;
		private readonly GuiButton mAvatarButton;
		private readonly GuiButton mCastleButton;
		private PanelState mPanelState;
		private float mPanelShift;
		private GuiButtonIndicator mCastleIndicator;
		private bool mPulseIndicatorsOnExtendedPanel;
		private bool mPanelEnabled;
	}
