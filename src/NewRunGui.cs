/*
 * Runs the in-run GUI. It creates an orthographic camera that renders only layer 5, builds each
 * indicator on it, and drives them all from Update. Touches are routed to the indicators as rays,
 * distance reached becomes milestone notifications, and challenge and capture-reward events are
 * forwarded to the notifications panel. A screen-size change triggers a relayout on the next
 * frame. The GUI starts disabled; turning enable on shows the camera and rechecks the monster
 * button's tutorial gate.
 */
using UnityEngine;
using System.Collections.Generic;

public class NewRunGui
{
	private const int    Layer = 5;
    /// <summary>
    /// Maximum distance between press and release, in viewport units (fractions of the screen), for
    /// a release to count as a click.
    /// </summary>
    private const float  InputMapClickPositionTolerance = 0.175f;
    /// <summary>
    /// Real-time seconds within which a click also counts as a tap on the monster button.
    /// </summary>
    private const float  TapMaxTime = 0.2f;

    private bool mEnable = true;

    public bool enable
    {
        get
        {
            return mEnable;
        }
        
        // mEnable starts true, so the constructor's enable = false really deactivates the camera
        // object.
        set
        {
            if (mEnable == value)
            {
                return;
            }
            mEnable = value;
            mGuiCamera.enabled = value;
            mGuiCamera.gameObject.SetActive(value);
            if (value)
            {
                mMonsterModeIndicator.OnEnable();
            }
        }
    }

	private Camera mGuiCamera;
	private StatsIndicator mStatsIndicator;
	private MonsterModeIndicator mMonsterModeIndicator;
	private RunNotificationsGui mNotificationsGui;
	private MonsterTapFxGui mMonsterTapFx;
	private TutorialOverlayGui mTutorialOverlay;
	private DebugWarningGui mDebugWarningGui;

	private RoadRunner mRunner;
	private RunSuperState mRunSuperState;
	private System.Action SwitchStateToPause;
	private Vector2 mLastScreenSize;
	/// <summary>
	/// Set when a resize is seen at the end of Update; the relayout runs at the start of the next
	/// Update, before the elements update.
	/// </summary>
	private bool mUpdateGuiElementsPositions;

    /// <summary>
    /// Only one touch is tracked; further Began phases are ignored until an Ended or Canceled
    /// resets this.
    /// </summary>
    private bool    mTouchBegan;
    private Vector2 mInitialTouchPosition;
	private int     mMilestonesNotificationCount;
	private int     mNextDistanceMilestone;
    private MenuBottomControlPanel mMenuPanel;
    private bool mFakePanelAnimated;
    private float mFakePanelAnimationTime;
    private float mInitialTouchTime;

    /// <summary>
    /// Schedules the monster panel to slide back in a few seconds after the run-start animation.
    /// </summary>
    private bool mScheduleMonsterPanelExtension;
    private float mScheduleMonsterPanelExtensionTime;
	
	public NewRunGui(RoadRunner iRunner, RunSuperState iRunSuperState, System.Action iSwitchStateToPause)
	{
		if (iRunSuperState == null)
		{
			Debug.LogError("Unable to initialize RunGui: RunSuperState cannot be null");
		}
		
        mRunner = iRunner;
        mRunSuperState = iRunSuperState;
        SwitchStateToPause = iSwitchStateToPause;
        // The camera must exist first because every element is built on it.
        mGuiCamera = SetupGuiCamera();
        mStatsIndicator = new StatsIndicator(mGuiCamera, SwitchStateToPause);
        mMonsterModeIndicator = new MonsterModeIndicator(mGuiCamera, mRunner.mMonsterComponent, mRunner.TransformInToMonster);
        mNotificationsGui = new RunNotificationsGui(mGuiCamera);
        mDebugWarningGui = new DebugWarningGui(mGuiCamera);
        mMonsterTapFx = new MonsterTapFxGui(mGuiCamera);
        mTutorialOverlay = new TutorialOverlayGui(mGuiCamera);
        mMenuPanel = new MenuBottomControlPanel(mGuiCamera, MenuBottomControlPanel.PanelState.Displayed);
        mMenuPanel.enabled = false;

		// First layout, needed before the monster indicator's bar can show.
		UpdateGuiPositions();
        
        mLastScreenSize = new Vector2(Screen.width, Screen.height);

		mNextDistanceMilestone = GetDistanceMilestone(mMilestonesNotificationCount);
		
		CommonObjects.challengeController.ChallengeCompletedDuringSession += new ChallengeController.ChallengeCompletedDuringSessionHandler(QueueChallengeComplition);
		ShopManager.MonsterCaptureRewarded += QueueCaptureReward;
        enable = false;
	}
	
