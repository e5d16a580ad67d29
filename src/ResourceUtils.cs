using System;
using UnityEngine;

/// <summary>
/// Utilisty classes regarding advanced resource loading techniques.
/// </summary>
public static class ResourceUtils {

    #region Constants

    private const string PlaneMeshLocation = "Various/Varius Mesh/Plane Mesh";
    private const string DefaultFontLocation = "Gui/Font/GOTHICB";

    #endregion

    #region Variables

    private static Mesh mPlaneMesh;
    /// <summary>
    /// Loaded lazily once and shared by every assembled plane; a failed load returns null and is
    /// retried on the next access.
    /// </summary>
    private static Mesh planeMesh
    {
        get
        {
            if (mPlaneMesh == null)
            {
                mPlaneMesh = LoadMesh(PlaneMeshLocation);
            }
            return mPlaneMesh;
        }
    }

    #endregion

    #region Enums

    public enum MaterialType
    {
        Gui,
        GuiAlpha,
        GuiGrayScale,
        GuiGrayScaleAlpha,
        VertexColor,
        GuiCircleAlpha,
        GuiColorAlpha,
        GuiBoostBlend
    }

    #endregion

    #region Logic

    /// <summary>
    /// Creates a plane game object of the size of the texture passed.
    /// All values will be in terms of 'milimeters', where the size of 1.0 = 1mm
    /// So in order to make a square gameObject of 1 meter just input a scale directly
    /// of 1,000. It seems confusing, but it will set every inpurt (position, rotation,
    /// scale) the same irregardless of the size of the object.
    /// </summary>
    /// <param name="iTextureLocation">Location in Resource folder of texture.</param>
    /// <param name="iMaterialType">Type of the material to apply.</param>
    /// <returns>A game object of plane type, with the texture as the main texture, and the scale set to ratio of texture.</returns>
    public static GameObject AssemblePlaneGOFromTexture(string iTextureLocation, ResourceUtils.MaterialType iMaterialType, string iName = "Assembled GameObject")
    {
        return AssemblePlaneGOFromTexture(LoadTexture(iTextureLocation), GetMaterialLocation(iMaterialType), iName);
    }

    public static GameObject AssemblePlaneGOFromTexture(Texture2D iTexture, ResourceUtils.MaterialType iMaterialType, string iName = "Assembled GameObject")
    {
        return AssemblePlaneGOFromTexture(iTexture, GetMaterialLocation(iMaterialType), iName);
    }

    /// <summary>
    /// Creates a plane game object of the size of the texture passed.
    /// All values will be in terms of 'milimeters', where the size of 1.0 = 1mm
    /// So in order to make a square gameObject of 1 meter just input a scale directly
    /// of 1,000. It seems confusing, but it will set every inpurt (position, rotation,
    /// scale) the same irregardless of the size of the object.
    /// </summary>
    /// <param name="iTexture">The Texture that the mesh will hold.</param>
    /// <param name="iMaterialLocation">Location of the material to apply.</param>
    /// <returns>A game object of plane type, with the texture as the main texture, and the scale set to ratio of texture.</returns>
    public static GameObject AssemblePlaneGOFromTexture(Texture2D iTexture, string iMaterialLocation, string iName = "Assembled GameObject")
    {
        // Create a new plane GameObject.
        GameObject lGameObject = new GameObject(iName);
        lGameObject.AddComponent<MeshFilter>().mesh = planeMesh;

        // Load the texture, where we take a stock material.
        Material lMaterial = LoadMaterial(iMaterialLocation);

        MeshRenderer lRenderer = lGameObject.AddComponent<MeshRenderer>();
        lRenderer.material = lMaterial;
        // Reading .material here gives this renderer its own material instance, so setting the
        // texture does not change the shared material asset.
        lRenderer.material.SetTexture("_MainTex", iTexture);

        // Clap dat bad boy if it exists.
        if (iTexture != null)
        {
            // Set the size ratio to meter
            float lWidthHeightRatio = (float)iTexture.width / iTexture.height;
            // Only X is scaled by width / height; example: a 512x256 texture gives X scale 2, Y
            // and Z 1.
            lGameObject.transform.localScale = new Vector3(lWidthHeightRatio, 1, 1);
        }

        // Default to front camera.
        lGameObject.transform.localEulerAngles = new Vector3(90, 180, 0);

        // With a null texture the plane keeps unit scale and no texture is set.
        return lGameObject;
    }

