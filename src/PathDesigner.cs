/*
 * Builds the running sequence of road tiles as a queue of tile ids, each with optional spawn
 * instructions, and hands them out one at a time. GetNextDesignInstruction refills the queue
 * through DesignPath whenever it runs empty. DesignPath picks one block per refill: a debug
 * sequence, a tutorial block, a tileset transition, a milestone or a basic stretch. Every tile
 * passes through EnqueueTile, which reports it to the session path stats that drive the distance
 * checks. InitializeSession must run before any design call, since the active tileset lives inside
 * those stats.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PathDesigner
{
    /// <summary>
    /// Set key that is never chosen as an initial, transition or debug fallback set; while it is
    /// active, tileset changes are never triggered.
    /// </summary>
    public const string MenuSetName = "Menu Enviroment";

    /// <summary>
    /// totalDistance at which the next milestone becomes due is (milestones so far + 1) times this,
    /// so 200, 400, 600.
    /// </summary>
    private const int DistancePerMilestone = 200;
    /// <summary>
    /// A transition is considered once tilesetDistance reaches this value.
    /// </summary>
    private const int DistancePerTilesetChange = 150;

    public enum DesignerMode { Release, Debug, EnumCount }

    /// <summary>
    /// One queued path entry: the catalog id of a tile, plus the instructions that go with it,
    /// which are null for a plain tile.
    /// </summary>
    public struct DesignIdInstructions
    {
        public int Id;
        public Instruction[] Instructions;
    };

    /// <summary>
    /// The 6 is only the initial capacity; one refill can enqueue many more entries, such as a
    /// debug sequence with several chunks.
    /// </summary>
    private readonly Queue<DesignIdInstructions> mPathQueue = new Queue<DesignIdInstructions>(6);

    private readonly TileCatalog mTileCatalog;
    private readonly PickUpDesigner mPickUpDesigner;
    private readonly PathDesignerOptions mLoadedOptions;

    /// <summary>
    /// Last id handed out per tile type, indexed by the type cast to int. It is shared by all
    /// tilesets and is not reset between sessions.
    /// </summary>
    private int[] mLastSpawnedTileID;

    /// <summary>
    /// Holds the active tileset name and the distance and milestone counters that DesignPath reads;
    /// null after Shutdown.
    /// </summary>
    private SessionPathStats mActivePathStats;

    private PathDesigner.DesignerMode mMode;

    private SessionConfig mSessionConfig;

    private SessionStats mSessionStats;

    /// <summary>
    /// Reads and writes go straight through to the session path stats, so they dereference null
    /// before InitializeSession or after Shutdown.
    /// </summary>
    public string activeTileSet
    {
        get
        {
            return mActivePathStats.activeTileSet;
        }
        private set
        {
            mActivePathStats.activeTileSet = value;
        }
    }

    /// <summary>
    /// Options are loaded once here and reused by every session; the five last-id slots all start
    /// at -1.
    /// </summary>
    public PathDesigner(TileCatalog iTileCatalog)
    {
        mTileCatalog = iTileCatalog;
        mPickUpDesigner = new PickUpDesigner();
        mLoadedOptions = PathDesignerOptions.Load();
        mLastSpawnedTileID = Enumerable.Repeat(-1, 5).ToArray();
    }

    /// <summary>
    /// The stats object has to exist before activeTileSet is assigned, because the setter writes
    /// into it.
    /// </summary>
    public void InitializeSession(SessionConfig iSessionConfig, SessionStats iSessionStats)
    {
        mSessionConfig = iSessionConfig;
        mSessionStats = iSessionStats;
        mActivePathStats = new SessionPathStats();
        activeTileSet = GetInitialTileset(mLoadedOptions);

        mPickUpDesigner.InitializeSession(iSessionConfig, iSessionStats);

        // In Debug mode nothing is queued here, so the first GetNextDesignInstruction goes
        // straight to DesignPath.
        if (mLoadedOptions.mMode == PathDesigner.DesignerMode.Release)
        {
            DesignInitialPath();
        }
    }

    /// <summary>
    /// Drops everything still queued and restarts the pickup designer; the path stats, active
    /// tileset and milestone count are kept.
    /// </summary>
    public void ResurrectionReset(bool iSpawnFillerTiles = true)
    {
        mPathQueue.Clear();
        mPickUpDesigner.Reset();

        if (iSpawnFillerTiles)
        {
            // Plain random draws, not the non-repeating pickers; a null draw is only logged by
            // EnqueueTile and skipped.
            Tile lFillerTile = mTileCatalog.sets[activeTileSet].Random(Tile.TileType.Clean);

            EnqueueTile(lFillerTile);

            lFillerTile = mTileCatalog.sets[activeTileSet].Random(Tile.TileType.Clean);

            EnqueueTile(lFillerTile);
        }
    }

    /// <summary>
    /// Until InitializeSession creates new stats, anything that reads activeTileSet or the stats
    /// will hit a null reference.
    /// </summary>
    public void Shutdown()
    {
        mPathQueue.Clear();
        mActivePathStats = null;
    }

    /// <summary>
    /// Refills lazily, one block at a time. Queue.Dequeue throws if the refill enqueued nothing,
    /// for example if a tutorial block adds no tiles.
    /// </summary>
    public DesignIdInstructions GetNextDesignInstruction()
    {
        if (mPathQueue.Count == 0)
        {
            DesignPath(mActivePathStats);
        }

        return mPathQueue.Dequeue();
    }

    public PickupSpawn[] DesignSpawns(Tile iTile, BezierCurve iRail, RoadBuilder.RailTurn iTurn = RoadBuilder.RailTurn.None)
    {
        return mPickUpDesigner.DesignSpawns(iTile, iRail, iTurn);
    }

    public int GetSetLoopCount(string iLocation)
    {
        return mActivePathStats.GetSetLoopCount(iLocation);
    }

    /// <summary>
    /// Starts a Release session with a single clean tile that may border a transition, falling back
    /// to any tile of the set.
    /// </summary>
    private void DesignInitialPath()
    {
        Tile lTile = GetRandomNonRepeatingTransitionValidTile(activeTileSet, Tile.TileType.Clean);

        if (lTile == null)
        {
            // Fallback takes any tile whose Set matches, whatever its type.
            KeyValuePair<int, Tile>[] lTiles = mTileCatalog.TilesDictionary.Where(_pair => _pair.Value.Set.Equals(activeTileSet)).ToArray();
            lTile = lTiles[Random.Range(0, lTiles.Length)].Value;
        }

        EnqueueTile(lTile);
    }

    /// <summary>
    /// The checks run in priority order: debug sequence, tutorial, tileset change, milestone, basic
    /// path. A transition ends the refill, so a milestone that is also due waits for the next
    /// refill.
    /// </summary>
    private void DesignPath(SessionPathStats iPathStats)
    {
        if (mLoadedOptions.mMode == PathDesigner.DesignerMode.Debug && mLoadedOptions.mEnableSequenceGenerator)
        {
            GeneratePredefinedSequence();
            return;
        }

        // Any nonzero override hands the whole block to the tutorial controller, which queues
        // through EnqueueTile, so its tiles still reach the stats.
        if (CommonObjects.tutorialController.pathDesignerOverride != 0)
        {
            CommonObjects.tutorialController.GenerateTutorialPathBlock(mTileCatalog, EnqueueTile);
            return;
        }

        if (IsShouldChangeTilesets(iPathStats))
        {
            List<string> lAvailableTilesets = GetTilesetsAvalibleForTranzition(iPathStats);
            string lNextTilesetName;

            // Set names are dictionary keys and therefore distinct, so with two or more candidates
            // at least one differs from the active set and the redraw loop ends.
            if (lAvailableTilesets.Count > 1)
            {
                do
                {
                    lNextTilesetName = lAvailableTilesets[Random.Range(0, lAvailableTilesets.Count)];
                } while (lNextTilesetName.Equals(activeTileSet));
            }
            else if (lAvailableTilesets.Count == 1)
            {
                // A single candidate may be the active set itself; then the check below fails and
                // the refill falls through to a milestone or basic path.
                lNextTilesetName = lAvailableTilesets.First();
            }
            else
            {
                Debug.LogError("PathDesigner unable to get any sets that are available for transition.");
                lNextTilesetName = activeTileSet;
            }

            // The switch is applied only after the transition block is queued, because that block
            // draws its first tiles from the old set.
            if (!lNextTilesetName.Equals(activeTileSet))
            {
                GenerateTilesetTransition(lNextTilesetName);

                activeTileSet = lNextTilesetName;
                return;
            }
        }

        if (IsShouldSpawnMilestone())
        {
            GenerateMileStone();
        }
        else
        {
            GenerateBasicPath();
        }
    }

    /// <summary>
    /// Example: with tilesetDistance 149 nothing happens; at 150 a change is considered, unless
    /// transitions are disabled in options or the menu set is active.
    /// </summary>
    private bool IsShouldChangeTilesets(SessionPathStats iPathStats)
    {
        if (mLoadedOptions.disableTilesetTransitions)
        {
            return false;
        }

        if (activeTileSet.Equals(MenuSetName))
        {
            return false;
        }

        return iPathStats.tilesetDistance >= PathDesigner.DistancePerTilesetChange;
    }

    private bool IsShouldSpawnMilestone()
    {
        // Example: with 1 milestone so far the threshold is 2 * 200 = 400, so a totalDistance of
        // 399 returns false and 400 returns true.
        float lMilestonNxtSpawnAt = (mActivePathStats.totalMaileStones + 1) * PathDesigner.DistancePerMilestone;

        if (mActivePathStats.totalDistance >= lMilestonNxtSpawnAt)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Release mode, or a Release initial type, always uses the configured initialTileset. The
    /// Random and Overriden types apply only outside Release mode, and any other combination
    /// returns an empty name.
    /// </summary>
    private string GetInitialTileset(PathDesignerOptions iLoadedOptions)
    {
        string initialTileset = string.Empty;

        if (iLoadedOptions.mMode == DesignerMode.Release || iLoadedOptions.mInitialTileset == PathDesignerOptions.InitialTilesetType.Release)
        {
            initialTileset = iLoadedOptions.initialTileset;
        }
        else if (iLoadedOptions.mInitialTileset == PathDesignerOptions.InitialTilesetType.Random)
        {
            Debug.Log("Randomize Initial tileset");
            // Unity's integer Random.Range excludes its maximum, so indices run from 1 to Count-1
            // and the first catalog entry is never drawn.
            initialTileset = mTileCatalog.sets.ElementAt(Random.Range(1, mTileCatalog.sets.Count)).Key;
        }
        else if (iLoadedOptions.mInitialTileset == PathDesignerOptions.InitialTilesetType.Overriden)
        {
            if (!mTileCatalog.sets.ContainsKey(iLoadedOptions.mInitialTilesetOverride))
            {
                Debug.LogError("PathDesigner: Unable to override initial tileset to " + iLoadedOptions.mInitialTilesetOverride + " - its missing from tileset dictionaty.");
                initialTileset = iLoadedOptions.initialTileset;
            }
            else
            {
                initialTileset = iLoadedOptions.mInitialTilesetOverride;
            }
        }

        // The menu set is replaced by the first non-menu entry; if the catalog has none, the menu
        // name is kept and only an error is logged.
        if (initialTileset.Equals(MenuSetName))
        {
            var lFallbackSet = mTileCatalog.sets.FirstOrDefault(_set => !_set.Key.Equals(MenuSetName));

            if (lFallbackSet.Value != null)
            {
                initialTileset = lFallbackSet.Key;
                Debug.LogError("PathDesigner: Initial TileSet is Menu Enviroment. This is not allowed. Falling back to " + initialTileset);
            }
            else
            {
                Debug.LogError("PathDesigner: Initial TileSet is Menu Enviroment. This is not allowed. Unable to get fallback set.");
            }
        }

        return initialTileset;
    }

    /// <summary>
    /// A set qualifies once totalDistance has reached its generationAvailableAfterDistance; the
    /// active set can qualify too, and the caller weeds it out.
    /// </summary>
    private List<string> GetTilesetsAvalibleForTranzition(SessionPathStats iPathStats)
    {
        List<string> lAvailableTilesets = new List<string>(2);

        foreach (KeyValuePair<string, TileCatalog.SetCollection> _set in mTileCatalog.sets)
        {
            if (_set.Key.Equals(MenuSetName))
            {
                continue;
            }

            if (_set.Value.data.generationAvailableAfterDistance <= iPathStats.totalDistance)
            {
                lAvailableTilesets.Add(_set.Key);
            }
        }

        return lAvailableTilesets;
    }

    private void GenerateBasicPath()
    {
        // Integer Random.Range excludes the maximum, so 3 to 9 tiles. With 4 the order is Clean,
        // Obstacle, Clean, Obstacle, then a turn tile if the set has one.
        var lTilesQty = Random.Range(3, 10);

        for (int i = 0; i < lTilesQty; i++)
        {
            Tile lTile;

            // Index 0 and every even index draw Clean, and odd indices draw Obstacle.
            if (i == 0)
            {
                lTile = GetRandomNonRepeatingTile(activeTileSet, Tile.TileType.Clean);
            }
            else
            {
                if (i % 2 != 0)
                {
                    lTile = GetRandomNonRepeatingTile(activeTileSet, Tile.TileType.Obsticle);
                }
                else
                {
                    lTile = GetRandomNonRepeatingTile(activeTileSet, Tile.TileType.Clean);
                }
            }

            if (lTile == null)
            {
                // Same fallback as elsewhere: any tile of the active set, of any type.
                KeyValuePair<int, Tile>[] lTiles = mTileCatalog.TilesDictionary.Where(_pair => _pair.Value.Set.Equals(activeTileSet)).ToArray();
                lTile = lTiles[Random.Range(0, lTiles.Length)].Value;
            }

            EnqueueTile(lTile);
        }

        // A null turn draw is skipped, so a set without turn tiles ends the stretch straight after
        // the last straight tile.
        Tile lTurnTile = mTileCatalog.sets[activeTileSet].Random(Tile.TileType.Turn);

        if (lTurnTile != null)
        {
            EnqueueTile(lTurnTile);
        }
    }

    /// <summary>
    /// Queues five tiles: Clean and Obstacle from the old set, a transition-valid Clean from the
    /// old set, a Transition tile carrying the ChangeTilesetInstruction, then a transition-valid
    /// Clean from the new set. The caller updates activeTileSet.
    /// </summary>
    private void GenerateTilesetTransition(string iNextTilesetName)
    {
        var lTilesBeforeQty = 2;

        for (int i = 0; i < lTilesBeforeQty; i++)
        {
            Tile lTile;

            if (i == 0)
            {
                lTile = GetRandomNonRepeatingTile(activeTileSet, Tile.TileType.Clean);
            }
            else
            {
                if (i % 2 != 0)
                {
                    lTile = GetRandomNonRepeatingTile(activeTileSet, Tile.TileType.Obsticle);
                }
                else
                {
                    lTile = GetRandomNonRepeatingTile(activeTileSet, Tile.TileType.Clean);
                }
            }

            if (lTile == null)
            {
                KeyValuePair<int, Tile>[] lTiles = mTileCatalog.TilesDictionary.Where(_pair => _pair.Value.Set.Equals(activeTileSet)).ToArray();
                lTile = lTiles[Random.Range(0, lTiles.Length)].Value;
            }

            EnqueueTile(lTile);
        }

        Tile lBeforeTransitionTile = GetRandomNonRepeatingTransitionValidTile(activeTileSet, Tile.TileType.Clean);

        if (lBeforeTransitionTile == null)
        {
            KeyValuePair<int, Tile>[] lTiles = mTileCatalog.TilesDictionary.Where(_pair => _pair.Value.Set.Equals(activeTileSet)).ToArray();
            lBeforeTransitionTile = lTiles[Random.Range(0, lTiles.Length)].Value;
        }

        EnqueueTile(lBeforeTransitionTile);

        // The transition tile is taken from the set being left, not from the target set.
        Tile lTransitionTile = mTileCatalog.sets[activeTileSet].Random(Tile.TileType.Transition);

        if (lTransitionTile == null)
        {
            Debug.Log("Unable to get transition tile for " + activeTileSet);

            KeyValuePair<int, Tile>[] lTiles = mTileCatalog.TilesDictionary.Where(_pair => _pair.Value.Set.Equals(activeTileSet)).ToArray();
            lTransitionTile = lTiles[Random.Range(0, lTiles.Length)].Value;
        }

        EnqueueTile(lTransitionTile, new Instruction[] { new ChangeTilesetInstruction(iNextTilesetName) });

        // Drawn from the target set by name, because activeTileSet still names the old set at this
        // point.
        Tile lAfterTransitionTile = GetRandomNonRepeatingTransitionValidTile(iNextTilesetName, Tile.TileType.Clean);

        if (lAfterTransitionTile == null)
        {
            KeyValuePair<int, Tile>[] lTiles = mTileCatalog.TilesDictionary.Where(_pair => _pair.Value.Set.Equals(iNextTilesetName)).ToArray();
            lAfterTransitionTile = lTiles[Random.Range(0, lTiles.Length)].Value;
        }

        EnqueueTile(lAfterTransitionTile);
    }

    /// <summary>
    /// Replays the whole configured sequence into the queue on every refill. Entries are "Random",
    /// a "tileset:" command or an exact tile name, and each entry is handled in order.
    /// </summary>
    private void GeneratePredefinedSequence()
    {
        if (mLoadedOptions.mPredefinedSequence == null || mLoadedOptions.mPredefinedSequence.Length == 0)
        {
            Debug.LogError("PathDesigner Unable to generate predefined sequence: Sequence is null.");

            // With no sequence, three random tiles from any non-menu set are queued, excluding
            // transition tiles.
            KeyValuePair<int, Tile>[] lValidBaseTiles = mTileCatalog.TilesDictionary.Where(_tile => !_tile.Value.Set.Equals(MenuSetName) && _tile.Value.type != Tile.TileType.Transition).ToArray();

            EnqueueTile(lValidBaseTiles[Random.Range(0, lValidBaseTiles.Length)].Value);
            EnqueueTile(lValidBaseTiles[Random.Range(0, lValidBaseTiles.Length)].Value);
            EnqueueTile(lValidBaseTiles[Random.Range(0, lValidBaseTiles.Length)].Value);
            return;
        }

        string _sequenceString;

        for (int _index = 0; _index < mLoadedOptions.mPredefinedSequence.Length; _index++)
        {
            _sequenceString = mLoadedOptions.mPredefinedSequence[_index];

            if (_sequenceString.Equals("Random", System.StringComparison.OrdinalIgnoreCase))
            {
                // A Random entry draws from whichever set the previous entries left active,
                // skipping transition tiles.
                KeyValuePair<int, Tile>[] lCurrentTilesetTiles = mTileCatalog.TilesDictionary.Where(_tile => _tile.Value.Set.Equals(activeTileSet) && _tile.Value.type != Tile.TileType.Transition).ToArray();
                EnqueueTile(lCurrentTilesetTiles[Random.Range(0, lCurrentTilesetTiles.Length)].Value);

                continue;
            }

            if (_sequenceString.ToLower().Contains("tileset:"))
            {
                // Example: "tileset:Forest:3" splits into "" and "Forest:3", so the second part
                // carries the set name and chunk count.
                string[] lSequenceData = _sequenceString.Split(new[] { "tileset:" }, System.StringSplitOptions.None);

                if (lSequenceData.Length == 2)
                {
                    string lNextSetString = lSequenceData[1];

                    int lChunkLength;
                    string lNextSetName;

                    GetTilesetGenerationParametersFromSequenceString(lNextSetString, out lNextSetName, out lChunkLength);

                    string lRequestedTransitionSet = lNextSetName;

                    int _nextIndex;

                    // The target of the closing transition is taken from the following entry,
                    // wrapping to the first entry at the end of the sequence, since the sequence
                    // replays each time the queue empties. A following Random entry or unknown
                    // name names no set, and the transition leads back into this one.
                    if (_index + 1 < mLoadedOptions.mPredefinedSequence.Length)
                    {
                        _nextIndex = _index + 1;
                    }
                    else
                    {
                        _nextIndex = 0;
                    }

                    Tile lNextTile = mTileCatalog.TilesDictionary.Values.FirstOrDefault(_tile => _tile.name.Equals(mLoadedOptions.mPredefinedSequence[_nextIndex]));

                    if (lNextTile != null)
                    {
                        lRequestedTransitionSet = lNextTile.Set;
                    }
                    else if (mLoadedOptions.mPredefinedSequence[_nextIndex].ToLower().Contains("tileset:"))
                    {
                        string[] lNextSequenceData = mLoadedOptions.mPredefinedSequence[_nextIndex].Split(new[] { "tileset:" }, System.StringSplitOptions.None);

                        if (lNextSequenceData.Length == 2)
                        {
                            string lNextNextSetString = lNextSequenceData[1];

                            int lNextChunkLength;
                            string lNextNextSetName;

                            GetTilesetGenerationParametersFromSequenceString(lNextNextSetString, out lNextNextSetName, out lNextChunkLength);

                            if (!string.IsNullOrEmpty(lNextNextSetName))
                            {
                                lRequestedTransitionSet = lNextNextSetName;
                            }
                        }
                    }

                    // An unknown set name queues nothing for this entry. A known one becomes
                    // active, gets that many basic stretches and then a transition to the set
                    // worked out above.
                    if (!string.IsNullOrEmpty(lNextSetName) && mTileCatalog.sets.ContainsKey(lNextSetName))
                    {
                        activeTileSet = lNextSetName;

                        for (int i = 0; i < lChunkLength; i++)
                        {
                            GenerateBasicPath();
                        }

                        GenerateTilesetTransition(lRequestedTransitionSet);
                    }
                }
            }

            // Every entry, including a handled tileset command, is also looked up as an exact tile
            // name.
            Tile lTile = mTileCatalog.TilesDictionary.Values.FirstOrDefault(_tile => _tile.name.Equals(_sequenceString));

            if (lTile != null)
            {
                Instruction[] lSpawnInstructions = null;

                // A transition tile named directly gets a ChangeTilesetInstruction for the set of
                // the next entry's tile, or else for the set of the first entry's tile.
                if (lTile.type == Tile.TileType.Transition)
                {
                    string lNextTilesetName = null;

                    if (_index + 1 < mLoadedOptions.mPredefinedSequence.Length)
                    {
                        Tile lNextOptionsTile = mTileCatalog.TilesDictionary.Values.FirstOrDefault(_tile => _tile.name.Equals(mLoadedOptions.mPredefinedSequence[_index + 1]));

                        if (lNextOptionsTile != null)
                        {
                            lNextTilesetName = lNextOptionsTile.Set;
                        }
                    }

                    if (string.IsNullOrEmpty(lNextTilesetName))
                    {
                        Tile lFirstSequenceTile = mTileCatalog.TilesDictionary.Values.FirstOrDefault(_tile => _tile.name.Equals(mLoadedOptions.mPredefinedSequence[0]));

                        if (lFirstSequenceTile != null)
                        {
                            lNextTilesetName = lFirstSequenceTile.Set;
                        }
                    }

                    lSpawnInstructions = new Instruction[] { new ChangeTilesetInstruction(lNextTilesetName) };
                }

                EnqueueTile(lTile, lSpawnInstructions);

                // Later Random entries and basic stretches then draw from this tile's set.
                activeTileSet = lTile.Set;
            }
        }

        // The queue is empty here only if no entry produced a tile, since the queue is empty
        // whenever DesignPath is called.
        if (mPathQueue.Count == 0)
        {
            Debug.LogError("PathDesigner Unable to generate predefined sequence: No valid tiles located.");

            KeyValuePair<int, Tile>[] lValidBaseTiles = mTileCatalog.TilesDictionary.Where(_tile => !_tile.Value.Set.Equals(MenuSetName) && _tile.Value.type != Tile.TileType.Transition).ToArray();
            EnqueueTile(lValidBaseTiles[Random.Range(0, lValidBaseTiles.Length)].Value);
        }
    }

    /// <summary>
    /// Example: "Forest:3" gives Forest and 3, and "Forest" or "Forest:x" give Forest and a random
    /// 2 to 4 chunks. A string with more than one colon is taken whole as the name.
    /// </summary>
    private void GetTilesetGenerationParametersFromSequenceString(string iSequenceString, out string outTilesetName, out int outChunkLength)
    {
        string[] lSequenceCommands = iSequenceString.Split(new string[] { ":" }, System.StringSplitOptions.None);

        outChunkLength = 0;

        if (lSequenceCommands.Length == 2)
        {
            outTilesetName = lSequenceCommands[0];
            string lChunkLengthString = lSequenceCommands[1];

            int lChunkLength;
            if (int.TryParse(lChunkLengthString, out lChunkLength))
            {
                outChunkLength = lChunkLength;
            }
        }
        else
        {
            outTilesetName = iSequenceString;
        }

        // Zero, whether missing, unparsable or written as 0, is replaced by a random 2, 3 or 4; a
        // negative count is kept and leads to no chunks.
        if (outChunkLength == 0)
        {
            outChunkLength = Random.Range(2, 5);
        }
    }

    /// <summary>
    /// Two clean tiles: the first carries NoPickups and the second carries MileStonePickup. Raising
    /// totalMaileStones afterwards moves the next threshold up by 200.
    /// </summary>
    private void GenerateMileStone()
    {
        for (int i = 0; i < 2; i++)
        {
            Tile lTile = mTileCatalog.sets[activeTileSet].Random(Tile.TileType.Clean);

            if (lTile == null)
            {
                KeyValuePair<int, Tile>[] lTiles = mTileCatalog.TilesDictionary.Where(_pair => _pair.Value.Set.Equals(activeTileSet)).ToArray();
                lTile = lTiles[Random.Range(0, lTiles.Length)].Value;
            }

            Instruction[] lSpawnInstructions;

            if (i == 1)
            {
                lSpawnInstructions = new Instruction[] { new MileStonePickup() };
            }
            else
            {
                lSpawnInstructions = new Instruction[] { new NoPickups() };
            }

            EnqueueTile(lTile, lSpawnInstructions);
        }

        mActivePathStats.totalMaileStones++;
    }

    /// <summary>
    /// A null tile is logged and dropped without touching the stats or the queue.
    /// </summary>
    private void EnqueueTile(Tile iTile, Instruction[] iInstructions = null)
    {
        if (iTile == null)
        {
            Debug.LogError("Path Designer: Can't Enqueue null tile!");
            return;
        }

        mActivePathStats.RecordTile(iTile);

        mPathQueue.Enqueue(new DesignIdInstructions()
        {
            Id = iTile.Id,
            Instructions = iInstructions
        });
    }

    /// <summary>
    /// When the type has fewer than two tiles, the draw is returned as is and the last-id slot is
    /// left unchanged. Otherwise it redraws until the id differs from the last one of this type,
    /// then records it.
    /// </summary>
    private Tile GetRandomNonRepeatingTile(string iActiveTileSet, Tile.TileType iType)
    {
        Tile lTile = mTileCatalog.sets[iActiveTileSet].Random(iType);

        if (mTileCatalog.sets[iActiveTileSet][iType].Length < 2)
        {
            return lTile;
        }

        while (mLastSpawnedTileID[(int)iType] == lTile.Id)
        {
            lTile = mTileCatalog.sets[iActiveTileSet].Random(iType);
        }

        mLastSpawnedTileID[(int)iType] = lTile.Id;

        return lTile;
    }

    /// <summary>
    /// Used for tiles placed next to a transition tile and for the first tile of a Release session.
    /// </summary>
    private Tile GetRandomNonRepeatingTransitionValidTile(string iActiveTileSet, Tile.TileType iType)
    {
        // Same short-list shortcut as the basic picker: fewer than two tiles of the type returns
        // the first draw without recording it.
        Tile lTile = mTileCatalog.sets[iActiveTileSet].Random(iType);

        if (mTileCatalog.sets[iActiveTileSet][iType].Length < 2)
        {
            return lTile;
        }

        // Keeps redrawing while the tile repeats the last id or is flagged
        // shouldNotSpawnWithTransition. The last id may repeat when it is the only unflagged tile
        // of this type, and a flagged tile is taken when every tile of this type carries the flag.
        int lUnflaggedTiles = mTileCatalog.sets[iActiveTileSet][iType].Count(_tile => !_tile.shouldNotSpawnWithTransition);
        while ( (lUnflaggedTiles > 1 && mLastSpawnedTileID[(int)iType] == lTile.Id) || (lUnflaggedTiles > 0 && lTile.shouldNotSpawnWithTransition) )
        {
            lTile = mTileCatalog.sets[iActiveTileSet].Random(iType);
        }

        // Shares the last-id slot with GetRandomNonRepeatingTile, so both pickers avoid repeating
        // each other's last tile of a type.
        mLastSpawnedTileID[(int)iType] = lTile.Id;

        return lTile;
    }
}
