using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Lays the road of a run. It takes the path designer's tiles from the tile pool and places them
/// end to end, keeping a stretch built ahead of the runner; it releases the tiles the runner has
/// left behind and spawns each rail's pickups as the runner comes near them. Rails are numbered
/// in path order, and the runner asks for them by that index. At a turn tile the road stops until
/// the runner takes one of its exits, which becomes the next rail.
/// </summary>
public class RoadBuilder
{
    public enum RailTurn
    {
        None,
        Any,
        Left,
        Right
    }

    public enum TileRequestResult
    {
        Success,
        TileAlreadyReleased,
        TurnPendingBlock,
        TileNotAvalible
    }

    private const int PathSize = 20;
    private const int RailsKeptBehind = 3;

    /// <summary>
    /// Road length kept built ahead of the runner.
    /// </summary>
    private const float BuildDistance = 50f;

    /// <summary>
    /// Pickups are spawned this far ahead along the road; those that come due nearer than
    /// PickupAppearDistance (the exits of a turn, built only when it is taken, or the road of a
    /// new path) rise into place from the road instead of appearing.
    /// </summary>
    private const float PickupSpawnDistance = 35f;
    private const float PickupAppearDistance = 15f;

    private readonly RoadRunner mRunner;
    private readonly Action<Tile> mReleaseHandler;
    private readonly PathDesigner mPathDesigner;
    private readonly QueueTilePath mPath;

    private bool mPathInitialized;
    private string mActiveTileset;
    private string mNextPendingTileset;

    /// <summary>
    /// The turn tile the road waits at, and its rail index; null when no turn is waiting.
    /// </summary>
    private Tile mTurnTile;
    private int mTurnTileIndex;

    /// <summary>
    /// iReleaseHandler takes back the menu environment's tiles; other tiles go back to the pool.
    /// </summary>
    public RoadBuilder(RoadRunner iRunner, Action<Tile> iReleaseHandler, PathDesigner iPathDesigner)
    {
        mRunner = iRunner;
        mReleaseHandler = iReleaseHandler;
        mPathDesigner = iPathDesigner;
        mPath = new QueueTilePath(PathSize, OnTileReleased);
    }

    /// <summary>
    /// The set of the run's tile under the runner (the menu environment's tile aside).
    /// </summary>
    public string activeTileset
    {
        get { return mActiveTileset; }
    }

    /// <summary>
    /// The set named by the last tile laid with a change of tile set: the set its transition leads
    /// to.
    /// </summary>
    public string nextPendingTileset
    {
        get { return mNextPendingTileset; }
    }

    /// <summary>
    /// The runner is on a turn tile whose exit it has not taken yet.
    /// </summary>
    public bool turnPending
    {
        get { return mTurnTile != null && mRunner.tileIndex == mTurnTileIndex; }
    }

    public bool leftTurnAvalible
    {
        get { return turnPending && HasRail(mTurnTile.turnLeftRail); }
    }

    public bool rightTurnAvalible
    {
        get { return turnPending && HasRail(mTurnTile.turnRightRail); }
    }

    /// <summary>
    /// Where the left exit leaves the waiting turn tile's main rail (zero when there is none).
    /// </summary>
    public Vector3 leftTurnPosition
    {
        get { return GetTurnPosition(mTurnTile == null ? null : mTurnTile.turnLeftRail); }
    }

    public Vector3 rightTurnPosition
    {
        get { return GetTurnPosition(mTurnTile == null ? null : mTurnTile.turnRightRail); }
    }

    /// <summary>
    /// Starts a new road at the world origin: iInitialTile (the menu environment's tile, or null)
    /// is rail 0, then the designer's tiles follow.
    /// </summary>
    public void InitializePath(Tile iInitialTile)
    {
        mPath.Reset();
        mTurnTile = null;
        mNextPendingTileset = null;
        mActiveTileset = mPathDesigner.activeTileSet;

        if (iInitialTile != null)
        {
            iInitialTile.instructions = null;
            PlaceTile(iInitialTile);
        }

        mPathInitialized = true;

        BuildPath(0, 0f);
    }

    public void Update(float iDeltaTime)
    {
        if (!mPathInitialized)
        {
            return;
        }

        int lRunnerIndex = Math.Max(mRunner.tileIndex, 0);
        float lRunnerLength = mRunner.tileLength;

        mPath.UpdateTiles(iDeltaTime);

        QueueTilePath.TileRailPair lRunnerRail = lRunnerIndex <= mPath.headIndex ? mPath.GetTile(lRunnerIndex) : null;

        if (lRunnerRail != null && !lRunnerRail.tile.isMenuEnviroment)
        {
            mActiveTileset = lRunnerRail.tile.Set;
        }

        while (mPath.GetOldestTileIndex() < lRunnerIndex - RailsKeptBehind && mPath.ReleaseOldestTile())
        {
        }

        BuildPath(lRunnerIndex, lRunnerLength);
        SpawnPickups(lRunnerIndex, lRunnerLength);
    }

