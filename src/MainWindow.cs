/*
 * Builds the main menu screen on its own camera. It has an options button in the top-left corner,
 * a shop button with a purchase indicator in the top-right corner, a best-score indicator at the
 * top and the bottom control panel. In debug builds it adds three more buttons. Clicks go to the
 * bottom panel first, then to the shop and debug buttons, and screen changes are requested through
 * the state-switch callback. Enabling the window resets the bottom panel so it slides in again.
 */
using System;
using UnityEngine;

    public class MainWindow : MenuWindow
    {
        private const float mScale = 1f;
        
        private readonly Action StartSession;
        
        public MainWindow(GameObject iRoot, Action<MainMenuGui.State> iStateSwitch, Action iStartSession,
                             MainMenuGui iMainMenuGui)
        : base(iStateSwitch, iMainMenuGui)
        {
            StartSession = iStartSession;
            
			// Every element below is attached to this camera and positioned through its viewport.
			mGuiCamera = CreateCamera(iRoot, "Main Window");

			mMaxScoreIndicator = new MenuMaxScoreIndicator(mGuiCamera);
			mBottomControlPanel = new MenuBottomControlPanel(mGuiCamera);

			// Button sizes scale from this base: options 0.153, shop 0.238, each debug button
			// 0.102.
			var wCommonButtonSize = 0.34f;

			mOptionsButton = LoadButton(mGuiCamera, wCommonButtonSize*0.45f, "Gui/Prorotype/Buttons/Button_Options_Inactive");
            mShopButton = LoadButton(mGuiCamera, wCommonButtonSize*0.7f, "Gui/Prorotype/Buttons/Button_Crate_Inactive");

			mShopIndicator = AssamblePlaneGameObject(mGuiCamera, 0.12f, "Gui/Prorotype/Buttons/Button_IndicatorGreen_Backplate", null, ResourceUtils.MaterialType.Gui);

			// The options button is created and positioned but starts disabled.
			mOptionsButton.enabled = false;

			// Outside debug builds these fields stay null, and the null checks in
			// UpdateGuiPositions and OnInputClick skip them.
			if(UnityEngine.Debug.isDebugBuild)
            {
                mDebugChallangesButton = LoadButton(mGuiCamera, wCommonButtonSize*0.3f, "Gui/Prorotype/Buttons/Button_DebugChallanges_Inactive");
                mDebugNetworkButton = LoadButton(mGuiCamera, wCommonButtonSize*0.3f, "Gui/Prorotype/Buttons/Button_DebugNetwork_Inactive");
				mDebugProfileButton = LoadButton(mGuiCamera, wCommonButtonSize*0.3f, "Gui/Prorotype/Buttons/Button_DebugNetwork_Inactive");
            }
        }

        public override void Update(float iDeltaTime)
        {
            UpdateIndicators(iDeltaTime);
        }

        private void UpdateIndicators(float iDeltaTime)
        {
			int wShopWindowIndication = ShopManager.GetShopWindowIndication();
			// The indicator is shown whenever the shop reports any non-zero value.
			if(wShopWindowIndication == 0)
			{
				// disable shop indicator when no purchases available
				mShopIndicator.SetActive(false);
			}
			else
			{
				mShopIndicator.SetActive(true);
			}
		
			// The panel slides by deltaTime*6 of the remaining distance each frame, so capping the
			// delta at 0.02 s limits one frame's move to 12% even after a long frame.
			float wClippedDeltaTime = Mathf.Clamp(iDeltaTime, 0f, 0.02f);
			mBottomControlPanel.Update(wClippedDeltaTime);
        }

        public override void UpdateGuiPositions ()
        {
			mBottomControlPanel.UpdateGuiPositions();
			mMaxScoreIndicator.UpdateGuiPositions();

			var wOptionsButtonOffset = new Vector2(0.040f, -0.040f) * mScale;
			{
				Vector3 wUpperLeftPoint = mGuiCamera.ViewportToWorldPoint(new Vector3(0, 1, 0)); 
				// Offsetting by the button's extents places its edge, not its centre, 0.04 in from
				// the top-left corner of the view.
				mOptionsButton.position = wUpperLeftPoint + 
					new Vector3(mOptionsButton.bounds.extents.x + wOptionsButtonOffset.x, 
					            -mOptionsButton.bounds.extents.y + wOptionsButtonOffset.y, 0); 
			}

			var wShopButtonOffset = new Vector2(-0.040f, -0.040f) * mScale;
			var wShopButtonIndicatorOffset = new Vector3(-0.115f, 0.085f, -0.02f) * mScale;
            {
                Vector3 wUpperRightPoint = mGuiCamera.ViewportToWorldPoint(new Vector3(1, 1, 0)); 
                mShopButton.position = wUpperRightPoint +
                    new Vector3(-mShopButton.bounds.extents.x + wShopButtonOffset.x, 
                                -mShopButton.bounds.extents.y + wShopButtonOffset.y, 0);

				// The indicator follows the shop button and is shifted by -0.02 in z.
				mShopIndicator.transform.position = mShopButton.position + wShopButtonIndicatorOffset;
            }

            // The three debug buttons are created together, so checking one for null covers all
            // three. They are stacked below the options button with 0.03 gaps.
            if (mDebugChallangesButton != null)
            {
                Vector3 wUpperLeftPoint = mGuiCamera.ViewportToWorldPoint(new Vector3(0, 1, 0)); 
                
                mDebugChallangesButton.position = new Vector3(wUpperLeftPoint.x + mDebugChallangesButton.bounds.extents.x + 0.04f, 
                                                          mOptionsButton.bounds.min.y - mDebugChallangesButton.bounds.extents.y - 0.03f, 
                                                          0);
                
                mDebugNetworkButton.position = mDebugChallangesButton.position + 
                                         new Vector3(0, -mDebugNetworkButton.bounds.size.y - 0.03f, 0);
				
				mDebugProfileButton.position = mDebugNetworkButton.position + 
					new Vector3(0, -mDebugProfileButton.bounds.size.y - 0.03f, 0);
            }
        }
        
        protected override void OnInputClick(Ray iRay)
        {
			// Bottom-panel actions are checked first and return at once, so a hit there never
			// reaches the shop or debug checks.
			var wBottomControlPanelAction = mBottomControlPanel.Raycast(iRay);
			if(wBottomControlPanelAction == MenuBottomControlPanel.ActionFeedback.Avatars)
			{
				if(mStateSwitch != null)
				{
					mStateSwitch(MainMenuGui.State.Avatars);
				}
				return;
			}
			if(wBottomControlPanelAction == MenuBottomControlPanel.ActionFeedback.Castle)
			{
				if(mStateSwitch != null)
				{
					mStateSwitch(MainMenuGui.State.Castle);
				}
				return;
			}
			if(wBottomControlPanelAction == MenuBottomControlPanel.ActionFeedback.StartSession)
			{
				if(StartSession != null)
				{
					StartSession();
				}
				return;
			}

            // A shop hit does not return, so the debug checks still run after it. Those checks
            // form an else-if chain, so at most one debug screen is requested.
            if (mShopButton.Raycast(iRay))
            {
                if (mStateSwitch != null)
                {
                    mStateSwitch(MainMenuGui.State.Shop);
                }
            }

            if (mDebugChallangesButton != null && mDebugChallangesButton.Raycast(iRay))
            {
                if (mStateSwitch != null)
                {
                    mStateSwitch(MainMenuGui.State.Challenges);
                }
            }
            else if (mDebugNetworkButton != null && mDebugNetworkButton.Raycast(iRay))
            {
                if (mStateSwitch != null)
                {
                    mStateSwitch(MainMenuGui.State.Network);
                }
            }
			else if (mDebugProfileButton != null && mDebugProfileButton.Raycast(iRay))
			{
				if (mStateSwitch != null)
				{
					mStateSwitch(MainMenuGui.State.ProfileEditor);
				}
			}
        }

        protected override void OnDisable()
        {
            // nothing to do here
        }
        
        protected override void OnEnable()
        {
			// The panel is snapped to hidden and then set to Displayed, so Update slides it up
			// from the hidden offset. Passing true arms a one-time pulse of the castle indicator
			// once the panel is fully up.
			mBottomControlPanel.ResetDisplay();
			mBottomControlPanel.panelState = MenuBottomControlPanel.PanelState.Displayed;
			mBottomControlPanel.UpdateIndicators(true);
			mMaxScoreIndicator.UpdateScore();
        }
        
        private GuiButton mOptionsButton;

        private GuiButton mShopButton;

		private MenuBottomControlPanel mBottomControlPanel;
		
		private MenuMaxScoreIndicator mMaxScoreIndicator;

		private GameObject mShopIndicator;

        private GuiButton mDebugChallangesButton;

        private GuiButton mDebugNetworkButton;

		private GuiButton mDebugProfileButton;
		
    }
