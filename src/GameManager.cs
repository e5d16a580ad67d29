using UnityEngine;

/// <summary>
/// *********README****************
/// Each update loop, relevant super state is updated based on the difference between mCurrentState and mNextState.
/// At the end of the update nextState=currentState.  
/// mNextGameState must be != InitialGameState.  
/// Look closer at implementation if you need to initialize some states at later period of time, don't forget to
/// do some recompile testing after that.  
/// ProccessInput(Touch iTouch) is called if top priority gui hasn't consumed the touch, so that number of touches
/// cannot be < 1 in that case.
/// GameObject(Instatiate) creation is order depenent.
/// ***********************************
/// 
/// Game super state manager. It will handle main game states like Intro, Menu and RunSession, as well as give the
/// interface for global query of game status.
/// Game super sates:
/// 
/// 		Intro			Starting state of the game.
/// 		Main Menu		Main game menu. Processes the rune and setting action. Has child sates
/// 		Run Session		Actual gameplay. Has child states.
/// </summary>
public class GameManager
{
	public enum GameState {
		None = 0,
		Initialization,
		Menu,
		RunSession,

		GameStatesCount // Not a game state, should be last element.
	}
	
	protected readonly BaseGameSuperState[] mGameStatesProcessors;
	protected GameState mCurrentGameState;
	protected GameState mNextGameState;
	
	const GameState InitialGameState = GameState.Initialization;
	
	private bool mInitialized;

	// High level logic, tasks that are similar across the whole game will be in this class.
	// Game state manager initialization, any 3 types of pooling, ...
	public GameManager ()
	{
		mCurrentGameState = GameState.None;
		mNextGameState = GameState.None;
		
		// One slot per GameState value, indexed by casting the enum; GameStatesCount sets the
		// length, so index 0 (None) stays null.
		mGameStatesProcessors = new BaseGameSuperState[(int)GameState.GameStatesCount];
		
		mGameStatesProcessors [(int)GameState.None] = null;
		
		// Only Initialization is built here; Menu and RunSession are built in Initialize, after
		// the data they rely on has loaded.
		mGameStatesProcessors [(int)GameState.Initialization] = new InitializationSuperState (this);
	}

	/// <summary>
	/// Called by the initialization state once the databases and common objects exist; until then
	/// the Menu and RunSession slots are null.
	/// </summary>
	public void Initialize()
	{
		mGameStatesProcessors [(int)GameState.Menu] = new MenuSuperState (this);
		mGameStatesProcessors [(int)GameState.RunSession] = new RunSuperState (this);

		mInitialized = true;
	}
	
	/// <summary>
	/// Main game state loop. Will process and/or hop between different super game states.
	/// </summary>
	/// <param name="iDeltaTime">I delta time.</param>
	public void Update (float iDeltaTime)
	{
		// On the first tick nothing has been requested yet, so the game starts in Initialization.
		if (mNextGameState == GameState.None) {
			mNextGameState = InitialGameState;
		}
		
		// Null while the current state is None, that is on the first tick only.
		BaseGameSuperState currentGameSuperState = mGameStatesProcessors [(int)mCurrentGameState];
		
		// Step 1, Handle live and sleeping GameSuperStates.
		if (mNextGameState == mCurrentGameState)
		{
			// None of the sate switches.
			// Expected state change in current state thick.
			// We should never execute this update in super states that are dying ( ShutDown state)
			// or their were suspended ( we have to wake them up by setting their next state,
			//  while our current state changes).
			if (currentGameSuperState.state == BaseGameSuperState.State.Initialized || currentGameSuperState.state == BaseGameSuperState.State.Running) {
				currentGameSuperState.Update(iDeltaTime);
			}
		}
		// Not an else: a state switch requested during the Update above is handled in the same
		// tick.
		if (mNextGameState != mCurrentGameState)
		{
			if (currentGameSuperState != null) {	// current game state might be NONE
				if (currentGameSuperState.state == BaseGameSuperState.State.Initialized || currentGameSuperState.state == BaseGameSuperState.State.Running) {
					currentGameSuperState.Shutdown ();
				}
			}
			// The switch goes ahead only once the old state reports ShutDown; if Shutdown leaves
			// it in another state, the switch is tried again next tick.
			if (currentGameSuperState == null || currentGameSuperState.state == BaseGameSuperState.State.ShutDown)
			{
				// Kept before Initialize and Update of the next state, since those may request a
				// further switch; that request then runs on a following tick.
				GameState nextTickState = mNextGameState;
				
				BaseGameSuperState nextGameSuperState = mGameStatesProcessors [(int)mNextGameState];
				// A state that is still live is not initialized again, only made current.
				if (nextGameSuperState.state == BaseGameSuperState.State.None || nextGameSuperState.state == BaseGameSuperState.State.ShutDown) {
					nextGameSuperState.Initialize();
					if (nextGameSuperState.state == BaseGameSuperState.State.Initialized || nextGameSuperState.state == BaseGameSuperState.State.Running) {
						nextGameSuperState.Update(iDeltaTime);
					}
				}

				mCurrentGameState = nextTickState;
			}
		}
	}
	
	public BaseGameSuperState gameState {
		get { return mGameStatesProcessors[(int)mCurrentGameState]; }
	}

	public GameState currentGameState {
		get { return mCurrentGameState; }
	}

	public GameState nextGameState { 
		set { 
			// Menu and RunSession are still null before Initialize, so switching to them early
			// would fail when the next tick indexes the array.
			if (!mInitialized && value > GameState.Initialization) {
				Debug.LogError("GameManager: Next state > Intro while final initialization hasn't been completed!");
			}
			mNextGameState = value; 
		} 
	}
	
	public BaseGameSuperState[] GameStatesProcessors { get { return mGameStatesProcessors; } }

	/// <summary>
	/// Must be called after the target state exists; before Initialize the Menu and RunSession
	/// slots are null.
	/// </summary>
	public void SetGameStateParameters( GameState iGameState, object iParameters  )
	{
		BaseGameSuperState lState = mGameStatesProcessors[(int)iGameState];
		lState.SetParameters( iParameters );
	}

}