	public void Update(float iDeltaTime)
	{
		if (mUpdateGuiElementsPositions)
		{
			mUpdateGuiElementsPositions = false;
			UpdateGuiPositions();
		}
		
		mStatsIndicator.Update(mRunSuperState.mSessionStats, iDeltaTime);
		mMonsterModeIndicator.Update(iDeltaTime);
		mNotificationsGui.Update(iDeltaTime);
		mMonsterTapFx.Update(iDeltaTime);
        // Takes Unity's scaled frame time rather than iDeltaTime, unlike the elements above.
        mTutorialOverlay.Update(Time.deltaTime);

        // These use unscaled time, so they keep advancing when Time.timeScale is lowered.
        UpdateFakePanelAnimation(Time.unscaledDeltaTime);
		
		UpdateDistanceNotification(mRunSuperState.mSessionStats);
		
		UpdateScheduledMonsterPanelExtension(Time.unscaledDeltaTime);

        CheckGameWasSuspended(Time.unscaledDeltaTime);
		
		if (CheckScreenResize()) 
		{
			mUpdateGuiElementsPositions = true;
		}
	}

    /// <summary>
    /// A real-time gap of 2 s or more between frames is treated as the app having been suspended,
    /// and the run is paused; skipped in the editor.
    /// </summary>
    private void CheckGameWasSuspended(float iUnscaledDeltaTime)
    {
        if (Application.isEditor)
        {
            return;
        }

        if (iUnscaledDeltaTime >= 2.0f)
        {
            SwitchStateToPause();
        } 
    }
	
	private void UpdateScheduledMonsterPanelExtension(float iUnscaledDeltaTime)
	{
	  	if (mScheduleMonsterPanelExtension == false)
		{
			return;
		}
		
		mScheduleMonsterPanelExtensionTime += iUnscaledDeltaTime;
		
		const float  TargetTime = 3.0f;
		
		// Reshows the monster panel 3 real-time seconds after RunStartPanelAnimation scheduled it.
		if (mScheduleMonsterPanelExtensionTime >= TargetTime)
		{
			mScheduleMonsterPanelExtension = false;
			
			mMonsterModeIndicator.panelState = MonsterModeIndicator.PanelState.Displayed;
		}
	}

    private void UpdateFakePanelAnimation(float iUnscaledDeltaTime)
    {
        if (mFakePanelAnimated == false)
        {
            return;
        }

        const float  DeltaTimeStep = 0.013f;
        const float  TargeteAnimationTime = 1.5f;

        // Clamps each step to 0.013 s so a long frame cannot skip the animation. The 1.5 s run
        // therefore takes at least about 116 frames before the panel is turned off.
        float lDeltaTime = Mathf.Clamp(iUnscaledDeltaTime, 0.0f, DeltaTimeStep);

        mMenuPanel.Update(lDeltaTime);
        mFakePanelAnimationTime += lDeltaTime;

        if (mFakePanelAnimationTime >= TargeteAnimationTime)
        {
            mFakePanelAnimated = false;
            mMenuPanel.enabled = false;
        }
    }
	
    public void ProcessInput(Touch iTouch)
    {
		// While knocked out, any touch in progress is dropped, so its release will not be handled
		// as a click.
		if (mRunner.knockedOut)
		{
			mTouchBegan = false;
			return;
		}
		
        if (iTouch.phase == TouchPhase.Began && mTouchBegan == false)
        {
            mInitialTouchPosition = mGuiCamera.ScreenToViewportPoint(iTouch.position);
            mTouchBegan = true;
            mInitialTouchTime = Time.realtimeSinceStartup;

            Ray lBeganRay = mGuiCamera.ScreenPointToRay(iTouch.position);

            mMonsterModeIndicator.OnInputBegan(lBeganRay);
        }
        else if (iTouch.phase == TouchPhase.Ended)
        {
            Vector3 lInputPoint = mGuiCamera.ScreenToViewportPoint(iTouch.position);

            // E.g. a press at (0.5, 0.5) released at (0.6, 0.6) is 0.141 away, within 0.175, so it
            // counts as a click.
            if ((mInitialTouchPosition - new Vector2(lInputPoint.x, lInputPoint.y)).magnitude <= InputMapClickPositionTolerance)
            {
                Ray lRay = mGuiCamera.ScreenPointToRay(iTouch.position);
                mStatsIndicator.ProcessInput(lRay);
                mTutorialOverlay.OnInputRelease(lRay);
				
				// The monster button additionally needs the touch to last no more than TapMaxTime.
				if (Time.realtimeSinceStartup - mInitialTouchTime <= TapMaxTime)
				{
					mMonsterModeIndicator.OnInputTap(lRay);
				}
            }

            mTouchBegan = false;
        }
		else if (iTouch.phase == TouchPhase.Canceled)
		{
			mTouchBegan = false;
		}
        else if (iTouch.phase == TouchPhase.Stationary || iTouch.phase == TouchPhase.Moved)
        {
            Ray lRay = mGuiCamera.ScreenPointToRay(iTouch.position);
            mMonsterModeIndicator.OnInputHold(lRay);
        }
    }
	
