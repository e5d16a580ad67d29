using UnityEngine;

/// <summary>
/// Menu super state. Handles the main game menu rendering and interactivity. Processes the menu logic, renders 
/// the environmnets, as well as calling lazy gameplay logic notablly inxle runner idel looping, and pickup 
/// object rotation and movement. Handles the input processing for the Main Menu Gui and World Game Objects (Castle,...)
/// </summary>
public class MenuSuperState : BaseGameSuperState
{
	private MainMenuGui mMainMenuGui;
	private SessionStats mSessionStats;
	private GameObject mIntroSplashRoot;
	private int mIntroSplashFrameCount;

	/// <summary>
	/// The menu environment gets true only when it is first enabled; every later enable passes
	/// false.
	/// </summary>
	private bool mFirstTimeInitialization = true;

	public MenuSuperState( GameManager iGameManager ) : base (iGameManager) {
		// The GUI gets InitiateShutdown as its callback, so GUI actions can start a run.
		mMainMenuGui = new MainMenuGui( InitiateShutdown );
		mMainMenuGui.enable = false;
	}

	public override void Initialize()
	{
		CommonObjects.sceneCamera.state = SceneCamera.State.Menu;
		CommonObjects.runnerController.behaviourState = RoadRunner.BehaviourState.MenuIdle;
		CommonObjects.catchRunner.status = CatchRunner.Status.MenuIdle;
		CommonObjects.sceneCamera.SwitchFog( "Menu Enviroment", false );

		// To position runer in the default strafe. This data is loaded from the profile.
		CommonObjects.runnerController.Update(1.0f);
		
		mMainMenuGui.enable = true;
		
		// Session stats from a finished run are shown once and then cleared, so re-entering the
		// menu without a run shows the main menu.
		if(mSessionStats != null) {
			mMainMenuGui.DisplayEndGameMenu(mSessionStats);
			mSessionStats = null;
		}

		mState = State.Initialized;
		
		// Draws the first frame at once, with no time passing, so the menu is not blank for a
		// tick.
		Update(0);
	}
	
	public override void Update(float iDeltaTime)
	{
		// Menu - slow mo.
		if ( mMainMenuGui.state == MainMenuGui.State.Main ) {
			TimeScaleController.timeScale = TimeScaleController.TimeScaleType.ManualControl;
		} else {
			TimeScaleController.timeScale = TimeScaleController.TimeScaleType.Running;
		}
		
		// Camera, environment and GUI use unscaled time so they keep normal speed while the menu
		// sets the time scale.
		float realTimeDelta = Time.unscaledDeltaTime;

		CommonObjects.runnerController.Update( iDeltaTime );
		
		CommonObjects.sceneCamera.Update( realTimeDelta );
		
		CommonObjects.catchRunner.Update( iDeltaTime );
		
		CommonObjects.menuEnvironment.Update(realTimeDelta);
		
		mState = State.Running;

		mMainMenuGui.Update( realTimeDelta );
		
		UpdateEnvironmentState();
		
		
		if ( Input.GetKeyDown( KeyCode.Space ) ){
			InitiateShutdown();
		}
		// The splash stays for five menu updates (count above 4), giving the menu time to render
		// before the splash is removed.
		if (mIntroSplashRoot != null) {
			mIntroSplashFrameCount++;
			if(mIntroSplashFrameCount > 4) {
				GameObject.Destroy(mIntroSplashRoot);
			}
		}

		// The callback runs when a profile conflict resolves, and redraws the menu from the
		// reloaded profile.
		ProfileManager.UpdateResolveProfileConflict(mMainMenuGui.activeWindow.mGuiCamera, OnProfileReload);
	}

	// If conflict has been resolved, gui is in the reset state.
	private void OnProfileReload() {
		// The castle's nodes and effects come first, so the reinitialized gui shows them.
		CastleManager.UpdateNodeStatus();
		SoundSystem.SubscribeToProfile();
		// Force cleanup of the active menu items.
		mMainMenuGui.enable = false;
		
		// Reinitialize the gui.
		mMainMenuGui.enable = true;

		// Redraw the character model in strafe idel.
		Debug.Log(ProfileManager.profile.activeCharacterAvatar);
		CommonObjects.runnerController.characterAvatar=ProfileManager.profile.activeCharacterAvatar;
		CommonObjects.runnerController.monsterAvatar=ProfileManager.profile.activeMonsterAvatar;
	}
	
	public override void ProcessInput( Touch iTouch, InputProcessor.InterpretedAction iInterpretedAction, float iGyro)
	{
		mMainMenuGui.ProcessInput (iTouch);

		// Checked again after input, because a touch can switch the GUI window within the same
		// frame.
		UpdateEnvironmentState();
	}
	
	private void UpdateEnvironmentState()
	{
		// Enable/Disable menu environment per gui state.
		if (mMainMenuGui.state == MainMenuGui.State.Main || mMainMenuGui.state == MainMenuGui.State.EndGameMenu ) {
			if (!CommonObjects.menuEnvironment.enabled) {
				CommonObjects.menuEnvironment.Enable(mFirstTimeInitialization);
				mFirstTimeInitialization = false;
			}
		} else { 
			if (CommonObjects.menuEnvironment.enabled) {
				CommonObjects.menuEnvironment.Disable(true);
			}
		}
		
	}
	
	// Shutdown current Menu logic and start new run.
	private void InitiateShutdown()
	{
		RunSuperState.RunInitializationParameters lParams = new RunSuperState.RunInitializationParameters();
		// A run started from the main window counts as MainMenu; from any other window, such as
		// end-game, it counts as EndGame.
		lParams.startType = (mMainMenuGui.state == MainMenuGui.State.Main) ? 
										RunSuperState.RunInitializationParameters.StartType.MainMenu : 
										RunSuperState.RunInitializationParameters.StartType.EndGame;
		mGameManager.GameStatesProcessors[(int)GameManager.GameState.RunSession].SetParameters( lParams );
		mGameManager.nextGameState = GameManager.GameState.RunSession;
	}
	
	public override void Shutdown()
	{
		mMainMenuGui.enable = false;
		
		// Hand the menu environment over to the run.
		CommonObjects.menuEnvironment.OnRunStart();

		mState = State.ShutDown;
	}
	
	public override void SetParameters(object iParameters)
	{
		base.SetParameters (iParameters);
		
		// Takes either run-end stats or intro splash parameters; any other object is ignored
		// without error.
		SessionStats lSessionStats = iParameters as SessionStats;
		if (lSessionStats != null) {
			mSessionStats = lSessionStats;
		}

		InitializationSuperState.IntroTransitionParameters introParams = iParameters as InitializationSuperState.IntroTransitionParameters;
		if (introParams != null) {
			mIntroSplashRoot = introParams.splashScreenRoot;
			mIntroSplashFrameCount = 0;
		}
	}
}
