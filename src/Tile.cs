using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One piece of road, on a tile prefab. Its rails are in the tile's local space: the main rail
/// starts at the tile's origin heading along +X, and the next tile is placed at its end. A turn
/// tile ends in a dead end, and its exits start from the main rail at the turn intersection
/// lengths. Lanes lie across the rail, Left towards local +Z. The tile places its obstacles,
/// updates them and hands them placement and release.
/// </summary>
public class Tile : MonoBehaviour
{
    /// <summary>
    /// Normal is the pickup designer's name for a clean tile.
    /// </summary>
    public enum TileType
    {
        Clean,
        Obsticle,
        Turn,
        Transition,
        Normal = Clean
    }

    /// <summary>
    /// What the obstacle of a lane asks of the runner: nothing, a jump, a slide, or the lane is
    /// blocked even for a jump.
    /// </summary>
    public enum ObstacleConfiguration
    {
        None,
        Jump,
        Slide,
        JumpBlocked
    }

    /// <summary>
    /// Set by the tile database when the tile is loaded.
    /// </summary>
    public int Id;
    public string Set;

    public TileType type;
    public bool isSetTransition;
    public bool isMenuEnviroment;
    public bool shouldNotSpawnWithTransition;

    /// <summary>
    /// Lengths along the main rail where the left and right exits of a turn tile start.
    /// </summary>
    public float leftTurnIntersectionLength;
    public float rightTurnIntersectionLength;

    /// <summary>
    /// Length along the main rail where the obstacles of an obstacle tile begin.
    /// </summary>
    public float obstacleStartPoint;

    public BezierCurve mainRail;
    public BezierCurve turnLeftRail;
    public BezierCurve turnRightRail;

    /// <summary>
    /// One entry per lane: Left, Middle, Right.
    /// </summary>
    public ObstacleConfiguration[] obstacleConfiguration;

    /// <summary>
    /// Boxes in the tile's local space where the runner is in the tile's shadow.
    /// </summary>
    public Bounds[] shadowAreas;

    /// <summary>
    /// The tile mesh's lightmap coordinates in the set's lightmap, baked by BakeMeshLightmap.
    /// </summary>
    [SerializeField] private Vector2[] mMeshLightmapUv;

    /// <summary>
    /// What the path designer planned for this placement of the tile.
    /// </summary>
    [NonSerialized] public Instruction[] instructions;

    private Obstacle[] mObstacles = new Obstacle[0];
    private bool mActive;
    private bool mRenderingEnabled = true;

    /// <summary>
    /// True from placement on the path until release.
    /// </summary>
    public bool active
    {
        get { return mActive; }
    }

    public bool renderingEnabled
    {
        get { return mRenderingEnabled; }
        set
        {
            mRenderingEnabled = value;

            foreach (Renderer _renderer in gameObject.GetComponentsInChildren<Renderer>(true))
            {
                _renderer.enabled = value;
            }
        }
    }

    /// <summary>
    /// Length of the main rail.
    /// </summary>
    public float length
    {
        get { return mainRail.mLength; }
    }

    public Vector3 position
    {
        get { return transform.position; }
        set { transform.position = value; }
    }

    /// <summary>
    /// Euler angles in degrees.
    /// </summary>
    public Vector3 rotation
    {
        get { return transform.eulerAngles; }
        set { transform.eulerAngles = value; }
    }

    /// <summary>
    /// Measures the rails and takes charge of the obstacles below the tile. Runs on the loaded
    /// prefab and again on each copy, whose obstacles must point to the copy.
    /// </summary>
    public void InitializeTile()
    {
        InitializeRails();

        mObstacles = gameObject.GetComponentsInChildren<Obstacle>(true);

        foreach (Obstacle _obstacle in mObstacles)
        {
            _obstacle.mTile = this;
        }
    }

    /// <summary>
    /// Moves the lightmap coordinates of the tile mesh and of its obstacles into the set's
    /// lightmap (uv2 scaled and offset by the renderer's lightmapScaleOffset), so copies made at
    /// run time keep the baked light.
    /// </summary>
    public void BakeMeshLightmap()
    {
        MeshFilter lMeshFilter = GetComponent<MeshFilter>();
        Renderer lRenderer = GetComponent<Renderer>();

        if (lMeshFilter != null && lMeshFilter.sharedMesh != null && lRenderer != null)
        {
            mMeshLightmapUv = TransformLightmapUv(lMeshFilter.sharedMesh.uv2, lRenderer.lightmapScaleOffset);
        }

        foreach (Obstacle _obstacle in mObstacles)
        {
            _obstacle.BakeLightmaps(TransformLightmapUv);
        }
    }

    /// <summary>
    /// Gives the tile and its obstacles the set's material and the baked lightmap coordinates.
    /// </summary>
    internal void ApplyMaterial(Material iMaterial)
    {
        if (iMaterial == null)
        {
            return;
        }

        MeshFilter lMeshFilter = GetComponent<MeshFilter>();
        Renderer lRenderer = GetComponent<Renderer>();

        if (lRenderer != null)
        {
            lRenderer.sharedMaterial = iMaterial;
        }

        if (lMeshFilter != null && lMeshFilter.sharedMesh != null && mMeshLightmapUv != null
            && mMeshLightmapUv.Length > 0 && mMeshLightmapUv.Length == lMeshFilter.sharedMesh.vertexCount)
        {
            lMeshFilter.sharedMesh.uv3 = mMeshLightmapUv;
        }

        foreach (Obstacle _obstacle in mObstacles)
        {
            _obstacle.ApplyMaterial(iMaterial);
        }
    }

