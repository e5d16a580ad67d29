using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Main gameplay logic state. Substates Run, Pause and Resurrection. Responsible for generating run session logic for both
/// main menu as well as resurrection start. Manager track generation, Scoring, Environment, Gui and input for
/// each actual game loop substate (Run, Pause, Resurrection). Responsible for filling in final session stats data.
/// </summary>
public class RunSuperState : BaseGameSuperState
{
	public class RunInitializationParameters {
		public enum StartType { 
			MainMenu = 0,
			EndGame = 1,
			Pause = 2
		}
		public StartType startType;
	}
	
	public enum SubState {
		None = 0,
		Run,
		Pause,
		Resurrection,

		GameStatesCount // Not a game state, should be last element.
	}
	
	public  SessionStats mSessionStats { get; private set; }
	private SubState mCurrentSubState;
	private SubState mNextSubState;
	/// <summary>
	/// One slot per SubState; index 0 (None) stays null.
	/// </summary>
	public readonly RunSubstate[] mGameStatesProcessors;

	private RunInitializationParameters mInitializationParameters;

	private Debug_EventServerContributionDisplay mContributionDisplay;

	const SubState InitialGameState = SubState.Run;


	public RunSuperState( GameManager iGameManager ) : base(iGameManager)
	{
		mCurrentSubState = SubState.None;
		mNextSubState = SubState.None;
		
		mGameStatesProcessors = new RunSubstate[(int)SubState.GameStatesCount];
		
		mGameStatesProcessors [(int)SubState.None] = null; // No state.
		mGameStatesProcessors [(int)SubState.Run] = new RunSubstateRun( this );
		mGameStatesProcessors [(int)SubState.Pause] = new RunSubstatePause( this );
		mGameStatesProcessors [(int)SubState.Resurrection] = new RunSubstateResurrection( this );
		
		
		// Initialize everything except for None state.
		foreach( RunSubstate lRunSubState in mGameStatesProcessors ) {
			if (lRunSubState != null && lRunSubState.state == RunSubstate.State.None) {
				lRunSubState.Initialize();
			}
		}
	}
	
	public SubState nextSubstate {
		set { mNextSubState = value; }
	}

	public override void Initialize()
	{
		SoundSystem.StartMusic();
		
		// Load Session parameters from active profile.
		SessionConfig lConfig = new SessionConfig(CastleManager.castleEffects);
		
		// Create Session Stats.
		mSessionStats = new SessionStats(lConfig.scoreMultiplier, ProfileManager.profile.scoreRecord);
		
		// Camera state.
		CommonObjects.sceneCamera.state = SceneCamera.State.MenuRunBlending;
		
		// Pick objects.
		CommonObjects.pickupManager.InitializeSession( lConfig, mSessionStats );

		CommonObjects.tutorialController.InitializeSession();
		
		// Track.
		CommonObjects.pathDesigner.InitializeSession( lConfig, mSessionStats );
		
		CommonObjects.pathController.InitializePath( CommonObjects.menuEnvironment.environmentTile );
		
		// Setup runner callbacks.
		CommonObjects.runnerController.runnerDied += InitializeResurrection;
		
		// The death callback is attached before the runner starts, so a death early in the run
		// still reaches it.
		CommonObjects.runnerController.StartRun(mSessionStats, true, true);
		
		CommonObjects.catchRunner.StartRun (mSessionStats, true);
		
		// Subscribe to callbacks.
		ShopManager.MonsterCaptureRewarded += OnMonsterCaptureRewarded; 
		
		// Parameters.
		if (mInitializationParameters != null) {
			(mGameStatesProcessors[(int)SubState.Run] as RunSubstateRun).initializationParameters = mInitializationParameters;
			mInitializationParameters = null;
		}
		
		// Start with run.
		mNextSubState = SubState.Run;
		
		mState = State.Initialized;
		
		LoadTempDebugOptions();
	}
	
