/*
 * Base class for modal GUI popups parented under the GUI camera. The constructor creates a root
 * and a backplate and registers the popup with PopupManager. Subclasses add their elements under
 * mRoot and lay them out in an UpdateGuiPositions override that calls this base first to rescale
 * the background. ProcessInput turns touch phases into begin, drag, end and click callbacks, where
 * a click is a release close to where the touch began, and Disable unregisters the popup and
 * destroys its objects.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// Each singular popup implementation is expected to correctly position the entire GUI depending on the resolution and aspect ration.
/// <see cref="UpdateGuiPositions"/>.
/// </summary>
public abstract class GuiPopup
{
    protected const float CameraDepthOffset = -0.5f;
    /// <summary>
    /// The largest viewport-space distance between press and release that still counts as a click.
    /// A press at (0.50, 0.50) and a release at (0.55, 0.55) are 0.071 apart and count as a click.
    /// </summary>
    private const float InputClickPositionTolerance = 0.075f;
    protected const int Layer = 5; // All child Gui Objects should be in this layer

    protected readonly GameObject mBackplate;
    protected readonly MeshFilter mBackplateMeshFilter;
    protected readonly Camera mGuiCamera;
    protected GuiButton mCloseButton;
    protected GameObject mRoot;

    /// <summary>
    /// Sizes are applied when elements are created, so this must be set before the Create and Load
    /// helpers are called for it to affect them.
    /// </summary>
    protected float mScale = 1;
    private GameObject mBackground;
    /// <summary>
    /// Set when a touch begins so that a second Began without an Ended is ignored; cleared on Ended
    /// or Canceled.
    /// </summary>
    private bool mTouchBegan;
    private Vector2 mInitialTouchPosition;

    /// <summary>
    /// CreateRoot and CreateBackplate read the abstract popupName before the subclass constructor
    /// body runs, so overrides must not depend on subclass fields.
    /// </summary>
    protected GuiPopup(Camera iGuiCamera)
    {
        mGuiCamera = iGuiCamera;
        mRoot = CreateRoot(iGuiCamera);
        mBackplate = CreateBackplate(mRoot, out mBackplateMeshFilter);
        PopupManager.Instance.EnablePopup(this);
    }

    public virtual void UpdateGuiPositions()
    {
        UpdateBackgroundScale();
    }

    public virtual void Update(float iDletaTime)
    {
    }

    protected GameObject CreateBackplate(GameObject iRoot, out MeshFilter outMeshFilter)
    {
        GameObject backplate = new GameObject("Gui Popup (" + popupName+") Backplate");
        backplate.transform.parent = iRoot.transform;
        backplate.layer = Layer;

        outMeshFilter = backplate.AddComponent<MeshFilter>();

        MeshRenderer backplateMeshRenderer = backplate.AddComponent<MeshRenderer>();
        Material material =
            ResourceUtils.LoadMaterial(ResourceUtils.GetMaterialLocation(ResourceUtils.MaterialType.Gui));
        if (material != null)
        {
            backplateMeshRenderer.material = material;
            Texture2D texture = ResourceUtils.LoadTexture("Gui/Prorotype/Popup Gui/Popup Backpate");
            if (texture != null)
            {
                backplateMeshRenderer.material.SetTexture("_MainTex", texture);
            }
        }

        return backplate;
    }

    /// <summary>
    /// Stretches a template mesh to iSize. Every vertex is scaled by half of mScale and shifted;
    /// vertices whose color has red near 1 are then moved left by the x displacement, and those
    /// with green near 1 are moved down by the y displacement. The template needs one color per
    /// vertex. If the template is missing, the error is logged and null is returned.
    /// </summary>
    protected Mesh GenerateBackplateMesh(Vector2 iSize)
    {
        Mesh loadedMesh = ResourceUtils.LoadMesh("Gui/Prorotype/Popup Gui/Mesh/Popup Backplate Mesh");
        if (loadedMesh == null)
        {
            Debug.LogError("Gui Popup Screen: Unable to load Mesh at Gui/Prorotype/Popup Gui/Mesh/Popup Backplate Mesh");
            return null;
        }

        var bounds = loadedMesh.bounds;
        Vector3 boundsHalf = loadedMesh.bounds.size * 0.5f;

        // Example: iSize (10, 2.5) with a template size of (2, 1) gives boundsHalf (1, 0.5) and a
        // displacement of (9, 2).
        Vector2 displacementSkewed = iSize - new Vector2(boundsHalf.x, boundsHalf.y);

        Vector3[] vertices = loadedMesh.vertices;
        Color[] colors = loadedMesh.colors;

        for (int i = 0; i < vertices.Length; i++)
        {
            vertices[i] *= mScale * 0.5f;
            vertices[i] -= new Vector3(boundsHalf.x, boundsHalf.y, 0) * 0.5f;

            if (colors[i].r > 0.99)
            {
                vertices[i] = vertices[i] - new Vector3(displacementSkewed.x, 0, 0);
            }

            if (colors[i].g > 0.99)
            {
                vertices[i] = vertices[i] - new Vector3(0, displacementSkewed.y, 0);
            }
        }

        Mesh mesh = new Mesh
        {
            name = "Generated Popup (" + popupName + ") Backpalte Mesh",
            vertices = vertices,
            triangles = loadedMesh.triangles,
            uv = loadedMesh.uv
        };

        return mesh;
    }

    protected GameObject CreateRoot(Camera iGuiCamera)
    {
        // The root hangs under the camera transform, so the popup follows the camera and is
        // destroyed as a whole when the root is destroyed.
        return new GameObject("Popup (" + popupName+") Root")
        {
            transform = {parent = iGuiCamera.transform},
            layer = Layer
        };
    }

    protected abstract string popupName { get; }

    /// <summary>
    /// The popup is unregistered first and its objects destroyed after, so the instance must not be
    /// used once this has run.
    /// </summary>
    protected void Disable()
    {
        PopupManager.Instance.DisablePopup();
        Destroy();
    }

    protected void CreateBackground(string iBackgroundTextureOverride = null)
    {
        string backgroundTextureLocation;

        if (string.IsNullOrEmpty(iBackgroundTextureOverride))
        {
            backgroundTextureLocation = "Gui/Prorotype/Menu Gui/AvatarSelectionTransparentBackground"; //Default
        }
        else
        {
            backgroundTextureLocation = iBackgroundTextureOverride;
        }

        mBackground = AssamblePlaneGameObject(mScale, backgroundTextureLocation, "Popup Background");
        mBackground.transform.position = new Vector3(0, 0, -0.4f);
        UpdateBackgroundScale();
    }

    protected void CreateCloseButton()
    {
        mCloseButton = LoadButton(0.15f*mScale, "Gui/Prorotype/Buttons/Button_Close_Inactive");
        mCloseButton.colliderSizeMuliplyer = 1.3f;
    }

    private void UpdateBackgroundScale()
    {
        Vector3 bottomLeftViewportPoint = mGuiCamera.ViewportToWorldPoint(new Vector3(0, 0, 0));        

        if(mBackground != null)
        {
            // The scale comes from the world position of the viewport's bottom-left corner times
            // 2.01, so it follows resolution and aspect changes on each layout. The corner's x and
            // y values drive the plane's x and z axes.
            mBackground.transform.localScale = new Vector3(bottomLeftViewportPoint.x, 0, bottomLeftViewportPoint.y) * 2.01f;
        }
    }

    protected virtual void Destroy()
    {
        Object.Destroy(mBackplate);
        Object.Destroy(mRoot);
        if (mBackground != null)
        {
            Object.Destroy(mBackground);
        }
    }

    /// <summary>
    /// Each call handles one touch phase. Stationary touches reach no callback, and a Began phase
    /// is ignored while a touch is already in progress.
    /// </summary>
    public void ProcessInput(Touch iTouch, InputProcessor.InterpretedAction iInterpretedAction, float iGyro)
    {
        if (mGuiCamera == null)
        {
            return;
        }

        // A cancelled touch only resets state; it never counts as a click.
        if (iTouch.phase == TouchPhase.Canceled)
        {
            mTouchBegan = false;
            return;
        }

        Ray touchRay = mGuiCamera.ScreenPointToRay(iTouch.position);

        if (iTouch.phase == TouchPhase.Began && !mTouchBegan)
        {
            mInitialTouchPosition = mGuiCamera.ScreenToViewportPoint(iTouch.position);
            mTouchBegan = true;
            OnInputBegan(touchRay);
            return;
        }

        if (iTouch.phase == TouchPhase.Ended)
        {
            mTouchBegan = false;
            var viewPortPointMouse = mGuiCamera.ScreenToViewportPoint(iTouch.position);
            // The distance is measured in viewport units so that the tolerance does not depend on
            // screen resolution. OnInputEnded runs after any click, whether or not the release
            // counted as one.
            if ((mInitialTouchPosition - new Vector2(viewPortPointMouse.x, viewPortPointMouse.y)).magnitude <= InputClickPositionTolerance)
            {
                OnInputClick(touchRay);
            }

            OnInputEnded(touchRay);
            return;
        }

        if (iTouch.phase == TouchPhase.Moved)
        {
            OnInputDrag(touchRay);
            return;
        }
    }

    protected virtual void OnInputDrag(Ray iTouchRay)
    {
    }

    protected virtual void OnInputEnded(Ray iTouchRay)
    {
    }

    protected virtual void OnInputClick(Ray iTouchRay)
    {
    }

    protected virtual void OnInputBegan(Ray iTouchRay)
    {
    }

    /// <summary>
    /// A missing texture is logged, but a button is still created and returned with a null texture.
    /// </summary>
    protected GuiButton LoadButton(float iSize, string iTextureLocation)
    {
        var texture = Resources.Load(iTextureLocation, typeof (Texture2D)) as Texture2D;

        if (texture == null)
        {
            Debug.LogError("RunGui: Unable to load Button texture at " + iTextureLocation);
        }
       
        var button = new GuiButton(mRoot)
        {
            texture = texture,
            size = iSize,
            layer = Layer
        };

        button.ApplyTextureProportionalSize();

        return button;
    }

    protected GameObject AssamblePlaneGameObject(float iSize, string iTextureLocation, string iName = null)
    {
        string assambledName;

        if (string.IsNullOrEmpty(iName))
        {
            // Without an explicit name, the object is named after the root plus the texture's file
            // name, such as "Popup (X) Root Icon".
            assambledName = mRoot.name + " " + Path.GetFileName(iTextureLocation);
        }
        else
        {
            assambledName = iName;
        }

        var retGameObject = ResourceUtils.AssemblePlaneGOFromTexture(iTextureLocation, ResourceUtils.MaterialType.Gui, assambledName);
        retGameObject.transform.parent = mRoot.transform;
        retGameObject.layer = Layer;
        // iSize multiplies the scale the plane already received from its texture rather than
        // replacing it.
        retGameObject.transform.localScale *= iSize;

        return retGameObject;
    }

    protected TextMesh CreateTextMesh(string iFontLocation = null)
    {
        TextMesh textMesh;
        if (string.IsNullOrEmpty(iFontLocation))
        {
            textMesh = ResourceUtils.CreateTextMesh("Gui/Font/GOTHICB");
        }
        else
        {
            textMesh = ResourceUtils.CreateTextMesh(iFontLocation);
        }

        textMesh.gameObject.layer = Layer;
        textMesh.transform.parent = mRoot.transform;
        // Every text starts at a base scale of 0.0155 times mScale; callers that set localScale
        // afterwards replace it entirely.
        textMesh.transform.localScale = Vector3.one * 0.0155f*mScale;

        return textMesh;
    }
}
