using UnityEngine;

/// <summary>
/// Base state for all game super states. Tracks input and offers methods
/// for performing individual steps of the game.
/// </summary>
public abstract class BaseGameSuperState
{
	/// <summary>
	/// Set once in the constructor; every state uses it to request transitions and to hand
	/// parameters to sibling states.
	/// </summary>
	public readonly GameManager mGameManager;		// Reference to parent game manager
	protected State mState;							// Current game state

	public State state { // Retrieve current game state if only
		get{ return mState; }
		protected set{ mState = value; }
	}
	
	protected BaseGameSuperState( GameManager iGameManager ) {
		mGameManager = iGameManager;
		state = State.None;
	}
	
	// Abstract methods.
	public abstract void Initialize();
	public abstract void Update(float iDeltaTime);
	public abstract void ProcessInput( Touch iTouch, InputProcessor.InterpretedAction iInterpretedAction, float iGyro);
	public abstract void Shutdown();
	public virtual void SetParameters(object iParameters) {}

	/// <summary>
	/// The managers check only Initialized or Running before calling Update or Shutdown; None and
	/// ShutDown mean the state must be initialized again.
	/// </summary>
	public enum State {
		None = 0,
		Initialized,
		Running,
		ShutDown,
		StatesCount // Should be the last element
	}
}