	public override void Update(float iDeltaTime)
	{
		mState = State.Running;
		
		// Initial state.
		if (mNextSubState == SubState.None) {
			mNextSubState = InitialGameState;
		}
		
		// Null while the substate is None, that is on the first tick after Initialize or Shutdown.
		RunSubstate currentSubstate = mGameStatesProcessors[(int)mCurrentSubState];
		
		// Step 1, Handle live and sleeping GameSuperStates.
		// ===========================
		if (mNextSubState == mCurrentSubState)
		{
			if (currentSubstate.state == RunSubstate.State.Initialized || currentSubstate.state == RunSubstate.State.Running) {
				currentSubstate.Update(iDeltaTime);
			}
		}
		// Not an else: a substate change requested during the update above is handled in the same
		// tick.
		if (mNextSubState != mCurrentSubState)
		{
			if (currentSubstate != null) {
				if (currentSubstate.state == RunSubstate.State.Initialized || currentSubstate.state == RunSubstate.State.Running) {
					currentSubstate.Suspend();
				}
			}
			// Initialized counts here because a substate that was never woken can be left
			// directly.
			if (currentSubstate == null || currentSubstate.state == RunSubstate.State.Suspended || currentSubstate.state == RunSubstate.State.Initialized)
			{
				SubState nextTickState = mNextSubState;
				
				RunSubstate nextSubState = mGameStatesProcessors[(int)mNextSubState];
				if (nextSubState.state == RunSubstate.State.None) {
					Debug.LogError("RunState: Substate in Update loop is not Initialized!");
				} else {
					nextSubState.AwakeAfterSuspension();
					if (nextSubState.state == RunSubstate.State.Initialized || nextSubState.state == RunSubstate.State.Running) {
						nextSubState.Update(iDeltaTime);
					}
					
				}
				// Becomes current even when the next substate was not initialized and only an
				// error was logged.
				mCurrentSubState = nextTickState;
			}
		}
	}
	
	public override void ProcessInput(Touch iTouch, InputProcessor.InterpretedAction iInterpretedAction, float iGyro)
	{
		// No input goes to a substate until the first Update has picked one.
		if (mCurrentSubState == SubState.None)
			return;

		RunSubstate currentSubstate = mGameStatesProcessors[(int)mCurrentSubState];
		
		// Input is dropped in the tick a substate change is pending.
		if (mNextSubState == mCurrentSubState) {
			if (currentSubstate.state == RunSubstate.State.Initialized || currentSubstate.state == RunSubstate.State.Running) {
				currentSubstate.ProcessInput( iTouch, iInterpretedAction, iGyro);
			}
		}
	}
	
	public override void Shutdown()
	{
		// Clean-up track.
		CommonObjects.pathDesigner.Shutdown();
		
		// Clean-up Pickups.
		CommonObjects.pickupManager.Clean();
		
		// Clean-up VFX.
		CommonObjects.fxManager.Clean();
		
		// Unsubscribe to callbacks.
		CommonObjects.runnerController.runnerDied -= InitializeResurrection; 
		
		// Clean-up tiles in scene.
		CommonObjects.pathController.Shutdown();
		
		// Unsubscribe to callbacks.
		ShopManager.MonsterCaptureRewarded -= OnMonsterCaptureRewarded; 
		
		// Environment
		SoundSystem.StopMusic();
		
		// Substates.
		foreach( RunSubstate lRunSubState in mGameStatesProcessors ) {
			if (lRunSubState != null) { // Null in case when last super state was known state.
				lRunSubState.Suspend();
			}
		}
		
		// Clear session, to prevent mistaken usage of the old session run values.
		mSessionStats = null;
		
		mCurrentSubState = SubState.None;
		mState = State.ShutDown;
	}

	public void EndSession()
	{
		// Force cleanup of the active run gui items.
		(mGameStatesProcessors[(int)SubState.Run] as RunSubstateRun).ResetGui(false);
		
		// Check if there are any challenges awarded.
		CommonObjects.challengeController.CheckCompletionOnSessionEnd(mSessionStats);

		// Set outputed challenge list.
		Challenge[] lOrigChallContainer = CommonObjects.challengeController.activeChallenges;
		// The challenges are copied before ProcessCompletedChallenges, so the end screen shows
		// their state at run end rather than after the awards.
		Challenge[] lSessionChallenges = new Challenge[lOrigChallContainer.Length];
		
		for (int i = 0; i < lOrigChallContainer.Length; i++ ) {
			lSessionChallenges[i] = lOrigChallContainer[i].Copy();
		}
		mSessionStats.sessionChallenges = lSessionChallenges;
		
		// Save challenge progression, and Award 
		CommonObjects.challengeController.ProcessCompletedChallenges();
		CommonObjects.challengeController.SaveChallengesProgression();

		// The run's contribution goes to the event server; a development build shows its answer.
		Assets.Scripts.Network.NetworkController.eventServerClient.ProcessContribution(mSessionStats, delegate(bool iSucces, int iContribution) {
			if (!Debug.isDebugBuild) return;
			if (mContributionDisplay == null) mContributionDisplay = new GameObject("Debug Event Contribution").AddComponent<Debug_EventServerContributionDisplay>();
			mContributionDisplay.Set(iSucces, iContribution);
		});

		// Save in active profile, what isn't saved at the time of the award.
		ProfileManager.profile.ApplyStats(mSessionStats);
		ProfileManager.profile.lastRunResources = mSessionStats.resources;
		ProfileManager.SaveResources(mSessionStats.resources);
		ProfileManager.SaveActiveProfile();

		AnalyticsManager.RecordSessionEnd(mSessionStats);
		
		mGameManager.GameStatesProcessors[(int)GameManager.GameState.Menu].SetParameters( mSessionStats );
		mGameManager.nextGameState = GameManager.GameState.Menu;
	}
	
