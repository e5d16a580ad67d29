/*
 * Drives the game from one MonoBehaviour. Awake sets up networking, the platform service, the
 * popup manager and a GameManager queued for its initialization state. Each frame, time and input
 * go either to the popup manager or to the game manager, chosen by mState, and the callbacks given
 * to the popup manager switch mState between the two. Update ticks the time-scale, network and
 * time managers every frame whatever the state.
 */
using Assets.Scripts.Network;
using UnityEngine;


public class RootGameScript : MonoBehaviour
{
	private GameManager mGameManager;
    private PopupManager mPopupManager;
	private InputProcessor mInputProcessor;

    /// <summary>
    /// Starts as GameManager, the enum's first value, until a popup callback changes it.
    /// </summary>
    private State mState;

    public static float TimeScale = 1.0f;


    public void Awake()
	{
		Application.targetFrameRate = 60;

        NetworkController.Initialize();

        PlatformGameService.Initialize();

        mPopupManager = PopupManager.Instance;
        mPopupManager.Initialize( () => {
            mState = State.PopupManager;
        },
        () => {
            mState = State.GameManager;
        } );

		mGameManager = new GameManager();
		mGameManager.nextGameState = GameManager.GameState.Initialization;
		
		mInputProcessor = InputProcessor.Create();
    }

	public void Update()
	{
        float lDeltaTime = Time.deltaTime * TimeScale;
        // Popups advance by this value, so they ignore Time.timeScale but still follow the static
        // TimeScale multiplier.
        float lUnscaledDeltaTime = Time.unscaledDeltaTime * TimeScale;

        if ( mState == State.PopupManager ) {
            mPopupManager.Update( lUnscaledDeltaTime );
        }
        else if ( mState == State.GameManager ) {
            mGameManager.Update( lDeltaTime );
        }
        
        TimeScaleController.Update();
        NetworkController.Update();
        TimeManager.Update();
	}

    public void LateUpdate()
    {
		if ( mInputProcessor == null ) {
            return;
        }

        float lDeltaTime = Time.deltaTime * TimeScale;

        if ( mState == State.GameManager ) {
            mInputProcessor.Update( lDeltaTime, mGameManager.gameState );
        }
		else if ( mState == State.PopupManager ) {
            mInputProcessor.Update( lDeltaTime, mPopupManager );
        }
	}


    private enum State
    {
        GameManager,
        PopupManager
    }
}
