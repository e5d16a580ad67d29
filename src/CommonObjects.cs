/*
 * Builds the gameplay objects that the menu and run states share, once, and exposes each through a
 * static property that only Initialize sets. The construction order follows the dependencies: the
 * camera comes before the runner, and the runner and path designer come before the road builder.
 * The runner gets its builder reference only after both exist, because each needs the other. A
 * second call logs an error and leaves the existing objects in place.
 */
using UnityEngine;

/// <summary>
/// Collection of objects that exist during gameplay across different states. Needed for communication between 
/// different game states. Since all necessary objects are singletons, they are name spaced by this static class.
/// </summary>
public static class CommonObjects
{
	public static RoadRunner runnerController { get; private set; }
	public static CatchRunner catchRunner { get; private set;}
	public static RoadBuilder pathController { get; private set; }
	public static MenuEnvironment menuEnvironment { get; private set; }
	public static PickUpManager pickupManager { get; private set; }
	public static SceneCamera sceneCamera { get; private set; }
	public static PathDesigner pathDesigner { get; private set; }
	public static ChallengeController challengeController { get; private set; }
	public static TutorialController tutorialController { get; private set; }
	public static FxManager fxManager { get; private set; }
	
	public static bool isObjectsInitialized { get; private set; }


	public static void Initialize( TileCatalog iTileCatalog)
	{
		// A repeated call returns here, so no object is ever rebuilt or replaced.
		if (isObjectsInitialized)
		{
			Debug.LogError ("CommonObjects Initialization: Attempt to initialize already initialized objects.");
			return;
		}

		challengeController = new ChallengeController();

		menuEnvironment = new MenuEnvironment();
		sceneCamera = new SceneCamera();
		runnerController = new RoadRunner(sceneCamera);
		pathDesigner = new PathDesigner(iTileCatalog);
		pathController = new RoadBuilder( runnerController, menuEnvironment.EnvironmentReleaseHandler, pathDesigner);
		// The runner was constructed before the builder that takes it, so this back-reference can
		// only be filled in now.
		runnerController.mPathController = pathController;
		pickupManager = new PickUpManager ( runnerController );
		catchRunner = new CatchRunner (pathController, runnerController, pickupManager);
		tutorialController = new TutorialController(pathDesigner, runnerController, catchRunner);
		fxManager = new FxManager(sceneCamera, runnerController, catchRunner);

		// Bind camera to events.
		sceneCamera.SubscribeToEvents();

		menuEnvironment.Initialize();
		
		// Set last, so the flag turns true only if every constructor and setup call above returned
		// without throwing.
		isObjectsInitialized = true;
	}
}
