/*
 * Provides the shared base for menu screens: its enable switch toggles the window's GUI camera and
 * then calls the subclass's OnEnable or OnDisable. It turns raw touches into began, drag, click
 * and ended callbacks on rays cast from that camera. Subclasses assign mGuiCamera, typically from
 * CreateCamera, and until then enabling skips the camera and input is ignored. Helper methods
 * build buttons, textured planes and text meshes on the GUI layer, and ProcessSuggestedAction
 * routes suggestion objects to a state switch or to the shop window.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Abstract class to use for various menus
/// </summary>
public abstract class MenuWindow
{
    protected readonly Action<MainMenuGui.State> mStateSwitch;

    protected readonly MainMenuGui mStateManager;

    /// <summary>
    /// Largest distance in viewport units, where 1 spans the screen, between touch start and end
    /// for the touch to count as a click.
    /// </summary>
    protected const float InputMapClickPositionTolerance = 0.075f;

    private bool    mEnable;
    protected const int Layer = 5;

    /// <summary>
    /// Tracks a began touch in progress, so a second Began before Ended or Canceled is ignored and
    /// the start position is not overwritten.
    /// </summary>
    private bool mTouchBegan;
    private Vector2 mInitialTouchPosition;

    public MenuWindow(Action<MainMenuGui.State> iStateSwitch, MainMenuGui iMainMenuGui)
    {
		// The window starts enabled, so a first enable = true does nothing and only enable = false
		// runs OnDisable.
		mEnable = true;
        mStateManager = iMainMenuGui;
        mStateSwitch  = iStateSwitch;
    }

    public Camera mGuiCamera {get; protected set;}

	public virtual bool enable
    {
        get { return mEnable; }
        set {
            if (value == mEnable)
                return;

            mEnable = value;

			// The camera is toggled before the hook runs, so OnEnable finds it already active.
			if(mGuiCamera != null)
			{
            	mGuiCamera.gameObject.SetActive(value);
				mGuiCamera.enabled  = value;
			}

            if (value)
            {
                OnEnable();
            }
            else
            {
                OnDisable();
            }
        }
    }

    public void ProcessInput(Touch iTouch)
    {
        if (mGuiCamera == null)
            return;

        // A cancelled touch only resets the began flag; no callback fires.
        if (iTouch.phase == TouchPhase.Canceled)
        {
            mTouchBegan = false;
            return;
        }

        Ray lRay = mGuiCamera.ScreenPointToRay(iTouch.position);

        if (iTouch.phase == TouchPhase.Began && !mTouchBegan)
        {
            mInitialTouchPosition = mGuiCamera.ScreenToViewportPoint(iTouch.position);
            mTouchBegan           = true;

            OnInputBegan(lRay);
        }
        else if (iTouch.phase == TouchPhase.Ended)
        {
            mTouchBegan = false;
            Vector3 lFinalPosition = mGuiCamera.ScreenToViewportPoint(iTouch.position);

            // Viewport positions keep the tolerance independent of resolution: from (0.5, 0.5) to
            // (0.55, 0.55) is about 0.071, a click, while to (0.6, 0.5) is 0.1, not a click;
            // OnInputClick runs before OnInputEnded.
            if ((mInitialTouchPosition - new Vector2(lFinalPosition.x, lFinalPosition.y)).magnitude <= InputMapClickPositionTolerance)
            {
                OnInputClick(lRay);
            }
            
            OnInputEnded(lRay);
        }
        else if (iTouch.phase == TouchPhase.Moved)
        {
            OnInputDrag(lRay);
        }
    }

    protected virtual void OnInputClick(Ray iRay)
    {
    }

    protected virtual void OnInputDrag(Ray iRay)
    {
    }

    protected virtual void OnInputBegan(Ray iRay)
    {
    }

    protected virtual void OnInputEnded(Ray iRay)
    {
    }

    public abstract void Update(float iDeltaTime);

    public abstract void UpdateGuiPositions();
    protected abstract void OnDisable();
    protected abstract void OnEnable();


    protected Camera CreateCamera(GameObject iRoot, string iName)
    {
        GameObject lCameraGo = new GameObject();
        lCameraGo.name = iName;

        Camera lCamera = lCameraGo.AddComponent<Camera>();
        lCameraGo.transform.parent          = iRoot.transform;
        // Clearing only depth lets this camera draw over what lower-depth cameras rendered;
        // orthographicSize 1 makes the view two world units tall, and near and far planes at -1
        // and 1 keep objects within one unit of the camera in z.
        lCamera.clearFlags           = CameraClearFlags.Depth;
        lCamera.backgroundColor      = new Color(0, 0, 0, 0);
        lCamera.orthographic         = true;
        // 1 << 5 is 32, so only objects on Layer are drawn; eventMask 0 stops the camera sending
        // Unity mouse events.
        lCamera.cullingMask          = 1 << Layer; //gui layer
        lCamera.eventMask            = 0;
        lCamera.orthographicSize     = 1.0f;
        lCamera.farClipPlane         = 1;
        lCamera.nearClipPlane        = -1;
        lCamera.depth                = 1;

        return (lCamera);
    }

    protected GuiButton LoadButton(Camera iCamera,
                                   float iSize,
                                   string iTextureLocation)
    {
        Texture2D lTexture =
            Resources.Load(iTextureLocation, typeof(Texture2D)) as Texture2D;

        // A missing texture is logged, but the button is still built with a null texture.
        if (lTexture == null)
            Debug.LogError("RunGui: Unable to load Button texture at " + iTextureLocation);

        GuiButton lButton = new GuiButton(iCamera.gameObject, null);
        lButton.texture = lTexture;
        lButton.size    = iSize;
        lButton.layer   = Layer;
        lButton.ApplyTextureProportionalSize();

        return lButton;
    }

    protected GameObject AssamblePlaneGameObject(Camera iCamera,
                                                 float iSize,
                                                 string iTextureLocation,
                                                 string iName = null,
                                                 ResourceUtils.MaterialType iMaterialType = ResourceUtils.MaterialType.Gui)
    {
        return (AssamblePlaneGameObject(iCamera.gameObject, iSize, iTextureLocation, iName, iMaterialType));
    }

    protected GameObject AssamblePlaneGameObject(GameObject iRoot,
                                                 float iSize,
                                                 string iTextureLocation,
                                                 string iName = null,
                                                 ResourceUtils.MaterialType iMaterialType = ResourceUtils.MaterialType.Gui)
    {
        string lGameObjectName;
        // Without a name, the object is named after the root and the texture's file name, e.g.
        // root "Shop" with "Gui/Icons/Icon_Gem" gives "Shop Icon_Gem".
        if (String.IsNullOrEmpty(iName))
		{
            lGameObjectName = iRoot.name + " " + Path.GetFileName(iTextureLocation);
		}
        else
		{
            lGameObjectName = iName;
		}

        GameObject lGameObject = ResourceUtils.AssemblePlaneGOFromTexture(
                iTextureLocation,
                iMaterialType,
                lGameObjectName);
        lGameObject.transform.parent = iRoot.transform;
        lGameObject.layer = Layer;
        // Multiplies the scale the assembled plane already has rather than replacing it.
        lGameObject.transform.localScale   *= iSize;

        return lGameObject;
    }

    protected TextMesh CreateTextMesh(Camera iCamera, string iFontLocation = null)
    {
        return CreateTextMesh(iCamera.gameObject, iFontLocation);
    }

    protected TextMesh CreateTextMesh(GameObject iRoot, string iFontLocation = null)
    {
        TextMesh lTextMesh;

        // A null or empty font path falls back to the default font; the scale here is the fixed
        // 0.0155 with no extra size factor.
        if (String.IsNullOrEmpty(iFontLocation))
        {
            lTextMesh = ResourceUtils.CreateTextMesh("Gui/Font/GOTHICB");
        }
        else
        {
            lTextMesh = ResourceUtils.CreateTextMesh(iFontLocation);
        }
        lTextMesh.gameObject.layer = Layer;
        lTextMesh.transform.parent = iRoot.transform;
        lTextMesh.transform.localScale = Vector3.one * 0.0155f;
        
        return lTextMesh;
    }

    protected void ProcessSuggestedAction(SuggestionAction iAction)
    {
        if (iAction is SuggestionGoRun)
        {       
            // Go-run returns to the main state first, then starts the session through the main
            // menu.
            mStateSwitch(MainMenuGui.State.Main);
            mStateManager.mStartSession();
        }
        if (iAction is SuggestionOpenChest)
        {
            // The state is read before switching to the shop so the completion callback can return
            // to it.
            MainMenuGui.State lOriginalState = mStateManager.state;
            mStateSwitch(MainMenuGui.State.Shop);
            Action lOnComplete = () =>
            {
                mStateSwitch(lOriginalState);
            };

            SuggestionOpenChest lSuggestionOpenChest = (SuggestionOpenChest)iAction;

            ((ShopWindow)mStateManager.mMenuWindows[(int)MainMenuGui.State.Shop]).
                ProcessShopSuggestion(lSuggestionOpenChest, lOnComplete);
        }
    }
}
