using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Copies of the tile database's tiles, kept for reuse: GetTile hands out a free copy of a tile
/// (making one when none is free) and ReleaseTile takes it back.
/// </summary>
public static class TilePool
{
    private static Dictionary<int, Stack<Tile>> mFreeTiles = new Dictionary<int, Stack<Tile>>();
    private static GameObject mRoot;

    /// <summary>
    /// Needs the tile database loaded: starts an empty pool for each of its tiles.
    /// </summary>
    public static void Initialize()
    {
        mRoot = new GameObject("Tile Pool");
        mFreeTiles = new Dictionary<int, Stack<Tile>>();

        foreach (int _id in Database.Tiles.mTiles.Keys)
        {
            mFreeTiles.Add(_id, new Stack<Tile>());
        }
    }

    /// <summary>
    /// A copy of the database's tile iId, ready to be placed; null for an id the database lacks.
    /// </summary>
    public static Tile GetTile(int iId)
    {
        Stack<Tile> lFreeTiles;

        if (!mFreeTiles.TryGetValue(iId, out lFreeTiles))
        {
            return null;
        }

        if (lFreeTiles.Count == 0)
        {
            return CreateTile(iId);
        }

        Tile lTile = lFreeTiles.Pop();
        lTile.gameObject.SetActive(true);

        return lTile;
    }

    /// <summary>
    /// Releases the tile and keeps it, hidden, for the next GetTile of its id.
    /// </summary>
    public static void ReleaseTile(Tile iTile)
    {
        iTile.onRelease();
        iTile.gameObject.SetActive(false);
        mFreeTiles[iTile.Id].Push(iTile);
    }

    private static Tile CreateTile(int iId)
    {
        Tile lPrefab = Database.Tiles.GetTile(iId);
        Tile lTile = Object.Instantiate(lPrefab);

        lTile.transform.parent = mRoot.transform;
        lTile.InitializeTile();
        lTile.ApplyMaterial(Database.Tiles.GetTileMaterial(lTile));

        return lTile;
    }
}