    /// <summary>
    /// Releases every tile of the road.
    /// </summary>
    public void Shutdown()
    {
        mPath.Reset();
        mTurnTile = null;
        mNextPendingTileset = null;
        mPathInitialized = false;
    }

    /// <summary>
    /// The rail at index iIndex and its tile. Rails the road has let go of are already released;
    /// rails past a turn the runner has not taken are blocked; a negative index or one not built
    /// yet is not available.
    /// </summary>
    public TileRequestResult GetTile(int iIndex, out BezierCurve outRail, out Tile outTile)
    {
        outRail = null;
        outTile = null;

        if (iIndex < 0)
        {
            return TileRequestResult.TileNotAvalible;
        }

        if (iIndex < mPath.GetOldestTileIndex())
        {
            return TileRequestResult.TileAlreadyReleased;
        }

        if (mTurnTile != null && iIndex > mTurnTileIndex)
        {
            return TileRequestResult.TurnPendingBlock;
        }

        if (iIndex > mPath.headIndex)
        {
            return TileRequestResult.TileNotAvalible;
        }

        QueueTilePath.TileRailPair lPair = mPath.GetTile(iIndex);
        outRail = lPair.rail;
        outTile = lPair.tile;

        return TileRequestResult.Success;
    }

    /// <summary>
    /// Takes an exit of the waiting turn tile (Any: an exit it has, at random when it has both).
    /// The exit becomes the rail after the turn tile's main rail, and the road goes on from its
    /// end.
    /// </summary>
    public TileRequestResult GetTurnTile(RailTurn iTurn, out BezierCurve outRail, out Tile outTile)
    {
        outRail = null;
        outTile = null;

        if (mTurnTile == null)
        {
            return TileRequestResult.TileNotAvalible;
        }

        RailTurn lTurn = GetAvalibleTurn(mTurnTile, iTurn);

        if (lTurn == RailTurn.None)
        {
            return TileRequestResult.TileNotAvalible;
        }

        Tile lTile = mTurnTile;
        BezierCurve lRail = lTurn == RailTurn.Left ? lTile.turnLeftRail : lTile.turnRightRail;

        mPath.AddDuplicate(lTile, lRail, mPathDesigner.DesignSpawns(lTile, lRail));

        float lAngle;
        Vector3 lEndPosition = lTile.TransformRail(lRail, lRail.mLength, out lAngle);
        mPath.OverrideBuildPosition(lEndPosition, lAngle);

        mTurnTile = null;

        outRail = lRail;
        outTile = lTile;

        return TileRequestResult.Success;
    }

    /// <summary>
    /// The oldest rail still on the road, its index and tile; null when the road is empty.
    /// </summary>
    public Tile GetOldestAvalibeTile(out int outIndex, out BezierCurve outRail)
    {
        outIndex = mPath.GetOldestTileIndex();

        QueueTilePath.TileRailPair lPair = outIndex <= mPath.headIndex ? mPath.GetTile(outIndex) : null;

        if (lPair == null)
        {
            outRail = null;
            return null;
        }

        outRail = lPair.rail;
        return lPair.tile;
    }

    /// <summary>
    /// Lays the designer's next tiles until the road reaches BuildDistance past the position
    /// iLength along rail iFromIndex, it holds as many rails ahead as the path keeps, or it waits
    /// at a turn.
    /// </summary>
    private void BuildPath(int iFromIndex, float iLength)
    {
        while (mTurnTile == null
            && mPath.headIndex - iFromIndex < PathSize - RailsKeptBehind - 1
            && GetRoadLength(iFromIndex, mPath.headIndex + 1) - iLength < BuildDistance)
        {
            PathDesigner.DesignIdInstructions lDesign = mPathDesigner.GetNextDesignInstruction();
            Tile lTile = TilePool.GetTile(lDesign.Id);

            lTile.instructions = lDesign.Instructions;
            PlaceTile(lTile);
        }
    }

    private void PlaceTile(Tile iTile)
    {
        if (iTile.instructions != null)
        {
            var lChangeTileset = iTile.instructions.FirstOrDefault(_instruction => _instruction.type == Instruction.Type.ChangeTilesetInstruction) as ChangeTilesetInstruction;

            if (lChangeTileset != null)
            {
                mNextPendingTileset = lChangeTileset.TilesetName;
            }
        }

        // The coins of a turn lead into one of its exits, chosen now since they are laid before
        // the runner turns.
        RailTurn lSpawnTurn = iTile.type == Tile.TileType.Turn ? GetAvalibleTurn(iTile, RailTurn.Any) : RailTurn.None;

        mPath.Add(iTile, iTile.mainRail, mPathDesigner.DesignSpawns(iTile, iTile.mainRail, lSpawnTurn));

        if (iTile.type == Tile.TileType.Turn)
        {
            mTurnTile = iTile;
            mTurnTileIndex = mPath.headIndex;
        }
    }

