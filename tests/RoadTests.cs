/*
 * Tests the road at several levels: BezierCurve measuring and sampling by distance, Tile placing
 * its rail in the world, SessionPathStats counting set entries, the tile database loading sets
 * from JSON files, and PathDesigner and RoadBuilder producing the road. Each test instance points
 * the global Host.resourcesPath at its own new temp folder in the constructor, and Dispose puts
 * the old path back and deletes the folder. That way the files a test writes through WriteSet,
 * WriteTile and WriteFile are the only resources Database.Tiles.Initialize sees. The nested class
 * runs on the shared booted game instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

/// <summary>
/// The road: its rails and tiles, the tile database that loads the sets (from a temp resources
/// folder of small tiles); and the road the booted game lays in a run.
/// </summary>
public class RoadTests : IDisposable
{
    /// <summary>
    /// Name of the one valid set some tests need; it is used both in the file path and as the
    /// setName inside the set asset.
    /// </summary>
    private const string Forest = "ZR Forest";

    /// <summary>
    /// Captured when the instance is built, so Dispose can restore the global path that the
    /// constructor overwrites.
    /// </summary>
    private readonly string mOldResourcesPath = Host.resourcesPath;
    /// <summary>
    /// xUnit builds a new instance for every test, so a fresh GUID keeps tests from reading or
    /// deleting each other's folders.
    /// </summary>
    private readonly string mResourcesPath = Path.Combine(Path.GetTempPath(), "road-tests-" + Guid.NewGuid().ToString("N"));

    public RoadTests()
    {
        Host.resourcesPath = mResourcesPath;
    }

    public void Dispose()
    {
        Host.resourcesPath = mOldResourcesPath;
        // The folder exists only once a test has written a file. The delete is recursive because
        // tile prefabs sit in subfolders of their set.
        if (Directory.Exists(mResourcesPath))
        {
            Directory.Delete(mResourcesPath, true);
        }
    }

    [Fact]
    public void InvalidTilesAndSetsWithoutCleanTilesAreLeftOut()
    {
        // An options asset with nothing but its class, so default PathDesignerOptions are loaded.
        WriteFile("Environment/PathDesignerOptions.asset", "{\"class\": \"PathDesignerOptions\"}");
        WriteSet(Forest);
        WriteTile(Forest, "straight", "\"type\": \"Clean\", \"mainRail\": " + Line(0, 0, 1, 0));
        // A Turn tile with a main rail but no turn rail; the test expects the database to leave it
        // out.
        WriteTile(Forest, "turn_nowhere", "\"type\": \"Turn\", \"mainRail\": " + Line(0, 0, 1, 0));
        WriteSet("Bare");
        // This Turn tile has a left-turn rail branching at 0.5, so it is kept as a tile. Its set
        // "Bare" has no Clean tile, though, so the set is expected to be missing from the catalog,
        // while Forest, which has the Clean "straight", stays.
        WriteTile("Bare", "bare_turn", "\"type\": \"Turn\", \"mainRail\": " + Line(0, 0, 1, 0)
            + ", \"leftTurnIntersectionLength\": 0.5, \"turnLeftRail\": " + Line(0.5f, 0, 0.5f, 1));
        // Reads only what this test wrote into the temp folder.
        Database.Tiles.Initialize();

        Assert.DoesNotContain(Database.Tiles.mTiles.Values, _tile => _tile.name == "turn_nowhere");
        Assert.Contains(Database.Tiles.mTiles.Values, _tile => _tile.name == "bare_turn");
        Assert.False(Database.Tiles.catalog.sets.ContainsKey("Bare"));
        Assert.True(Database.Tiles.catalog.sets.ContainsKey(Forest));
    }

    [Fact]
    public void BezierCurveMeasuresDistancesAlongItself()
    {
        // Handles bunched at the start: parameter and distance differ, the point at a distance
        // does not.
        BezierCurve lLine = Curve(new Vector3(0, 0, 0), new Vector3(0.1f, 0, 0), new Vector3(0.2f, 0, 0), new Vector3(3, 0, 0));
        // Length is measured along the curve, so the bunched handles still give 3.
        Assert.Equal(3f, lLine.mLength, 3);
        // GetPoint takes a distance, so 1.5 lands at the midpoint of the 3-long line.
        AssertClose(new Vector3(1.5f, 0, 0), lLine.GetPoint(1.5f));
        // A distance past the end is expected to carry on along the end direction: 4 gives (4, 0,
        // 0).
        AssertClose(new Vector3(4f, 0, 0), lLine.GetPoint(4f));
        AssertClose(Vector3.right, lLine.GetDirection(2f));

        // A quarter circle of radius 1 then a straight of 2, turning from +X to +Z.
        const float Handle = 0.5523f;
        // Seven points make two cubic segments that share (1, 0, 1). 0.5523 is the usual handle
        // length for approximating a unit quarter circle with one cubic.
        BezierCurve lBend = Curve(new Vector3(0, 0, 0), new Vector3(Handle, 0, 0), new Vector3(1, 0, 1 - Handle), new Vector3(1, 0, 1),
            new Vector3(1, 0, 1.5f), new Vector3(1, 0, 2.5f), new Vector3(1, 0, 3));
        // Expected length is the quarter arc π/2 ≈ 1.571 plus the straight 2, about 3.571, checked
        // to two decimals.
        Assert.Equal(Mathf.PI / 2 + 2, lBend.mLength, 2);
        // Distance π/4 is halfway round the arc, 45° in: (sin 45°, 0, 1 − cos 45°) = (0.7071, 0,
        // 0.2929).
        AssertClose(new Vector3(0.7071f, 0, 0.2929f), lBend.GetPoint(Mathf.PI / 4));
        // Distance π/2 + 1 is one unit into the straight, where the direction is +Z.
        AssertClose(new Vector3(0, 0, 1), lBend.GetDirection(Mathf.PI / 2 + 1));
    }

    [Fact]
    public void TileCarriesItsRailsIntoTheWorld()
    {
        Tile lTile = new GameObject("tile").AddComponent<Tile>();
        lTile.mainRail = Curve(new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(2, 0, 0), new Vector3(3, 0, 0));
        lTile.InitializeTile();
        lTile.position = new Vector3(2, 0, 0);
        lTile.rotation = new Vector3(0, 90, 0);

        // In Unity, a 90° yaw turns +X into −Z. The rail point at distance 1, (1, 0, 0), becomes
        // (0, 0, −1), and adding the position (2, 0, 0) gives (2, 0, −1). The angle out is
        // expected to be the tile's 90°.
        AssertClose(new Vector3(2, 0, -1), lTile.TransformRail(lTile.mainRail, 1f, out float lAngle));
        Assert.Equal(90f, lAngle, 3);
        // The rail end (3, 0, 0) turns the same way into (0, 0, −3) and lands at (2, 0, −3). The
        // length stays the rail's 3 whatever the transform.
        AssertClose(new Vector3(2, 0, -3), lTile.GetTileEndPosition(out lAngle));
        Assert.Equal(3f, lTile.length, 3);
    }

    [Fact]
    public void EnteringASetCountsALoopAndRestartsItsDistance()
    {
        Tile lTile = new GameObject("tile").AddComponent<Tile>();
        lTile.mainRail = Curve(new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(2, 0, 0), new Vector3(3, 0, 0));
        lTile.InitializeTile();
        SessionPathStats lStats = new SessionPathStats();

        lStats.activeTileSet = "A";
        // Each record adds the tile's length of 3, giving 6 after two.
        lStats.RecordTile(lTile);
        lStats.RecordTile(lTile);
        Assert.Equal(6f, lStats.tilesetDistance, 3);
        // Going to B and back to A counts one entry into B and a second into A, and resets
        // tilesetDistance. Setting A again while A is active is expected not to count, so A ends
        // at 2, not 3.
        lStats.activeTileSet = "B";
        lStats.activeTileSet = "A";
        lStats.activeTileSet = "A";

        Assert.Equal(0f, lStats.tilesetDistance);
        // The total keeps the 6 across set changes.
        Assert.Equal(6f, lStats.totalDistance, 3);
        Assert.Equal(2, lStats.GetSetLoopCount("A"));
        Assert.Equal(1, lStats.GetSetLoopCount("B"));
        // A set never entered reads 0 rather than failing.
        Assert.Equal(0, lStats.GetSetLoopCount("C"));
    }

    [Fact]
    public void ARunStartsAgainOnTheOnlyCleanTileFitForATransition()
    {
        WriteSet(Forest);
        WriteTile(Forest, "open", "\"type\": \"Clean\", \"mainRail\": " + Line(0, 0, 1, 0));
        // Identical to "open" except for the flag, so "open" is the only tile fit to start after a
        // transition.
        WriteTile(Forest, "flagged", "\"type\": \"Clean\", \"shouldNotSpawnWithTransition\": true, \"mainRail\": " + Line(0, 0, 1, 0));
        WriteFile("Environment/PathDesignerOptions.asset", "{\"class\": \"PathDesignerOptions\"}");
        Database.Tiles.Initialize();
        PathDesigner lDesigner = new PathDesigner(Database.Tiles.catalog);

        // The game keeps one designer: the second run's first tile is the first run's again.
        Task lRuns = Task.Run(() =>
        {
            // Runs on a worker thread, so a second session that never produces its first tile
            // fails after the 10 s wait instead of hanging the test run.
            lDesigner.InitializeSession(new SessionConfig(new CastleManager.CastleEffects()), new SessionStats(1, 0));
            lDesigner.Shutdown();
            lDesigner.InitializeSession(new SessionConfig(new CastleManager.CastleEffects()), new SessionStats(1, 0));
        });
        Assert.True(lRuns.Wait(TimeSpan.FromSeconds(10)), "the second run's first tile is never drawn");
        // The first instruction names its tile by Id, and the database resolves that Id to check
        // the tile's name.
        Assert.Equal("open", Database.Tiles.GetTile(lDesigner.GetNextDesignInstruction().Id).name);
    }

    [Fact]
    public void ADebugSequenceOfASetBeforeARandomEntryTransitionsBackIntoThatSet()
    {
        // Debug mode with the sequence generator on. The predefined sequence asks for a Forest
        // entry and then Random, so the designer must move from the forced Forest stretch into a
        // random entry.
        WriteFile("Environment/PathDesignerOptions.asset", "{\"class\": \"PathDesignerOptions\", \"mMode\": \"Debug\", \"mEnableSequenceGenerator\": true, "
            + "\"mPredefinedSequence\": [\"tileset:" + Forest + ":1\", \"Random\"]}");
        WriteSet(Forest);
        WriteTile(Forest, "straight", "\"type\": \"Clean\", \"mainRail\": " + Line(0, 0, 1, 0));
        Database.Tiles.Initialize();
        PathDesigner lDesigner = new PathDesigner(Database.Tiles.catalog);
        lDesigner.InitializeSession(new SessionConfig(new CastleManager.CastleEffects()), new SessionStats(1, 0));

        ChangeTilesetInstruction lTransition = null;
        // Draws at most 30 instructions until one carries a ChangeTilesetInstruction; a null
        // Instructions array counts as none.
        for (int i = 0; i < 30 && lTransition == null; i++)
        {
            Instruction[] lInstructions = lDesigner.GetNextDesignInstruction().Instructions;
            lTransition = lInstructions == null ? null : lInstructions.OfType<ChangeTilesetInstruction>().FirstOrDefault();
        }
        // Forest is the only set, so the transition is expected to lead back into it.
        Assert.Equal(Forest, lTransition.TilesetName);
    }

    /// <summary>
    /// Shares the booted game of BootedGame.Collection; xUnit runs the classes of one collection
    /// one after another.
    /// </summary>
    [Collection(BootedGame.Collection)]
    public class OnTheBootedGame
    {
        [Fact]
        public void TilesLeftBehindAreLaidAgainAheadAndATransitionLeadsIntoTheSetItNames()
        {
            RoadRunner lRunner = BootedGame.StartRun();
            // Auto-turn keeps the runner alive through turns, so the run goes on long enough for
            // tiles to come round again.
            lRunner.mAutoTurn = true;
            RoadBuilder lRoad = CommonObjects.pathController;
            Dictionary<Tile, int> lFirstLaidAt = new Dictionary<Tile, int>();
            bool lLaidAgain = false;
            int lLaid = 0;
            string lNamed = null;
            BootedGame.PlayUntil(() =>
            {
                // Each poll drains every tile the builder can give from lLaid onward. lLaid keeps
                // its value across polls, so each index is read only once.
                for (; lRoad.GetTile(lLaid, out BezierCurve lRail, out Tile lTile) == RoadBuilder.TileRequestResult.Success; lLaid++)
                {
                    // A turn tile comes twice in a row, the second time for the exit taken.
                    lLaidAgain |= lFirstLaidAt.TryGetValue(lTile, out int lFirst) && lLaid > lFirst + 1;
                    // TryAdd keeps the first index when the same tile object comes back.
                    lFirstLaidAt.TryAdd(lTile, lLaid);
                }
                // Keeps the first non-empty pending set name and never replaces it.
                lNamed = lNamed ?? (string.IsNullOrEmpty(lRoad.nextPendingTileset) ? null : lRoad.nextPendingTileset);
                return lLaidAgain && lRoad.activeTileset == lNamed;
            }, 150f, "a tile laid again and the set a transition names");
            // By the end, index 0 is expected to be released rather than still held.
            Assert.Equal(RoadBuilder.TileRequestResult.TileAlreadyReleased, lRoad.GetTile(0, out BezierCurve lFirstRail, out Tile lFirstTile));
            BootedGame.EndRun();
        }
    }

    private void WriteSet(string iSetName)
    {
        // Set assets live at Environment/Tile Sets/<set>.asset and name themselves through
        // setName.
        WriteFile("Environment/Tile Sets/" + iSetName + ".asset", "{\"class\": \"SetData\", \"setName\": \"" + iSetName + "\"}");
    }

    private void WriteTile(string iSetName, string iName, string iTileFields)
    {
        // Tile prefabs go under Tiles Prefabs in the set's folder, as one Tile component.
        // iTileFields is spliced in as raw JSON, so callers supply their own quotes and commas.
        WriteFile("Environment/Tile Sets/" + iSetName + "/Tiles Prefabs/" + iName + ".prefab",
            "{\"components\": [{\"class\": \"Tile\", " + iTileFields + "}]}");
    }

    private void WriteFile(string iPath, string iText)
    {
        string lPath = Path.Combine(mResourcesPath, iPath);
        // Creates nested folders on demand, so files can be written in any order.
        Directory.CreateDirectory(Path.GetDirectoryName(lPath));
        File.WriteAllText(lPath, iText);
    }

    /// <summary>
    /// A straight rail on the ground from (x0, z0) to (x1, z1), as prefab JSON.
    /// </summary>
    private static string Line(float iX0, float iZ0, float iX1, float iZ1)
    {
        // Four evenly spaced points at i/3 of the way: Line(0, 0, 1, 0) gives x = 0, 0.333…,
        // 0.667…, 1, all with z 0. The invariant culture keeps a decimal point on any locale, and
        // doubled braces are literal braces in the format.
        IEnumerable<string> lPoints = Enumerable.Range(0, 4).Select(i => string.Format(System.Globalization.CultureInfo.InvariantCulture,
            "{{\"x\": {0}, \"y\": 0, \"z\": {1}}}", iX0 + (iX1 - iX0) * i / 3f, iZ0 + (iZ1 - iZ0) * i / 3f));
        return "{\"mPoints\": [" + string.Join(", ", lPoints) + "]}";
    }

    private static BezierCurve Curve(params Vector3[] iPoints)
    {
        // Initialize has to follow setting mPoints, since callers read mLength and sample by
        // distance straight away.
        BezierCurve lCurve = new BezierCurve { mPoints = iPoints };
        lCurve.Initialize();
        return lCurve;
    }

    private static void AssertClose(Vector3 iExpected, Vector3 iActual)
    {
        // Compares the length of the difference vector, so the 0.001 tolerance applies to all axes
        // together.
        Assert.True((iExpected - iActual).magnitude < 0.001f, "expected " + iExpected + ", got " + iActual);
    }
}
