using UnityEngine;

/// <summary>
/// The common coin. Spawned with iTryAnimateAsVapor while flying to its place, it condenses from a
/// cloud of its own vertices into the solid coin.
/// </summary>
public class Coin : PickUp
{
    private const string MeshLocation = "Coins/Sphere-Coin";
    private const string MaterialLocation = "Materials/Enviroment/Coin Material";
    private const int VaporMeshCount = 8;
    private const float VaporSpread = 0.6f;

    /// <summary>
    /// Vapor stages of the base mesh, the most spread first; shared by every coin.
    /// </summary>
    protected static Mesh[] mBaseVaporMeshes;
    private static Mesh mSharedBaseMesh;

    protected MeshFilter mMeshFilter;
    protected Mesh mBaseMesh;
    private bool mAnimateAsVapor;

    public override PickUp.Type type { get { return PickUp.Type.Coin; } }

    public static Coin Create(GameObject iRoot)
    {
        if (mBaseVaporMeshes == null)
        {
            GenerateVaporMeshes(out mBaseVaporMeshes);
        }
        var gameObject = new GameObject("Coin Pick Up");
        gameObject.transform.parent = iRoot.transform;
        var pickUp = gameObject.AddComponent<Coin>();
        pickUp.mMeshFilter = gameObject.AddComponent<MeshFilter>();
        pickUp.mRenderer = gameObject.AddComponent<MeshRenderer>();
        pickUp.mRenderer.material = ResourceUtils.LoadMaterial(MaterialLocation);
        pickUp.mBaseMesh = GetBaseMesh();
        pickUp.mMeshFilter.mesh = pickUp.mBaseMesh;
        return pickUp;
    }

    public override void OnSpawn(Vector3 iInitialPosition, Vector3 iSpawnPosition, float iSpinAngle, bool iAnimateToTargetPosition = false, bool iTryAnimateAsVapor = false)
    {
        base.OnSpawn(iInitialPosition, iSpawnPosition, iSpinAngle, iAnimateToTargetPosition, iTryAnimateAsVapor);
        mAnimateAsVapor = iAnimateToTargetPosition && iTryAnimateAsVapor && mBaseVaporMeshes.Length > 0;
        if (mAnimateAsVapor)
        {
            mMeshFilter.mesh = mBaseVaporMeshes[0];
        }
    }

    /// <summary>
    /// The vapor stages follow the flight to the spawn position; the solid coin lands.
    /// </summary>
    public override void UpdatePickUp(float iDeltaTime)
    {
        base.UpdatePickUp(iDeltaTime);

        if (!mAnimateAsVapor)
        {
            return;
        }

        int stage = Mathf.FloorToInt(liveTime / SpawnAnimationDuration * VaporMeshCount);
        if (!isSpawning || stage >= mBaseVaporMeshes.Length)
        {
            mAnimateAsVapor = false;
            mMeshFilter.mesh = mBaseMesh;
            return;
        }
        mMeshFilter.mesh = mBaseVaporMeshes[stage];
    }

    public override void OnRelease()
    {
        mAnimateAsVapor = false;
        mMeshFilter.mesh = mBaseMesh;
        base.OnRelease();
    }

    /// <summary>
    /// Each stage pushes every vertex out from the mesh centre, by less at each stage and by a
    /// per-vertex amount (fixed, so every run looks the same). Empty without a base mesh.
    /// </summary>
    protected static void GenerateVaporMeshes(out Mesh[] outMeshes)
    {
        Mesh baseMesh = GetBaseMesh();
        if (baseMesh == null)
        {
            outMeshes = new Mesh[0];
            return;
        }

        Vector3[] baseVertices = baseMesh.vertices;
        Vector3 center = baseMesh.bounds.center;
        outMeshes = new Mesh[VaporMeshCount];

        for (int stage = 0; stage < VaporMeshCount; stage++)
        {
            float spread = VaporSpread * (1f - (float)stage / VaporMeshCount);
            var vertices = new Vector3[baseVertices.Length];
            for (int i = 0; i < baseVertices.Length; i++)
            {
                // 0.5 to 1.5 times the spread, from the vertex index.
                float jitter = 0.5f + Mathf.Repeat(i * 0.618034f, 1f);
                vertices[i] = baseVertices[i] + (baseVertices[i] - center) * spread * jitter;
            }

            var mesh = new Mesh();
            mesh.name = baseMesh.name + " Vapor " + stage;
            mesh.vertices = vertices;
            mesh.uv = baseMesh.uv;
            mesh.triangles = baseMesh.triangles;
            outMeshes[stage] = mesh;
        }
    }

    protected static Mesh GetBaseMesh()
    {
        if (mSharedBaseMesh == null)
        {
            mSharedBaseMesh = ResourceUtils.LoadMesh(MeshLocation);
        }
        return mSharedBaseMesh;
    }
}
