/*
 * Keeps the most recent tiles of the built road in a fixed-size array, newest at slot 0, and
 * places each new tile at the end of the one before. A running head index numbers entries as they
 * are added, so callers address tiles by that absolute index and GetTile converts it to a slot.
 * When a slot is dropped, the release handler runs only if no other slot holds the same tile,
 * which lets AddDuplicate store a tile a second time under another rail.
 */
using UnityEngine;
using System.Linq;
using System;

public class QueueTilePath
{
    /// <summary>
    /// One path entry: a tile, the rail taken through it and the pickups designed for that rail.
    /// </summary>
    public class TileRailPair
    {
        public readonly Tile tile;
        public readonly BezierCurve rail;
        public readonly PickupSpawn[] pickupSpawns;

        public int nextSpawnIndex;

        public TileRailPair(Tile iTile, BezierCurve iRail, PickupSpawn[] iPickupSpawns)
        {
            tile = iTile;
            rail = iRail;
            pickupSpawns = iPickupSpawns;
        }
    }

    public delegate void OverflowHandler(TileRailPair iTile);
    private readonly TileRailPair[] mTiles;

    private readonly OverflowHandler ReleaseCallBack;

    /// <summary>
    /// Number of entries added minus those cut; the newest entry has absolute index mHeadIndex - 1.
    /// </summary>
    private int mHeadIndex;
    private Vector3 mHeadPosition;
    private float mHeadAngle;

    /// <summary>
    /// End position of the oldest stored tile, or the head position when nothing is stored;
    /// refreshed on Add and ReleaseOldestTile.
    /// </summary>
    private Vector3 mOldestHeadPosition;

    public QueueTilePath(int iSize, OverflowHandler iReleaseHandler)
    {
        mTiles = new TileRailPair[iSize];
        ReleaseCallBack = iReleaseHandler;
    }

    /// <summary>
    /// Absolute index of the newest entry, or -1 when nothing has been added.
    /// </summary>
    public int headIndex
    {
        get { return mHeadIndex - 1; }
    }

    public Vector3 headPosition
    {
        get { return mHeadPosition; }
    }

    public Vector3 oldestHeadPosition
    {
        get { return mOldestHeadPosition; }
    }

    // Must be called in context of Update loop
    public void UpdateTiles(float iDeltaTime)
    {
        foreach (TileRailPair _pair in mTiles)
        {
            // A tile stored for several rails (a turn and its exit) is updated once, at its newest.
            if (_pair != null && _pair.tile != null && Array.Find(mTiles, _other => _other != null && _other.tile == _pair.tile) == _pair)
            {
                _pair.tile.TileUpdate(iDeltaTime);
            }
        }

    }

    /// <summary>
    /// If the array is full, the oldest slot is released first, and then every entry shifts back
    /// one slot. The tile is placed at the current head position and angle, and the head moves to
    /// the tile's end. The tile receives its absolute index before the head index advances.
    /// </summary>
    public void Add(Tile iTile, BezierCurve iRail, PickupSpawn[] iPickupSpawns)
    {
        if (mTiles[mTiles.Length - 1] != null)
        {
            ReleaseTile(mTiles.Length - 1);
        }

        // Shifting references to back obtaining empty zero possition.
        Array.Copy(mTiles, 0, mTiles, 1, mTiles.Length - 1);

        mTiles[0] = new TileRailPair(iTile, iRail, iPickupSpawns);
        iTile.position = mHeadPosition;
        iTile.rotation = new Vector3(0f, mHeadAngle, 0f);
        iTile.onPathPlacement(mHeadIndex);
        mHeadPosition = iTile.GetTileEndPosition(out mHeadAngle);
        mOldestHeadPosition = GetOldestHeadPosition();

        mHeadIndex++;
    }

    /// <summary>
    /// Stores another rail of a tile already on the path without moving the tile or the head, so
    /// the tile keeps its earlier position; the entry still takes a new absolute index.
    /// </summary>
    public void AddDuplicate(Tile iTile, BezierCurve iRail, PickupSpawn[] iPickupSpawns)
    {
        if (mTiles[mTiles.Length - 1] != null)
        {
            ReleaseTile(mTiles.Length - 1);
        }

        // Shifting references to back obtaining empty zero possition.
        Array.Copy(mTiles, 0, mTiles, 1, mTiles.Length - 1);

        mTiles[0] = new TileRailPair(iTile, iRail, iPickupSpawns);
        mHeadIndex++;
    }