    /// <summary>
    /// False when the tile cannot be laid; the message also carries problems that don't stop it.
    /// </summary>
    public bool CheckValid(out string outMessage)
    {
        InitializeRails();

        List<string> lErrors = new List<string>();
        List<string> lWarnings = new List<string>();

        if (!IsRailValid(mainRail))
        {
            lErrors.Add("main rail needs 3n+1 control points (n >= 1)");
        }

        if (type == TileType.Turn)
        {
            bool lLeft = IsRailValid(turnLeftRail);
            bool lRight = IsRailValid(turnRightRail);

            if (!lLeft && !lRight)
            {
                lErrors.Add("turn tile has no turn rail");
            }
            if (lLeft && (leftTurnIntersectionLength <= 0f || leftTurnIntersectionLength > length))
            {
                lErrors.Add("left turn intersection length is off the main rail");
            }
            if (lRight && (rightTurnIntersectionLength <= 0f || rightTurnIntersectionLength > length))
            {
                lErrors.Add("right turn intersection length is off the main rail");
            }
        }
        else if (IsRailValid(turnLeftRail) || IsRailValid(turnRightRail))
        {
            lWarnings.Add("turn rails on a tile that is not a turn are never used");
        }

        if (type == TileType.Obsticle)
        {
            if (obstacleConfiguration == null || obstacleConfiguration.Length != 3)
            {
                lErrors.Add("obstacle tile needs an obstacle configuration for each of the three lanes");
            }
            if (obstacleStartPoint < 0f || obstacleStartPoint > length)
            {
                lWarnings.Add("obstacle start point is off the main rail");
            }
        }

        lErrors.AddRange(lWarnings);
        outMessage = string.Join("; ", lErrors);

        return lErrors.Count == lWarnings.Count;
    }

    public void TileUpdate(float iDeltaTime)
    {
        foreach (Obstacle _obstacle in mObstacles)
        {
            _obstacle.ObsticleUpdate(iDeltaTime);
        }
    }

    /// <summary>
    /// The tile has been laid on the path at iPathIndex: its obstacles are set up again.
    /// </summary>
    public void onPathPlacement(int iPathIndex)
    {
        mActive = true;

        foreach (Obstacle _obstacle in mObstacles)
        {
            _obstacle.onPathPlacement();
        }
    }

    public void onRelease()
    {
        mActive = false;

        foreach (Obstacle _obstacle in mObstacles)
        {
            _obstacle.onRelease();
        }
    }

    /// <summary>
    /// World position of the main rail's end, where the next tile starts, and the heading there.
    /// </summary>
    public Vector3 GetTileEndPosition(out float outAngle)
    {
        return TransformRail(mainRail, mainRail.mLength, out outAngle);
    }

    public Vector3 tileEndPosition()
    {
        float lAngle;
        return GetTileEndPosition(out lAngle);
    }

    /// <summary>
    /// World position iLength along one of this tile's rails, and the heading there: the y angle
    /// in degrees (0 to 360) that turns +X into the direction of travel.
    /// </summary>
    public Vector3 TransformRail(BezierCurve iRail, float iLength, out float outAngleDegrees)
    {
        Vector3 lDirection = transform.TransformDirection(iRail.GetDirection(iLength));
        outAngleDegrees = Mathf.Repeat((float)Math.Atan2(-lDirection.z, lDirection.x) * Mathf.Rad2Deg, 360f);

        return transform.TransformPoint(iRail.GetPoint(iLength));
    }

    public bool PositionIsAffectedByShadow(Vector3 iPosition)
    {
        if (shadowAreas == null)
        {
            return false;
        }

        Vector3 lLocalPosition = transform.InverseTransformPoint(iPosition);

        foreach (Bounds _area in shadowAreas)
        {
            if (_area.Contains(lLocalPosition))
            {
                return true;
            }
        }

        return false;
    }

    private void InitializeRails()
    {
        foreach (BezierCurve _rail in new[] { mainRail, turnLeftRail, turnRightRail })
        {
            if (_rail != null)
            {
                _rail.Initialize();
            }
        }
    }

    private static bool IsRailValid(BezierCurve iRail)
    {
        return iRail != null && iRail.mPoints != null && iRail.mPoints.Length >= 4 && (iRail.mPoints.Length - 1) % 3 == 0;
    }

    private static Vector2[] TransformLightmapUv(Vector2[] iUv, Vector4 iScaleOffset)
    {
        if (iUv == null)
        {
            return null;
        }

        Vector2[] lResult = new Vector2[iUv.Length];

        for (int i = 0; i < iUv.Length; i++)
        {
            lResult[i] = new Vector2(iUv[i].x * iScaleOffset.x + iScaleOffset.z, iUv[i].y * iScaleOffset.y + iScaleOffset.w);
        }

        return lResult;
    }
}
