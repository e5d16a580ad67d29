using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The loaded tiles: every tile by id, and the tile sets by name with their tiles by type.
/// </summary>
public class TileCatalog
{
    public Dictionary<string, SetCollection> sets;
    public Dictionary<int, Tile> TilesDictionary;

    /// <summary>
    /// The tiles of one set, by type, and the set's data.
    /// </summary>
    public class SetCollection
    {
        public readonly SetData data;

        /// <summary>
        /// Indexed by (int)Tile.TileType; a type the set lacks has a null entry.
        /// </summary>
        private readonly List<Tile>[] mTilesByType;

        public SetCollection(List<Tile>[] iTilesByType, SetData iData)
        {
            mTilesByType = iTilesByType;
            data = iData;
        }

        /// <summary>
        /// The set's tiles of a type; empty when it has none.
        /// </summary>
        public Tile[] this[Tile.TileType iType]
        {
            get
            {
                List<Tile> lTiles = mTilesByType[(int)iType];
                return lTiles == null ? new Tile[0] : lTiles.ToArray();
            }
        }

        /// <summary>
        /// A tile of the type drawn at random, each alike; null when the set has none.
        /// </summary>
        public Tile Random(Tile.TileType iType)
        {
            List<Tile> lTiles = mTilesByType[(int)iType];

            if (lTiles == null || lTiles.Count == 0)
            {
                return null;
            }

            return lTiles[UnityEngine.Random.Range(0, lTiles.Count)];
        }

        /// <summary>
        /// A set needs its data, and clean tiles: the path designer falls back on them to start a
        /// run, after a resurrection and for milestones.
        /// </summary>
        public bool ValidateTileset(out string outMessage)
        {
            if (data == null)
            {
                outMessage = "set has no SetData";
                return false;
            }

            if (this[Tile.TileType.Clean].Length == 0)
            {
                outMessage = "set has no clean tile";
                return false;
            }

            outMessage = string.Empty;
            return true;
        }
    }
}