    public static GameObject AssemblePlaneGO(MaterialType iMaterialType, string iName = "Assembled GameObject")
    {
        // Create a new plane GameObject.
        GameObject lGameObject = new GameObject(iName);
        lGameObject.AddComponent<MeshFilter>().mesh = planeMesh;

        // Load the texture, where we take a stock material.
        Material lMaterial = ResourceUtils.LoadMaterial(ResourceUtils.GetMaterialLocation(iMaterialType));

        MeshRenderer lRenderer = lGameObject.AddComponent<MeshRenderer>();
        lRenderer.material = lMaterial;
        lGameObject.transform.localScale = new Vector3(1, 1, 1);

        // Default to front camera.
        lGameObject.transform.localEulerAngles = new Vector3(90, 180, 0);

        return lGameObject;
    }

    /// <summary>
    /// Creates an assembled gameobject with the mesh filter and mesh renderer.
    /// By passing strings for the texture and mesh, this arears the material
    /// to be applied automatically in the pipeline resource folder.
    /// </summary>
    public static GameObject AssableGameObject(string iTextureLocation, string iMeshLocation, MaterialType iMaterialType, string iName = "Assambled GameObject")
    {
        return AssableGameObject(iTextureLocation, iMeshLocation, GetMaterialLocation(iMaterialType), iName);
    }

    /// <summary>
    /// Creates an assembled gameobject with the mesh filter and mesh renderer.
    /// </summary>
    public static GameObject AssableGameObject(string iTextureLocation, string iMeshLocation, string iMaterialLocation, string iName = "Assambled GameObject")
    {
        GameObject lGameObject = new GameObject(iName);

        MeshFilter lMeshFilter = lGameObject.AddComponent<MeshFilter>();
        MeshRenderer lRenderer = lGameObject.AddComponent<MeshRenderer>();

        // Load the mesh.
        lMeshFilter.sharedMesh = LoadMesh(iMeshLocation);

        // Load the material.
        Material lMaterial = LoadMaterial(iMaterialLocation);

        // When the material fails to load, the object is still returned with a mesh and no
        // material.
        if (lMaterial != null)
        {
            lRenderer.material = lMaterial;

            // Apply the texture if necessary.
            Texture2D lTexture = null;
            if (!string.IsNullOrEmpty(iTextureLocation))
            {
                lTexture = LoadTexture(iTextureLocation);
            }

            if (lTexture != null)
            {
                // The texture is set on this renderer's own material instance, so the loaded
                // material asset is left unchanged.
                lRenderer.material.SetTexture("_MainTex", lTexture);
            }
        }

        return lGameObject;
    }

    public static Texture2D LoadTexture(string iLocation)
    {
        Texture2D lTexture = Resources.Load<Texture2D>(iLocation);
        if (lTexture == null)
        {
            Debug.LogError("Unable to locate texture at " + iLocation);
        }
        return lTexture;
    }

    public static Mesh LoadMesh(string iLocation)
    {
        // Meshes are loaded from a prefab's MeshFilter, so the resource path must point at a
        // prefab, not a raw mesh asset.
        GameObject lMeshObject = Resources.Load<GameObject>(iLocation);

        if (lMeshObject == null)
        {
            Debug.LogError("Unable to load mesh prefab at " + iLocation);
            return null;
        }

        // Find the mesh filter.
        MeshFilter lMeshFilter = lMeshObject.GetComponent<MeshFilter>();
        if (lMeshFilter == null)
        {
            Debug.LogError("Unable to load mesh: Prefab lacking mesh filter at " + iLocation);
            return null;
        }

        // Returns the shared mesh; editing it affects every user of that prefab's mesh.
        return lMeshFilter.sharedMesh;
    }