    /// <summary>
    /// Spawns the pickups of the rails from the runner's on, in order, up to PickupSpawnDistance
    /// ahead along the road. Pickups the runner has already passed are dropped.
    /// </summary>
    private void SpawnPickups(int iRunnerIndex, float iRunnerLength)
    {
        float lRailStart = -iRunnerLength;

        for (int i = Math.Max(iRunnerIndex, mPath.GetOldestTileIndex()); i <= mPath.headIndex; i++)
        {
            QueueTilePath.TileRailPair lPair = mPath.GetTile(i);

            while (lPair.pickupSpawns != null && lPair.nextSpawnIndex < lPair.pickupSpawns.Length)
            {
                PickupSpawn lSpawn = lPair.pickupSpawns[lPair.nextSpawnIndex];
                float lDistance = lRailStart + lSpawn.pathLength;

                if (lDistance > PickupSpawnDistance)
                {
                    return;
                }

                if (lDistance >= 0f)
                {
                    SpawnPickup(lPair, lSpawn, lDistance < PickupAppearDistance);
                }

                lPair.nextSpawnIndex++;
            }

            lRailStart += lPair.rail.mLength;
        }
    }

    private void SpawnPickup(QueueTilePath.TileRailPair iPair, PickupSpawn iSpawn, bool iRiseFromRoad)
    {
        float lAngle;
        Vector3 lRailPosition = iPair.tile.TransformRail(iPair.rail, iSpawn.pathLength, out lAngle);

        // Lanes lie RoadWidth apart across the rail, Left towards the rail's local +Z.
        float lLaneOffset = (1 - (int)iSpawn.lane) * RoadRunner.RoadWidth;
        Vector3 lPosition = lRailPosition + Quaternion.Euler(0f, lAngle, 0f) * new Vector3(iSpawn.xOffset, iSpawn.yPosition, lLaneOffset);

        iSpawn.railAngle = lAngle;

        if (iRiseFromRoad)
        {
            CommonObjects.pickupManager.SpawnWithAnimation(iSpawn, lPosition, lPosition - Vector3.up * iSpawn.yPosition, true);
        }
        else
        {
            CommonObjects.pickupManager.Spawn(iSpawn, lPosition);
        }
    }

    /// <summary>
    /// Length of the rails from iFromIndex up to, not including, iToIndex.
    /// </summary>
    private float GetRoadLength(int iFromIndex, int iToIndex)
    {
        float lLength = 0f;

        for (int i = Math.Max(iFromIndex, mPath.GetOldestTileIndex()); i < iToIndex; i++)
        {
            lLength += mPath.GetTile(i).rail.mLength;
        }

        return lLength;
    }

    private void OnTileReleased(QueueTilePath.TileRailPair iPair)
    {
        if (iPair.tile.isMenuEnviroment)
        {
            mReleaseHandler(iPair.tile);
        }
        else
        {
            TilePool.ReleaseTile(iPair.tile);
        }
    }

    private Vector3 GetTurnPosition(BezierCurve iTurnRail)
    {
        if (!HasRail(iTurnRail))
        {
            return Vector3.zero;
        }

        float lAngle;
        return mTurnTile.TransformRail(iTurnRail, 0f, out lAngle);
    }

    /// <summary>
    /// iTurn when the tile has that exit; for Any, the exit it has (at random when both); else
    /// None.
    /// </summary>
    private static RailTurn GetAvalibleTurn(Tile iTile, RailTurn iTurn)
    {
        bool lLeft = HasRail(iTile.turnLeftRail);
        bool lRight = HasRail(iTile.turnRightRail);

        if (iTurn == RailTurn.Any)
        {
            if (lLeft && lRight)
            {
                return UnityEngine.Random.Range(0, 2) == 0 ? RailTurn.Left : RailTurn.Right;
            }

            return lLeft ? RailTurn.Left : (lRight ? RailTurn.Right : RailTurn.None);
        }

        if ((iTurn == RailTurn.Left && lLeft) || (iTurn == RailTurn.Right && lRight))
        {
            return iTurn;
        }

        return RailTurn.None;
    }

    private static bool HasRail(BezierCurve iRail)
    {
        return iRail != null && iRail.mLength > 0f;
    }
}