    /// <summary>
    /// Example: with mHeadIndex 10 and 4 slots, index 9 maps to slot 0 and index 6 to slot 3. Index
    /// 10 is not built yet and logs a warning; index 5 has been shifted out and returns null.
    /// </summary>
    public TileRailPair GetTile(int iIndex)
    {
        int arrayIndex = mHeadIndex - iIndex - 1;

        if (arrayIndex < 0)
        {
            Debug.LogWarning("Tile Path: Tile request of not yet build index.");
            return null;
        }
        if (arrayIndex >= mTiles.Length)
        {
            return null;
        }

        return mTiles[arrayIndex];
    }

    /// <summary>
    /// Absolute index of the oldest stored entry; with nothing stored it returns mHeadIndex, one
    /// past the newest.
    /// </summary>
    public int GetOldestTileIndex()
    {
        for (int i = mTiles.Length - 1; i >= 0; i--)
        {
            if (mTiles[i] != null)
            {
                return mHeadIndex - i - 1;
            }
        }

        return mHeadIndex;
    }

    /// <summary>
    /// Releases the oldest entry but never the one in slot 0; returns false when that is the only
    /// entry left or the array is empty.
    /// </summary>
    public bool ReleaseOldestTile()
    {
        for (int i = mTiles.Length - 1; i >= 0; i--)
        {
            if (mTiles[i] != null)
            {
                if (i == 0)
                {
                    return false;
                }


                ReleaseTile(i);

                mOldestHeadPosition = GetOldestHeadPosition();

                return true;
            }
        }

        return false;
    }

    public void OverrideBuildPosition(Vector3 iPosition, float iAngle)
    {
        mHeadPosition = iPosition;
        mHeadAngle = iAngle;
    }

    /// <summary>
    /// Releases every entry older than iIndex and keeps iIndex itself. Example: mHeadIndex 10 and
    /// iIndex 7 give slot 2, so slots 3 and up, which hold indices 6 and older, are released.
    /// </summary>
    public void ReleasTilesUpToIndex(int iIndex)
    {
        for (int i = 0; i < mTiles.Length; i++)
        {
            int arrayIndex = mHeadIndex - iIndex - 1;

            if (arrayIndex < i)
            {
                if (mTiles[i] != null)
                {
                    ReleaseTile(i);
                }
            }
        }
    }

    /// <summary>
    /// Releases all entries, oldest first, and returns the head to the origin with angle 0 and
    /// index 0.
    /// </summary>
    public void Reset()
    {
        for (int i = mTiles.Length - 1; i >= 0; i--)
        {
            if (mTiles[i] != null)
            {
                ReleaseTile(i);
            }
        }

        mHeadIndex = 0;
        mHeadAngle = 0f;
        mHeadPosition = Vector3.zero;
        mOldestHeadPosition = Vector3.zero;
    }

    /// <summary>
    /// Clears the slot before searching, so the search only finds other entries that share the
    /// tile.
    /// </summary>
    private void ReleaseTile(int iArrayIndex)
    {
        TileRailPair _tileRailPair = mTiles[iArrayIndex];
        mTiles[iArrayIndex] = null;

        bool _last_one = mTiles.FirstOrDefault(_pair => _pair != null && _pair.tile == _tileRailPair.tile) == null;

        if (_last_one)
        {
            ReleaseCallBack(_tileRailPair);
        }
    }

    /// <summary>
    /// Removes the newest entry by shifting the rest forward, without calling the release handler
    /// and without changing the head position or angle.
    /// </summary>
    public void CutHead()
    {
        // Shifting references to back obtaining empty zero possition.
        Array.Copy(mTiles, 1, mTiles, 0, mTiles.Length - 1);
        mTiles[mTiles.Length - 1] = null;
        mHeadIndex--;
    }

    // Must be called when head position changed or unchanged
    private Vector3 GetOldestHeadPosition()
    {
        for (int i = mTiles.Length - 1; i >= 0; i--)
        {
            if (mTiles[i] != null)
            {
                return mTiles[i].tile.tileEndPosition();
            }
        }

        return mHeadPosition;
    }
}
