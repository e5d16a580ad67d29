/*
 * Builds a breakable static obstacle from a prefab chosen by type. LoadObstacle instantiates the
 * prefab under this object and sorts its direct children by name into a main part, a static debris
 * part, and dynamic debris pieces with rigidbodies and saved local poses. When the runner destroys
 * it, the main part hides, the debris appears and the dynamic pieces are blasted outward; after
 * that, each update keeps them above the tile. Placement and release call Reset to restore the
 * intact look. BakeLightmaps stores lightmap UVs in serialized arrays, and ApplyMaterial writes
 * them back into the meshes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StaticObstacle : Obstacle
{
    /// <summary>
    /// Backing flag for enabled; the setter compares against it, so setting the same value again
    /// does nothing.
    /// </summary>
    private bool enabled_ = true;
    public Obstacle.ImpactType impactOverride;
    public GameObject mObstacleGO;

    /// <summary>
    /// Baked lightmap UVs, one per vertex of the matching part's mesh; ApplyLightMap skips any
    /// array whose length differs from the mesh vertex count.
    /// </summary>
    [SerializeField] public Vector2[] mMainPartLightmapUv;
    [SerializeField] public Vector2[] mDebrisPartLightmapUv;
    /// <summary>
    /// Unity does not serialize arrays of arrays, so each dynamic debris piece's UVs sit in a
    /// wrapper, index-matched to mDynamicDebrisParts.
    /// </summary>
    [SerializeField] public SerializableArray[] mDynamicDebrisLighmapUvs;

    public ObstacleType mType;
    public GameObject mMainPart;
    public GameObject mDebrisPart;
    /// <summary>
    /// These three arrays are parallel: entry i of each describes the same dynamic debris child, as
    /// filled by LoadObstacle.
    /// </summary>
    public GameObject[] mDynamicDebrisParts;
    public OriginalPosition[] mDynamicDebrisOriginalPositions;
    public Rigidbody[] mDynamicDebrisRigidbody;

    /// <summary>
    /// Set when the obstacle breaks and cleared by Reset; ObsticleUpdate holds debris above the
    /// tile only while it is true.
    /// </summary>
    private bool mUpdateRigidbodyBounce = false;

    protected MeshRenderer mRenderer;
    private MeshFilter mMeshFilter;

    public override bool enabled
    {
        get
        {
            return enabled_;
        }
        set
        {
            if (enabled_ == value)
            {
                return;
            }
            // The setter touches the collider and the loaded instance without checks, so both must
            // already exist, which Awake arranges.
            mCollider.enabled = value;
            mObstacleGO.SetActive(value);
            enabled_ = value;
        }
    }

    public override Obstacle.ObstacleType genericType { get { return Obstacle.ObstacleType.Static; } }

    public override ImpactType impact
    {
        get { return impactOverride; }
    }

    public override Mesh mesh
    {
        get
        {
            // mMeshFilter is the first MeshFilter found under the loaded instance in Awake; before
            // then, or when none exists, no mesh is reported.
            if (mMeshFilter == null)
            {
                return null;
            }
            return mMeshFilter.sharedMesh;
        }
    }

    public override Renderer obstacleRenderer
    {
        get
        {
            return mRenderer;
        }
    }

    /// <summary>
    /// Hides the base class's ObstacleType inside this class; TypeCount has no prefab path, so
    /// LoadObstacle throws for it.
    /// </summary>
    public enum ObstacleType
    {
        SideBox,
        WideBox,
        MineUnderpass,
        FallenLog,
        SideLog,
        SidePipes,
        SideRocks,
        FallenLog_Gray,
        Rock,
        WoodenWall,
        FaceRock1,
        FaceRock2,
        SandMound,
        SlideBoomBarrier,

        TypeCount
    };

    public ObstacleType type
    {
        get
        {
            return mType;
        }
        set
        {
            if (value == mType)
            {
                return;
            }
            mType = value;
            // In play mode Destroy removes the old instance at the end of the frame, while edit
            // mode needs DestroyImmediate because Destroy is not allowed there.
            if (mObstacleGO != null)
            {
                if (Application.isPlaying)
                {
                    Debug.Log("Changing active obstacle types while in play. This should not happen.");
                    Destroy(mObstacleGO);
                }
                else
                {
                    DestroyImmediate(mObstacleGO);
                }
            }
            // LoadObstacle also refills mMainPart, mDebrisPart and the dynamic debris arrays from
            // the new instance.
            mObstacleGO = LoadObstacle(value);
        }
    }
    private float explosionUpwardsModifier
    {
        get
        {
            // Passed to AddExplosionForce as the upwards modifier: the mine underpass gets 0, so
            // its debris is pushed straight away from the blast point, and every other type gets
            // 0.25 of lift.
            switch (type)
            {
                case ObstacleType.MineUnderpass:
                {
                    return 0.0f;
                }
            }
            return 0.25f;
        }
    }

    public            void Awake()
    {
        // Uses an existing BoxCollider on this object and adds one only when none is present.
        if (mCollider == null)
        {
            mCollider = GetComponent<BoxCollider>();
            if (mCollider == null)
            {
                mCollider = gameObject.AddComponent<BoxCollider>();
            }
        }

        // A missing instance or a missing main part both trigger a fresh load from the current
        // type.
        if (mObstacleGO == null || mMainPart == null)
        {
            // A prefab without its main part is replaced, not left beside the new one.
            if (mObstacleGO != null)
            {
                Destroy(mObstacleGO);
            }
            mObstacleGO = LoadObstacle(type);
            
            Debug.Log(mObstacleGO);
        }
        if (mRenderer == null)
        {
            mRenderer = mObstacleGO.GetComponentInChildren<MeshRenderer>();
        }
        if (mMeshFilter == null)
        {
            mMeshFilter = mObstacleGO.GetComponentInChildren<MeshFilter>();
        }

        // Aligns the instance with this object's world position and rotation before the first
        // update.
        UpdateObsticlePosition();
        ObsticleUpdate(0);
    }

    public override void BakeLightmaps(Func< Vector2[], Vector4, Vector2[]> iTransformUvFunc)
    {
        base.BakeLightmaps(iTransformUvFunc);
        // Bake yields null when the part, its mesh filter, its shared mesh or its renderer is
        // missing. Otherwise it hands the mesh's second UV set and the renderer's lightmap scale
        // and offset to the caller's transform and returns its result.
        var Bake = new Func<GameObject, Vector2[]>(
            (GameObject iPartGO) =>
            {
                if (iPartGO == null)
                {
                    return null;
                }
                var meshFilter = iPartGO.GetComponent<MeshFilter>();
                if (meshFilter == null)
                {
                    return null;
                }
                var mesh = meshFilter.sharedMesh;
                if (mesh == null)
                {
                    return null;
                }
                var renderer = iPartGO.GetComponent<Renderer>();
                if (renderer == null)
                {
                    return null;
                }
                return iTransformUvFunc.Invoke(mesh.uv2, renderer.lightmapScaleOffset);
            });

        mMainPartLightmapUv = Bake(mMainPart);
        mDebrisPartLightmapUv = Bake(mDebrisPart);
        // A null debris list bakes no debris UVs.
        mDynamicDebrisLighmapUvs = mDynamicDebrisParts == null ? null : new SerializableArray[mDynamicDebrisParts.Length];
        if (mDynamicDebrisParts != null)
        {
            // Each slot gets a wrapper even when Bake returns null, so the array length matches
            // the debris count and ApplyLightMap's length check passes.
            for (var i = 0; i < mDynamicDebrisParts.Length; i++)
            {
                mDynamicDebrisLighmapUvs[i] = new SerializableArray() { array = Bake(mDynamicDebrisParts[i]) };
            }
        }
    }

    public override void ObsticleUpdate(float iDeltaTime)
    {
        // Runs only after a break, until Reset clears the flag.
        if (mUpdateRigidbodyBounce)
        {
            UpdateRigidbodyBounce();
        }
    }
    private void          UpdateRigidbodyBounce()
    {
        // Every rigidbody entry and mTile must be set here, since both are dereferenced without
        // checks.
        foreach (var rb in mDynamicDebrisRigidbody)
        {
            // The floor is 0.2 above the tile. A piece that sinks below it is lifted just over:
            // with the tile at y 5 and a piece at 5.1, the piece moves to 5.21. It then gets a
            // vertical impulse from its y spin, loses half its spin and speed, and is locked in Y.
            if (rb.transform.position.y < mTile.position.y + 0.2f)
            {
                rb.transform.position = new Vector3(rb.transform.position.x,
                                                    mTile.position.y + 0.2f + 0.01f,
                                                    rb.transform.position.z);

                rb.AddForce(new Vector3(0, -rb.angularVelocity.y * 1.0f, 0), ForceMode.Impulse);

                rb.angularVelocity *= 0.5f;
                rb.velocity *= 0.5f;
                rb.constraints = RigidbodyConstraints.FreezePositionY;
            }
        }
    }
    public override void OnCollidedByRunner(CollisionRespounce iResponse, Collision iCollision)
    {
        if (iResponse == CollisionRespounce.DestroyedCollider)
        {
            ProcessObstacleBreaking(iCollision);
        }
        // A Barrier turns off its collider after any runner contact, whatever the response, so the
        // runner does not collide with it again.
        if (this.impact == ImpactType.Barrier)
        {
            this.mCollider.enabled = false; 
        }
    }

    public override void onPathPlacement()
    {
        enabled = true;
        Reset();
    }

    public override void onRelease()
    {
        enabled = false;
        Reset();
    }

    public override void ApplyMaterial(Material iTileMat)
    {
        // Fills the renderer cache when Awake has not yet done so.
        if (mRenderer == null)
        {
            mRenderer = mObstacleGO.GetComponentInChildren<MeshRenderer>();
        }
        // Every MeshRenderer under the instance, debris included, takes the tile's material by
        // shared reference, so no per-renderer copy is made.
        foreach (var kMeshRenderer in mObstacleGO.GetComponentsInChildren<MeshRenderer>())
        {
            kMeshRenderer.sharedMaterial = iTileMat;
        }
        ApplyLightMap();
    }

    private void ApplyLightMap()
    {
        var applyUvToGOAction = new Action<GameObject, Vector2[]>(
            (GameObject iPartGO, Vector2[] iLightMapUv) =>
        {
            // Null or empty UVs mean nothing was baked for the part, so it is left unchanged.
            if (iPartGO == null || iLightMapUv == null || iLightMapUv.Length == 0)
            {
                return;
            }
            var meshFilter = iPartGO.GetComponent<MeshFilter>();
            if (meshFilter == null)
            {
                return;
            }
            var mesh = meshFilter.sharedMesh;
            if (mesh == null)
            {
                return;
            }
            // Unity rejects a UV array whose length differs from the vertex count, so a mismatched
            // bake is skipped rather than assigned.
            if (mesh.vertexCount != iLightMapUv.Length)
            {
                return;
            }
            // Writes into the shared mesh, so every object drawing that mesh sees these UVs in its
            // third channel.
            mesh.uv3 = iLightMapUv;

        });

        applyUvToGOAction.Invoke(mMainPart, mMainPartLightmapUv);
        applyUvToGOAction.Invoke(mDebrisPart, mDebrisPartLightmapUv);

        // Dynamic UVs apply only when both arrays exist and have equal length, which keeps index i
        // pointing at the same piece in each.
        if (mDynamicDebrisParts != null
            && mDynamicDebrisLighmapUvs != null
            && mDynamicDebrisLighmapUvs.Length == mDynamicDebrisParts.Length)
        {
            for (var i = 0; i < mDynamicDebrisParts.Length; i++)
            {
                if (mDynamicDebrisLighmapUvs[i] == null)
                {
                    continue;
                }
                applyUvToGOAction.Invoke(mDynamicDebrisParts[i], mDynamicDebrisLighmapUvs[i].array);
            }
        }
    }

    private GameObject LoadObstacle(ObstacleType iType)
    {
        string obstaclePath;
        // Each type maps to a prefab under Resources; any value without a case, such as TypeCount,
        // throws.
        switch (iType)
        {
            case ObstacleType.SideBox:
                obstaclePath = "Environment/Obstacles/Static/Obstacle_Static_SideBoxes";
                break;
            case ObstacleType.WideBox:
                obstaclePath = "Environment/Obstacles/Static/Obstacle_Static_WideBoxes";
                break;
            case ObstacleType.MineUnderpass:
                obstaclePath = "Environment/Obstacles/Static/Obstacle_Static_MineUnderpass";
                break;
            case ObstacleType.FallenLog:
                obstaclePath = "Environment/Obstacles/Static/Obstacle_Static_FallenLog";
                break;
            case ObstacleType.SideLog:
                obstaclePath = "Environment/Obstacles/Static/Obstacle_Static_SideLog";
                break;
            case ObstacleType.SideRocks:
                obstaclePath = "Environment/Obstacles/Static/Obstacle_Static_SideRocks";
                break;
            case ObstacleType.SidePipes:
                obstaclePath = "Environment/Obstacles/Static/Obstacle_Static_SidePipes";
                break;

            case ObstacleType.FallenLog_Gray:
                obstaclePath = "Environment/Obstacles/Static/Obstacle_Static_FallenLog_Gray";
                break;

            case ObstacleType.Rock:
                obstaclePath = "Environment/Obstacles/Static/Obstacle_Static_Rock";
                break;

            case ObstacleType.FaceRock1:
                obstaclePath = "Environment/Obstacles/Static/Obstacle_Static_FaceRock_1";
                break;
            case ObstacleType.FaceRock2:
                obstaclePath = "Environment/Obstacles/Static/Obstacle_Static_FaceRock_2";
                break;
            case ObstacleType.SandMound:
                obstaclePath = "Environment/Obstacles/Static/Obstacle_Static_SandMound";
                break;
            case ObstacleType.WoodenWall:
                obstaclePath = "Environment/Obstacles/Static/Obstacle_Static_WoodenWall";
                break;
            case ObstacleType.SlideBoomBarrier:
                obstaclePath = "Environment/Obstacles/Static/Obstacle_Static_SlideBoomBarrier";
                break;
            default:
                throw new ArgumentOutOfRangeException("iType", iType, null);
        }

        GameObject prefab   = Resources.Load(obstaclePath) as GameObject;
        GameObject obstacle = GameObject.Instantiate(prefab);

        // The copy becomes a child at the holder's origin; when called from Awake,
        // UpdateObsticlePosition then aligns its rotation.
        obstacle.transform.parent        = transform;
        obstacle.transform.localPosition = Vector3.zero;

        var dynamicDebrisParts = new List<GameObject>();
        var dynamicDebrisOriginalPositions = new List<OriginalPosition>();
        var dynamicDebrisRigidbodies = new List<Rigidbody>();
        // Only direct children are sorted, by name substring, and the checks run in order: a name
        // containing Main wins over the debris tests. For the main and static debris parts, the
        // last match wins.
        foreach(Transform child in obstacle.transform)
        {
            if(child.name.Contains("Main"))
                mMainPart = child.gameObject;
            else if(child.name.Contains("StaticDebris"))
                mDebrisPart = child.gameObject;
            else if(child.name.Contains("DynamicDebris"))
            {
                dynamicDebrisParts.Add(child.gameObject);
                dynamicDebrisOriginalPositions.Add(new OriginalPosition(child));
                // The rigidbody is null if the child has none; the three lists stay index-aligned
                // either way.
                dynamicDebrisRigidbodies.Add(child.GetComponent<Rigidbody>());
            }
        }

        mDynamicDebrisParts = dynamicDebrisParts.ToArray();
        mDynamicDebrisOriginalPositions = dynamicDebrisOriginalPositions.ToArray();
        mDynamicDebrisRigidbody = dynamicDebrisRigidbodies.ToArray();
            
        return obstacle;
    }

    [Serializable]
    public class SerializableArray
    {
        public Vector2[] array;
        public Vector2 this[int i]
        {
            get
            {
                return array[i];
            }
            set
            {
                array[i] = value;
            }
        }
    }

    private void          ProcessObstacleBreaking(Collision iCollision)
    {
        mMainPart.SetActive(false);
        if (mDebrisPart != null)
        {
            mDebrisPart.SetActive(true);
        }

        mUpdateRigidbodyBounce = true;
        
        // The blast point is the runner's position in obstacle space with x clamped to -3..-1: a
        // runner at local x 0.5 gives -1, and one at -5 gives -3. The y and z values pass through
        // before the point is converted back to world space.
        var relativeHitPos = transform.InverseTransformPoint(CommonObjects.runnerController.avatarPosition);
        var explosionPos = transform.TransformPoint(new Vector3(Mathf.Clamp(relativeHitPos.x, -3f, -1f), relativeHitPos.y, relativeHitPos.z));
        if (mDynamicDebrisParts != null)
        {
            for (int i = 0; i < mDynamicDebrisParts.Length; i++)
            {
                mDynamicDebrisParts[i].SetActive(true);
                // An impulse of 40 within a radius of 30 scatters each piece; the rigidbody at the
                // same index as the part receives it, so that entry must be non-null.
                mDynamicDebrisRigidbody[i].AddExplosionForce(40f, explosionPos, 30f, explosionUpwardsModifier, ForceMode.Impulse);
            }
        }
        
        SoundSystem.PlayAudioClipGroup("Enviroment_ObstacleBreak", 1f);
    }

    [Serializable]
    public struct OriginalPosition
    {
        /// <summary>
        /// Local pose captured at load time, with rotation kept as Euler angles, so Reset can put a
        /// piece back where the prefab placed it.
        /// </summary>
        public Vector3 position;
        public Vector3 rotation;

        public OriginalPosition(Transform iTransform)
        {
            position = iTransform.localPosition;
            rotation = iTransform.localEulerAngles;
        }

        public void Apply(Transform iTransform)
        {
            iTransform.localPosition = position;
            iTransform.localEulerAngles = rotation;
        }
    }
    
    private void Reset()
    {
        // Stops the floor clamp until the next break.
        mUpdateRigidbodyBounce = false;

        if(mMainPart != null)
            mMainPart.SetActive(true);
        if(mDebrisPart != null)
            mDebrisPart.SetActive(false);

        if (mDynamicDebrisParts != null)
        {
            for(int i = 0; i < mDynamicDebrisParts.Length; ++i)
            {
                // Pieces missing either their object or their rigidbody are left as they are.
                if(mDynamicDebrisParts[i] == null || mDynamicDebrisRigidbody[i] == null)
                    continue;

                GameObject tentativeDyamicDebrisGameObject = mDynamicDebrisParts[i];

                mDynamicDebrisOriginalPositions[i].Apply(tentativeDyamicDebrisGameObject.transform);

                // Turning off collision detection, zeroing velocity and sleeping leave the piece
                // inert. Clearing constraints undoes the Y lock set by the floor clamp, and the
                // piece stays hidden until the next break activates it.
                mDynamicDebrisRigidbody[i].detectCollisions = false;
                mDynamicDebrisRigidbody[i].angularVelocity = Vector3.zero;
                mDynamicDebrisRigidbody[i].velocity = Vector3.zero;
                mDynamicDebrisRigidbody[i].Sleep();
                mDynamicDebrisRigidbody[i].constraints = RigidbodyConstraints.None;
                tentativeDyamicDebrisGameObject.SetActive(false);
            }
        }
    }
    private void UpdateObsticlePosition()
    {
        if (mObstacleGO == null)
        {
            return;
        }

        // Copies world position and rotation, not scale, so the instance lines up with the holder
        // whatever its parenting.
        mObstacleGO.transform.position    = transform.position;
        mObstacleGO.transform.eulerAngles = transform.eulerAngles;
    }
}