    public static Material LoadMaterial(string iLocation)
    {
        Material lMaterial = Resources.Load<Material>(iLocation);
        if (lMaterial == null)
        {
            Debug.LogError("Unable to load material at " + iLocation);
        }

        return lMaterial;
    }

    public static Material LoadMaterial(MaterialType iType)
    {
        return LoadMaterial(GetMaterialLocation(iType));
    }

    /// <summary>
    /// Creates a simple text mesh. Don't forget to destroy it when you're done.
    /// </summary>
    /// <param name="iFontLocation">Font location inside GUI folder in resources </param>
    public static TextMesh CreateTextMesh(string iFontLocation = DefaultFontLocation)
    {
        GameObject lGameObject = new GameObject { name = "New TextMesh" };
        TextMesh lTextMesh = lGameObject.AddComponent<TextMesh>();

        lTextMesh.alignment = TextAlignment.Center;
        lTextMesh.anchor = TextAnchor.MiddleCenter;
        Font lFont = Resources.Load(iFontLocation) as Font;
        if (lFont == null)
        {
            Debug.LogError("CreateTextMesh: Unable to Load Font at " + iFontLocation);
            GameObject.Destroy(lGameObject);
            return null;
        }

        // The font's own material is used so the glyph atlas renders with this font.
        lGameObject.GetComponent<Renderer>().material = lFont.material;
        lTextMesh.font = lFont;

        return lTextMesh;
    }

    /// <summary>
    /// Returns the location of the material the given enum represents.
    /// </summary>
    public static string GetMaterialLocation(MaterialType iType)
    {
        switch (iType)
        {
            case MaterialType.Gui:
                return "Materials/Gui/Plane Gui Material";

            case MaterialType.GuiAlpha:
                return "Materials/Gui/Alpha Gui Material";

            case MaterialType.GuiGrayScale:
                return "Materials/Gui/Grayscale Gui Material";

            case MaterialType.GuiGrayScaleAlpha:
                return "Materials/Gui/Grayscale Alpha Gui Material";

            case MaterialType.VertexColor:
                return "Materials/Gui/Alpha VertexColor Material";
            case MaterialType.GuiCircleAlpha:
                return "Materials/Gui/CircularAlpha Gui Material";
            case MaterialType.GuiColorAlpha:
                return "Materials/Gui/Colorized Alpha Gui Material";
            case MaterialType.GuiBoostBlend:
                return "Materials/Gui/Boost Blend Material";
            default:
                // Any value outside the listed enum members throws rather than returning a path.
                throw new ArgumentOutOfRangeException("iType", iType, null);
        }
    }

    /// <summary>
    /// Extracts a mesh from a given sprite resource.
    /// </summary>
    public static Mesh ExtractMeshFromSprite(string iPath)
    {
        // No null check: a missing sprite makes the next line throw.
        Sprite lSprite = Resources.Load<Sprite>(iPath);

        Vector2[] lVertces = lSprite.vertices;
        ushort[] lTriangles = lSprite.triangles;
        Vector2[] lUV = lSprite.uv;

        // Convert Vertices to Vector3 type
        Vector3[] lNewVertices = new Vector3[lVertces.Length];
        for (int lIndex = 0; lIndex < lNewVertices.Length; lIndex++)
        {
            // Sprite X/Y are mapped to mesh X/Z with Y = 0, so the mesh lies flat in the
            // horizontal plane like the plane mesh.
            lNewVertices[lIndex] = new Vector3(lVertces[lIndex].x, 0, lVertces[lIndex].y);
        }

        // Convert triangles from array of ushorts, to int for processing in mesh class
        int[] lNewTriangles = new int[lTriangles.Length];
        for (int lIndex = 0; lIndex < lNewTriangles.Length; lIndex++)
        {
            // Widened to int because Mesh.triangles takes an int array.
            lNewTriangles[lIndex] = lTriangles[lIndex];
        }

        // Store all the data in a new mesh
        Mesh lSpriteMesh = new Mesh
        {
            vertices = lNewVertices,
            triangles = lNewTriangles,
            uv = lUV
        };

        return lSpriteMesh;
    }
    #endregion
}
