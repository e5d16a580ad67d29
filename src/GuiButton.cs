using UnityEngine;

/// <summary>
/// A textured GUI plane with a box collider, made under a parent. The plane is size high and, after
/// ApplyTextureProportionalSize, as wide as the texture's proportions give.
/// </summary>
public class GuiButton
{
    private const string DefaultName = "Gui Button";

    private readonly GameObject mGameObject;
    private readonly MeshRenderer mRenderer;
    private readonly BoxCollider mCollider;

    private float mSize = 1f;
    private float mColliderSizeMuliplyer = 1f;

    public GuiButton(GameObject iParent, string iName = null)
    {
        mGameObject = ResourceUtils.AssemblePlaneGO(ResourceUtils.MaterialType.Gui, string.IsNullOrEmpty(iName) ? DefaultName : iName);
        // Local values are kept, so the plane faces the parent's camera as assembled.
        mGameObject.transform.SetParent(iParent.transform, false);
        mGameObject.layer = iParent.layer;
        mRenderer = mGameObject.GetComponent<MeshRenderer>();
        mCollider = mGameObject.AddComponent<BoxCollider>();
    }

    /// <summary>
    /// The main texture of the current material; set it after the material. A button left without
    /// a name takes the texture's, as AssamblePlaneGameObject names its planes.
    /// </summary>
    public Texture2D texture
    {
        get { return mRenderer.material.GetTexture("_MainTex") as Texture2D; }
        set
        {
            mRenderer.material.SetTexture("_MainTex", value);
            if (mGameObject.name == DefaultName && value != null)
            {
                mGameObject.name = value.name;
            }
        }
    }

    /// <summary>
    /// This button's own material: assigning one replaces it, reading gives the button's instance.
    /// </summary>
    public Material material
    {
        get { return mRenderer.material; }
        set { mRenderer.material = value; }
    }

    /// <summary>
    /// Height in the parent's units; setting it makes the plane square until
    /// ApplyTextureProportionalSize is called.
    /// </summary>
    public float size
    {
        get { return mSize; }
        set
        {
            mSize = value;
            mGameObject.transform.localScale = Vector3.one * value;
        }
    }

    public int layer
    {
        get { return mGameObject.layer; }
        set { mGameObject.layer = value; }
    }

    public string buttonName
    {
        get { return mGameObject.name; }
        set { mGameObject.name = value; }
    }

    /// <summary>
    /// A disabled button is inactive: hidden, and its Raycast misses.
    /// </summary>
    public bool enabled
    {
        get { return mGameObject.activeSelf; }
        set { mGameObject.SetActive(value); }
    }

    public Vector3 position
    {
        get { return mGameObject.transform.position; }
        set { mGameObject.transform.position = value; }
    }

    public Vector3 localPosition
    {
        get { return mGameObject.transform.localPosition; }
        set { mGameObject.transform.localPosition = value; }
    }

    /// <summary>
    /// The world box of the visible plane, whatever the collider's multiplier.
    /// </summary>
    public Bounds bounds
    {
        get { return mRenderer.bounds; }
    }

    /// <summary>
    /// Grows (or shrinks) the touch area around the plane, e.g. 1.3 for small close buttons.
    /// </summary>
    public float colliderSizeMuliplyer
    {
        get { return mColliderSizeMuliplyer; }
        set
        {
            mColliderSizeMuliplyer = value;
            Mesh lMesh = mGameObject.GetComponent<MeshFilter>().sharedMesh;
            if (lMesh != null)
            {
                mCollider.center = lMesh.bounds.center;
                mCollider.size = lMesh.bounds.size * value;
            }
        }
    }

    public bool Raycast(Ray iRay)
    {
        RaycastHit lHit;
        return mCollider.Raycast(iRay, out lHit, float.MaxValue);
    }

    /// <summary>
    /// Keeps the height at size and sets the width from the texture's width to height ratio.
    /// </summary>
    public void ApplyTextureProportionalSize()
    {
        Texture2D lTexture = texture;
        if (lTexture == null)
        {
            return;
        }

        // The plane lies in its local x-z plane: x is the width, z the height.
        float lWidthHeightRatio = (float)lTexture.width / lTexture.height;
        mGameObject.transform.localScale = new Vector3(mSize * lWidthHeightRatio, mSize, mSize);
    }

    public void Destroy()
    {
        Object.Destroy(mGameObject);
    }
}
