/*
 * Builds the tile registry from Resources. It loads every SetData under the tile set path, then
 * each set's Tile assets, filters them by validity, numbers the surviving tiles with consecutive
 * ids across sets, and creates a regular and a transition material for each set name. Initialize
 * runs loading, baking and catalog building in that order. The catalog groups tiles by set and
 * type and keeps only sets that pass validation, unless validity is ignored. GetTile and
 * GetTileMaterial read the dictionaries filled here, so Initialize must run first.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

public class TileDatabase
{
    /// <summary>
    /// Keys run from 0 to n - 1 in load order and equal each tile's Id.
    /// </summary>
    public Dictionary<int, Tile> mTiles;
    public TileCatalog catalog { get; private set; }

    public const string TileSetsPath = "Environment/Tile Sets";
    private const string TileMaterialPath = "Materials/Enviroment/Tile Material";

    private Dictionary<string, Material> mSetMaterials = new Dictionary<string, Material>();
    private Dictionary<string, Material> mSetTransitionMaterials = new Dictionary<string, Material>();

    /// <summary>
    /// Passing true skips the checks outright. Passing false can still be overridden to true by the
    /// designer options.
    /// </summary>
    public void Initialize(bool iIgnoreValidity = false)
    {
        // allow overriding validity check behaviour from designer options
        if (!iIgnoreValidity)
        {
            var pathDesignerOptions = PathDesignerOptions.Load();
            if (pathDesignerOptions.ignoreTilsetsValidationErrors)
            {
                iIgnoreValidity = true;
            }
        }
        
        SetData[] lSetDatas;
        // Order matters: baking needs the loaded tiles, and CreateCatalog groups by tile.Set,
        // which is assigned during loading.
        mTiles = LoadTiles(out lSetDatas, iIgnoreValidity);
        BakeTiles(mTiles);
        catalog = CreateCatalog(mTiles, lSetDatas, iIgnoreValidity);

    }

    private void BakeTiles(Dictionary<int, Tile> iTiles)
    {
        foreach (var tile in iTiles.Values)
        {
            tile.InitializeTile();
            tile.BakeMeshLightmap();
        }

    }

    public Tile GetTile(int Id)
    {
        // Returns null for unknown ids, and throws if Initialize has not run, because mTiles is
        // then null.
        return mTiles.ContainsKey(Id) ? mTiles[Id] : null;
    }

    /// <summary>
    /// Transition tiles get the set's transition material and other tiles the regular one. The
    /// result is null if no material exists for the set name or if creating it failed, because that
    /// null was stored.
    /// </summary>
    public Material GetTileMaterial(Tile iTile)
    {
        if (!iTile.isSetTransition)
        {
            if (mSetMaterials.ContainsKey(iTile.Set))
            {
                return mSetMaterials[iTile.Set];
            }
        }
        else
        {
            if (mSetTransitionMaterials.ContainsKey(iTile.Set))
            {
                return mSetTransitionMaterials[iTile.Set];
            }
        }
        return null;
    }

    private Dictionary<int, Tile> LoadTiles(out SetData[] outSetDatas, bool iIgnoreValidity = false)
    {
        var lSetFiles = Resources.LoadAll(TileSetsPath, typeof(SetData));
        if (lSetFiles == null || lSetFiles.Length == 0)
        {
            Debug.LogError("TileDatabase: Unable to load SetDatas.");
        }

        var lSetDatas = Array.ConvertAll(lSetFiles, item => (SetData)item);

        var lResult = new Dictionary<int, Tile>();

        // load tiles from all defined sets
        foreach (var setData in lSetDatas)
        {
            var lSetTileFiles = Resources.LoadAll(setData.tilesLocation, typeof(Tile));

            var lSetTiles = Array.ConvertAll(lSetTileFiles, item => (Tile)item);

            var lValidSetTiles = new List<Tile>(lSetTiles.Length);
            // A valid tile that still has a message is logged at info level, while an invalid one
            // is logged as an error. Either way it is kept when iIgnoreValidity is true.
            foreach (var tile in lSetTiles)
            {
                string lMessage;
                var lValid = tile.CheckValid(out lMessage);
                if (lValid)
                {
                    if (!string.IsNullOrEmpty(lMessage))
                    {
                        Debug.Log("TileDatabase: tile " + tile.name + " in set " + setData.setName + " has validation problems: " + lMessage);
                    }
                }
                else
                {
                    Debug.LogError("TileDatabase: Unable to load tile " + tile.name + " in set " + setData.setName + ". Validation message: " + lMessage);
                }
 
                if (lValid || iIgnoreValidity)
                {
                    lValidSetTiles.Add(tile);
                }
            }

            if (lValidSetTiles.Count == 0)
            {
                // An empty set still gets materials but adds no tiles, so it never appears in the
                // catalog.
                Debug.LogError("TileDatabase: Unable to load set + " + setData.setName + ". Set has no valid tiles.");
            }

            // Materials are keyed by setName, so a second SetData with the same name keeps the
            // first one's materials, while its tiles merge under that name.
            GenerateMaterials(setData);
            
            // add tiles to result dictionary
            foreach (var tile in lValidSetTiles)
            {
                // Ids continue across sets: if set A has tiles 0, 1 and 2, set B's first tile gets
                // 3. Set order follows the order of Resources.LoadAll.
                tile.Id = lResult.Count;
                tile.Set = setData.setName;
                lResult.Add(lResult.Count, tile);
            }
        }
        
        outSetDatas = lSetDatas;
        
        return lResult;
    }

    private void GenerateMaterials(SetData iSetData)
    {
        if (!mSetMaterials.ContainsKey(iSetData.setName))
        {
            mSetMaterials.Add(iSetData.setName, CreateMaterial(iSetData));
        }

        if (!mSetTransitionMaterials.ContainsKey(iSetData.setName))
        {
            mSetTransitionMaterials.Add(iSetData.setName, CreateTransitionMaterial(iSetData));
        }
        
    }

    private Material CreateTransitionMaterial(SetData iSetData)
    {
        var baseMaterial = Resources.Load(TileMaterialPath) as Material;
        if (baseMaterial == null)
        {
            Debug.LogError("TileDatabase: Unable to load base TileMaterial at " + TileMaterialPath);
            return null;
        }

        var materialInstance = new Material(baseMaterial);

        // The name uses the asset's name rather than setName.
        materialInstance.name = iSetData.name + " Set Material";

        var textures = Resources.LoadAll(iSetData.textureLocation);

        // Takes the first asset whose name contains "Lightmap", or null if none is found or the
        // match is not a Texture2D.
        var lightmap = textures.FirstOrDefault(_object => _object.name.Contains("Lightmap")) as Texture2D;

        // Every set shares the same transition atlas; only the lightmap differs between sets.
        var transitionTileAtlas = Resources.Load("Various/Textures/Transition_Atlas") as Texture2D;


        materialInstance.SetTexture("_MainTex", transitionTileAtlas);
        materialInstance.SetTexture("_LightMap", lightmap);

        return materialInstance;
    }

    private Material CreateMaterial(SetData iSetData)
    {
        var baseMaterial = Resources.Load(TileMaterialPath) as Material;
        if (baseMaterial == null)
        {
            Debug.LogError("TileDatabase: Unable to load base TileMaterial at " + TileMaterialPath);
            return null;
        }

        var materialInstance = new Material(baseMaterial);

        materialInstance.name = iSetData.name + " Set Material";

        var textures = Resources.LoadAll(iSetData.textureLocation);

        // Picks the first asset whose name contains "Atlas"; as with the lightmap, a missing match
        // leaves the slot null.
        var atlas = textures.FirstOrDefault(_object => _object.name.Contains("Atlas")) as Texture2D;
        var lightmap = textures.FirstOrDefault(_object => _object.name.Contains("Lightmap")) as Texture2D;

        materialInstance.SetTexture("_MainTex", atlas);
        materialInstance.SetTexture("_LightMap", lightmap);

        return materialInstance;
    }

    private TileCatalog CreateCatalog(Dictionary<int, Tile> iTiles, SetData[] iSetDatas, bool iIgnoreValidity)
    {
        var setCollections = new Dictionary<string, List<Tile>[]>();
        foreach (var tile in iTiles.Values)
        {
            if (!setCollections.ContainsKey(tile.Set))
            {
                // Five slots indexed by (int)tile.type, so a type outside 0 to 4 throws
                // IndexOutOfRangeException. Slots for types with no tiles stay null.
                setCollections.Add(tile.Set, new List<Tile>[5]);
            }

            if (setCollections[tile.Set][(int)tile.type] == null)
            {
                setCollections[tile.Set][(int)tile.type] = new List<Tile>();
            }

            setCollections[tile.Set][(int)tile.type].Add(tile);

        }

        var lCatalog = new TileCatalog()
        {
            sets = new Dictionary<string, TileCatalog.SetCollection>(),
            TilesDictionary = iTiles
        };

        foreach (var _setKey in setCollections.Keys)
        {
            // If no SetData has this name, lSetData is null and is passed on as it is.
            var lSetData = iSetDatas.FirstOrDefault(_set => _set.setName.Equals(_setKey));
            var lCollection = new TileCatalog.SetCollection(setCollections[_setKey], lSetData);
            string lMessage;
            var lValid = lCollection.ValidateTileset(out lMessage);
            // The message is logged as an error even when the set validates, and whether the set
            // is kept depends only on lValid or iIgnoreValidity.
            if (!string.IsNullOrEmpty(lMessage))
            {
                Debug.LogError("TileDatabase: Unable to validate tileset " + lCollection.data.setName + ". Validation message: " + lMessage);
            }
            
            if (lValid || iIgnoreValidity)
            {
                lCatalog.sets.Add(_setKey, lCollection);
            }
        }

        return lCatalog;
    }
}