	// Execute transition between Resurrection and Run; for the current run.
	public void ResurrectRunner()
	{
		// Move to run.
		nextSubstate = SubState.Run;
		
		// Check tutorial state.
		bool tutorialDisabled = !CommonObjects.tutorialController.enabled;
		
		// Hide tutorial canvas - if active.
		CommonObjects.tutorialController.OnAfterResurrection();
		
		// Force cleanup of the active run menu items.
		(mGameStatesProcessors[(int)SubState.Run] as RunSubstateRun).ResetGui(true);
		
		// Reset camera state.
		CommonObjects.sceneCamera.state = SceneCamera.State.Run;
		
		// Track.
		CommonObjects.pathDesigner.ResurrectionReset(tutorialDisabled);
		// Passing null means the path is rebuilt without the menu environment tile that the first
		// start uses.
		CommonObjects.pathController.InitializePath(null);
		
		// Setup runner position.
		CommonObjects.runnerController.RessurectionReset();
		
		// Clean-up Pickups.
		CommonObjects.pickupManager.Clean();
		
		// Clean-up VFX.
		CommonObjects.fxManager.Clean();
		
		// Start the catch runner, from scratch.
		CommonObjects.catchRunner.StartRun (mSessionStats, false);
		
		// Counts one resurrection for this session.
		mSessionStats.Record(SessionStats.RecordTarget.Resurrection, 1f, SessionStats.RecordType.Normal);
		
		// Runs the switch to Run at once, in this call, so the rebuilt track is used without
		// waiting for the next tick.
		Update(0);
	}

	// Call back from CharaterConntroller.
	// Killing of runner, run over -> transit to resurrection state.
	private void InitializeResurrection()
	{			
		mNextSubState = SubState.Resurrection;// New state - Pause is updated.
	}
	
	private void LoadTempDebugOptions()
	{
		bool lAutoSteering = PlayerPrefs.GetInt ("Debug Gui Autoturn") == 1;
		bool lMonsterAutoSteering = PlayerPrefs.GetInt ("Debug Gui MonsterAutoturn") == 1;
		bool lUnkillable = PlayerPrefs.GetInt ("Debug Gui UnKillable") == 1;
		bool lMonsterTransFormFree = PlayerPrefs.GetInt ("Debug Gui TempMonsterTransforFree") == 1;
		bool lMonsterActivationMode = PlayerPrefs.GetInt ("Debug Gui TempMonsterActivationMode") == 1;
		
		CommonObjects.runnerController.mAutoTurn = lAutoSteering;
		CommonObjects.runnerController.mUnkillable = lUnkillable;
		CommonObjects.runnerController.mMonsterComponent.TempMonsterTransforFree = lMonsterTransFormFree;
		
	}
	
	private void OnMonsterCaptureRewarded(List<CastleManager.PriceConstructor> iRewards) 
	{
		// The reward can come after Shutdown has cleared the stats; it is then logged and dropped.
		if (mSessionStats == null) {
			Debug.LogError("RunSuperState: Unable to record MonsterCapture Rewards, Session stats is null.");
			return;
		}
		mSessionStats.SaveResources(iRewards);
	}
	
	public override void SetParameters(object iParameters) 
	{
		// A wrong type is rejected and the previous parameters are kept.
		if (!(iParameters is RunInitializationParameters)) {
			Debug.LogError("RunSupperState: Unable to process received parameters.");
			return;
		}
		mInitializationParameters = iParameters  as RunInitializationParameters;
	}
}
