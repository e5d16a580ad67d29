/*
 * Opens the game by showing a splash camera, then runs each global manager's Initialize in a fixed
 * order and asks the GameManager for the Menu state. Under GameManager's loop, Initialize and one
 * Update run in the same tick. The Menu request at the end of that Update makes the next tick call
 * Shutdown. Shutdown passes the splash object to the menu state, which destroys it after a few of
 * its own updates.
 */
using UnityEngine;

/// <summary>
/// First game super state. It will handle different Execution Events (to load resources needed for
/// the game like Database, audio...). Afterwards it creates basic title screen.
/// </summary>
public class InitializationSuperState : BaseGameSuperState
{
	private Camera mSplashCamera;
	private float  mIniStateTime;
		
	public InitializationSuperState( GameManager iGameManager ) : base (iGameManager) {}


	public override void Initialize()
	{
		mSplashCamera = LoadSplashCamera();
		mState = State.Initialized;
	}
	
	public override void Update(float iDeltaTime)
	{
		// All loading happens in this single call. The Menu request below stops GameManager from
		// running Update again.
		mState = State.Running;

		Database.Initialize(); 
		TilePool.Initialize();
		TextManager.Initialize();
		
		//	Just for android.
		if (Debug.isDebugBuild && Application.isMobilePlatform) {
			InitializeExceptionReporter();
		}
		
		ProfileManager.Initialize(mSplashCamera);
		ShopManager.Initialize();
		CastleManager.Initialize();
		SoundSystem.Initialize(mGameManager);
		// Reads the tile catalog, so it relies on Database.Initialize having run earlier in this
		// method.
		CommonObjects.Initialize(Database.Tiles.catalog);
		
		ProfileManager.ValidateProfile();
		
		// Must come before the next line, because the nextGameState setter logs an error for any
		// state past Initialization until this call has run.
		mGameManager.Initialize();
		
		mGameManager.nextGameState = GameManager.GameState.Menu;
		
		AnalyticsManager.Initialize();
	}
	
	public override void ProcessInput( Touch iTouch, InputProcessor.InterpretedAction iInterpretedAction, float iGyro)
	{
		// Do nothing
	}
	
	public override void Shutdown()
	{
		IntroTransitionParameters lParams = new IntroTransitionParameters();
		lParams.splashScreenRoot = mSplashCamera.gameObject;
		// The Menu processor exists here only because Update already called
		// GameManager.Initialize, which creates it.
		mGameManager.GameStatesProcessors[(int)GameManager.GameState.Menu].SetParameters( lParams );
		mState = State.ShutDown;
	}
	
	private Camera LoadSplashCamera()
	{
		Camera splashCamera = CreateCamera("Intro Window");
		splashCamera.transform.position = new Vector3(0f,0f,0f);
		
		GameObject splashPrefab = Resources.Load("Gui/Prorotype/Splash/Splash_Prefab") as GameObject;
		
		GameObject splashInstance = GameObject.Instantiate( splashPrefab );
		
		splashInstance.transform.parent = splashCamera.transform;
		splashInstance.layer = (int)Layers.GUI;
		
		splashInstance.transform.localScale = Vector3.one * 0.4210496f;
		splashInstance.transform.localPosition = new Vector3(0f,0.04f,-0.13f);
		splashInstance.transform.localEulerAngles = new Vector3(90f,180f,0f);
		
		return splashCamera;
	}
	
	private Camera CreateCamera( string iName ) 
	{
		GameObject lNewCameraGO = new GameObject("");
		lNewCameraGO.name = iName;
		Camera lNewCamera = lNewCameraGO.AddComponent<Camera>();

		// With a depth-only clear, a GUI-only culling mask and depth 10, this camera draws just
		// the splash on top of lower-depth cameras.
		lNewCamera.clearFlags = CameraClearFlags.Depth;
		lNewCamera.backgroundColor = new Color(0f,0f,0f,0f);
		lNewCamera.orthographic = true;
		lNewCamera.cullingMask = 1 << (int)Layers.GUI;
		// A zero event mask stops this camera from sending mouse events to the splash objects.
		lNewCamera.eventMask = 0;
		lNewCamera.orthographicSize = 1f;
		lNewCamera.farClipPlane = 1f;
		// The near plane is negative, so the clip range spans one unit on each side of the
		// camera's position.
		lNewCamera.nearClipPlane = -1f;
		lNewCamera.depth = 10f;
		return lNewCamera;	
	}
	
	
	private void InitializeExceptionReporter()
	{
		GameObject lNewGameObject = new GameObject("Debug Exception Reporter");
		ExceptionTracker lExceptionTracker = lNewGameObject.AddComponent<ExceptionTracker>();
	}
	
	private void InitializeGuiFPSCounter()
	{
		GameObject lNewGameObject = new GameObject ("Debug Gui FPS");
		GuiFpsCounter lMonoBehFPS = lNewGameObject.AddComponent<GuiFpsCounter>();
	}
			
	public class IntroTransitionParameters {
		public GameObject splashScreenRoot;
	}
}
