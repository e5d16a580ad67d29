/*
 * Draws a circular ground shadow whose opacity is changed by swapping between precomputed meshes
 * instead of editing a material. On Start it loads a material and a prototype mesh from Resources,
 * then builds twenty copies whose vertex colors are scaled down from the prototype's.
 * UpdateShadowAlpha turns a 0 to 1 input into an index, and the private index setter clamps it and
 * puts the matching mesh on the MeshFilter. Monster mode only changes the uniform scale. Create
 * makes a bare GameObject, and RequireComponent makes Unity add the renderer and filter alongside
 * the component.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class AvatarShadow : MonoBehaviour
{
    /// <summary>
    /// Uniform scale used while monster mode is on, so the shadow is 1.7 times larger on every
    /// axis.
    /// </summary>
    private const float MonstewrScaleMultyplier = 1.7f;

    public bool monsterMode
    {
        get { return mMonsterMode; }
        set
        {
            // Returning early on an unchanged value avoids rewriting the transform. Each
            // assignment below replaces the whole localScale, so any scale set elsewhere is
            // overwritten.
            if (value == mMonsterMode)
            {
                return;
            }
            mMonsterMode = value;

            if (value)
            {
                gameObject.transform.localScale = Vector3.one * MonstewrScaleMultyplier;
            }
            else
            {
                gameObject.transform.localScale = Vector3.one;
            }

        }
    }

    /// <summary>
    /// With 20 steps each mesh adds 0.30 / 20 = 0.015. Mesh i multiplies all four color channels by
    /// 0.015 * i, so mesh 0 is black and transparent and mesh 19 reaches 0.285, never the full
    /// 0.30.
    /// </summary>
    private const float ShadowMaxAlpha = 0.30f;
    private const int ShadowAlphaDetail = 20;
    private const string MeshPrototypeLocation = "Various/Character Shadow Mesh/CircleShadowMesh";
    private const string ShadowMaterialLocation = "Materials/Characters/Avatar Shadow Material";

    private Mesh[] mShadowMeshes;
    private MeshRenderer mMeshRenderer;
    private MeshFilter mMeshFilter;


    /// <summary>
    /// Indices below 0 show mesh 0 and indices of 20 or more show mesh 19. The unclamped value is
    /// cached, so 25 followed by 30 assigns mesh 19 twice. The cache starts at -1, so a first
    /// request of -1 assigns nothing.
    /// </summary>
    int activeMeshIndex
    {
        set
        {
            if (value == mActiveMeshIndex)
            {
                return;
            }
            mActiveMeshIndex = value;

            if (value < 0)
            {
                mMeshFilter.sharedMesh = mShadowMeshes[0];
            }
            else if (value >= mShadowMeshes.Length)
            {
                mMeshFilter.sharedMesh = mShadowMeshes[mShadowMeshes.Length-1];
            }
            else
            {
                mMeshFilter.sharedMesh = mShadowMeshes[value];
            }

        }
    }

    public static AvatarShadow Create()
    {
        var go = new GameObject("AvatarShadow");

        return go.AddComponent<AvatarShadow>();
    }

    public Vector3 position
    {
        set { transform.position = value; }
    }

    /// <summary>
    /// Until Start has run, mShadowMeshes is null and UpdateShadowAlpha does nothing. If the
    /// prototype fails to load, the array stays null for the component's whole life.
    /// </summary>
    private void Start()
    {
        mMeshRenderer = GetComponent<MeshRenderer>();
        mMeshFilter = GetComponent<MeshFilter>();
        mMeshRenderer.material = LoadMaterial();
        
        var prototypeMesh = LoadShadowMesh();

        if (prototypeMesh != null)
        {
            mShadowMeshes = CreateShadowMesh(prototypeMesh);
        }
    }

    private bool mMonsterMode;

    private int mActiveMeshIndex = -1;

    public void UpdateShadowAlpha(float iValue)
    {
        if (mShadowMeshes == null)
        {
            return;
        }
        // A higher input gives a lower index and therefore a fainter mesh. For example, 0.25 gives
        // 20 - 5 = 15, which is about 0.225 of the prototype color. An input of 1 gives index 0,
        // which is invisible. An input of 0 gives 20, which is clamped to mesh 19.
        activeMeshIndex = ShadowAlphaDetail - Mathf.FloorToInt(iValue * ShadowAlphaDetail);
    }

    /// <summary>
    /// Every generated mesh gets the prototype's vertices and triangles plus its own scaled color
    /// array. A prototype without vertex colors yields empty color arrays.
    /// </summary>
    private Mesh[] CreateShadowMesh(Mesh iPrototypeMesh)
    {
        var vertices = iPrototypeMesh.vertices;
        var indices = iPrototypeMesh.triangles;
        var colors = iPrototypeMesh.colors;
        var step = ShadowMaxAlpha / ShadowAlphaDetail;

        var result = new Mesh[ShadowAlphaDetail];

        for (int i = 0; i < result.Length; i++)
        {
            var generatedColor = new Color[colors.Length];
            for (int j = 0; j < generatedColor.Length; j++)
            {
                generatedColor[j] = colors[j]*(step*i);
            }


            result[i] = new Mesh()
            {
                name = "Generated Shadow Mesh " + i,
                vertices = vertices,
                triangles = indices,
                colors = generatedColor
            };
        }


        return result;
    }

    private Mesh LoadShadowMesh()
    {
        var prototype = Resources.Load(MeshPrototypeLocation, typeof(GameObject)) as GameObject;

        if (prototype == null)
        {
            Debug.LogError("AvatarShadow: Unable to load shadow mesh at " + MeshPrototypeLocation);
            return null;
        }

        return prototype.GetComponent<MeshFilter>().sharedMesh;
    }
    
    private Material LoadMaterial()
    {
        var material = Resources.Load(ShadowMaterialLocation, typeof(Material)) as Material;

        if (material == null)
        {
            Debug.LogError("AvatarShadow: Unable to load material at " + ShadowMaterialLocation);
        }

        // A failed load is only logged, and Start still assigns the null result to the renderer.
        return material;
    }
}