	public void Reset(bool iResurrectionReset = false)
	{
		// A resurrection reset keeps milestone progress; a full reset restarts at the first
		// milestone.
		if (iResurrectionReset == false)
		{
			mMilestonesNotificationCount = 0;
			mNextDistanceMilestone = GetDistanceMilestone(mMilestonesNotificationCount);
		}
        mNotificationsGui.Reset();
        mTutorialOverlay.Reset();

        mMonsterModeIndicator.OnEnable();
	}
	
	public void RunStartPanelAnimation()
	{
        // The menu panel is forced extended and then told to hide, so it slides out over the next
        // 1.5 s. Meanwhile the monster panel starts hidden and is scheduled to return.
        mFakePanelAnimated = true;
        mFakePanelAnimationTime = 0f;

        mMenuPanel.enabled = true;
        mMenuPanel.ForceExtendDisplay();
        mMenuPanel.UpdateIndicators(false);
        mMenuPanel.panelState = MenuBottomControlPanel.PanelState.Hidden;

        mMonsterModeIndicator.ResetDisplay();

        mScheduleMonsterPanelExtension = true;
        mScheduleMonsterPanelExtensionTime = 0.0f;
	}

    /// <summary>
    /// Milestones run 500, 1000, 2000, 3000 and so on: count n gives 500 for n = 0 and 1000*n after
    /// that.
    /// </summary>
    private int GetDistanceMilestone(int iMilestonesNotificationCount)
    {
        if (iMilestonesNotificationCount == 0)
            return 500;
        if (iMilestonesNotificationCount == 1)
            return 1000;

        return 1000 + (iMilestonesNotificationCount - 1) * 1000;
    }
	
	private void UpdateDistanceNotification(SessionStats iSessionStats)
	{
		if (iSessionStats == null)
		{
			return;
		}
		
		// At most one milestone is queued per frame; a distance jump past several is caught up
		// over the following frames.
		if (iSessionStats.distance < mNextDistanceMilestone)
		{
			return;
		}
		
		mNotificationsGui.QueueDistanceNotification(mNextDistanceMilestone);
		
		++mMilestonesNotificationCount;
		mNextDistanceMilestone = GetDistanceMilestone(mMilestonesNotificationCount);
	}
	
	private void UpdateGuiPositions()
	{
		mDebugWarningGui.UpdateGuiPositions();
		mStatsIndicator.UpdateGuiPositions();
		mMonsterModeIndicator.UpdateGuiPositions();
        // Runs after the stats indicator's layout, since the notifications are placed below its
        // lowest bound.
        mNotificationsGui.UpdateGuiPositions(mStatsIndicator.GetMinYBound());
		mMonsterTapFx.UpdateGuiPositions();
        mTutorialOverlay.UpdateGuiPositions();
	}

	private void QueueChallengeComplition(Challenge iChallenge)
	{
		mNotificationsGui.QueueNotification(iChallenge);
	}

    private void QueueCaptureReward(List<CastleManager.PriceConstructor> iRewards)
    {
        mNotificationsGui.QueueNotification(iRewards);
    }

	private bool CheckScreenResize()
	{
		if (mLastScreenSize != new Vector2(Screen.width, Screen.height))
		{
			mLastScreenSize = new Vector2(Screen.width, Screen.height);
			return true;
		}
		
		return false;
	}
	
	private Camera SetupGuiCamera()
    {
        // Created at the world origin, which the corner mirroring in MonsterTapFxGui depends on.
        GameObject       lCameraObject = new GameObject { name = "Run Gui" };

        Camera lCamera = lCameraObject.AddComponent<Camera>();
        // Clears only depth, so the GUI draws over the scene. Depth 1 renders it after cameras at
        // the default depth 0. Orthographic size 1 makes the view 2 world units tall, and the
        // near/far planes keep z from -1 to 1.
        lCamera.clearFlags = CameraClearFlags.Depth;
        lCamera.backgroundColor = new Color(0, 0, 0, 0);
        lCamera.orthographic = true;
        lCamera.cullingMask = 1 << Layer;
        lCamera.eventMask = 0;
        lCamera.orthographicSize = 1;
        lCamera.farClipPlane = 1;
        lCamera.nearClipPlane = -1;
		lCamera.depth = 1;

        return lCamera;
    }
}
