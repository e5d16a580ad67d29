using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

/// <summary>
/// The road: tile prefabs and set data in a temp resources folder, loaded by the tile database,
/// laid by the road builder from the path designer's predefined sequence (its debug mode). The
/// runner is a bare RoadRunner whose place on the road the test sets. Rails are one unit long, so
/// the pickup designer never has coins to lay.
/// </summary>
public class RoadTests : IDisposable
{
    private const string Forest = "ZR Forest";

    private readonly string mOldResourcesPath = Host.resourcesPath;
    private readonly string mResourcesPath = Path.Combine(Path.GetTempPath(), "road-tests-" + Guid.NewGuid().ToString("N"));
    private readonly RoadRunner mRunner = (RoadRunner)RuntimeHelpers.GetUninitializedObject(typeof(RoadRunner));
    private readonly List<Tile> mHandedBack = new List<Tile>();

    public RoadTests()
    {
        Host.resourcesPath = mResourcesPath;
        WriteSet(Forest);
        WriteTile(Forest, "straight", "\"type\": \"Clean\", \"mainRail\": " + Line(0, 0, 1, 0));
        WriteTile(Forest, "turn_lr", "\"type\": \"Turn\", \"mainRail\": " + Line(0, 0, 1, 0)
            + ", \"leftTurnIntersectionLength\": 0.5, \"turnLeftRail\": " + Line(0.5f, 0, 0.5f, 1)
            + ", \"rightTurnIntersectionLength\": 0.75, \"turnRightRail\": " + Line(0.75f, 0, 0.75f, -1));
        WriteTile(Forest, "turn_l", "\"type\": \"Turn\", \"mainRail\": " + Line(0, 0, 1, 0)
            + ", \"leftTurnIntersectionLength\": 0.5, \"turnLeftRail\": " + Line(0.5f, 0, 0.5f, 1));
    }

    public void Dispose()
    {
        Host.resourcesPath = mOldResourcesPath;
        Directory.Delete(mResourcesPath, true);
    }

    [Fact]
    public void TileRequestsAnswerByRailIndex()
    {
        RoadBuilder lBuilder = CreateBuilder("straight", "straight", "straight", "turn_lr");
        lBuilder.InitializePath(null);

        Assert.Equal(RoadBuilder.TileRequestResult.Success, lBuilder.GetTile(0, out BezierCurve lRail, out Tile lTile));
        Assert.Same(lTile.mainRail, lRail);
        AssertClose(Vector3.zero, lTile.position);
        Assert.Equal(RoadBuilder.TileRequestResult.Success, lBuilder.GetTile(3, out lRail, out lTile));
        Assert.Equal(Tile.TileType.Turn, lTile.type);
        AssertClose(new Vector3(3, 0, 0), lTile.position);

        // Past the turn nothing is laid until the runner takes it; before the road, nothing is.
        Assert.Equal(RoadBuilder.TileRequestResult.TurnPendingBlock, lBuilder.GetTile(4, out lRail, out lTile));
        Assert.Null(lTile);
        Assert.Equal(RoadBuilder.TileRequestResult.TileNotAvalible, lBuilder.GetTile(-1, out lRail, out lTile));
    }

    [Fact]
    public void RoadEndsWhereTheBuilderHasNotBuiltYet()
    {
        RoadBuilder lBuilder = CreateBuilder("straight");
        lBuilder.InitializePath(null);

        int lIndex = 0;
        RoadBuilder.TileRequestResult lResult;
        while ((lResult = lBuilder.GetTile(lIndex, out BezierCurve lRail, out Tile lTile)) == RoadBuilder.TileRequestResult.Success)
        {
            lIndex++;
        }

        Assert.True(lIndex > 1);
        Assert.Equal(RoadBuilder.TileRequestResult.TileNotAvalible, lResult);
    }

    [Fact]
    public void TurnIsOfferedOnTheTurnTileWithTheExitsItHas()
    {
        RoadBuilder lBuilder = CreateBuilder("straight", "turn_lr", "straight", "turn_l");
        lBuilder.InitializePath(null);

        MoveRunner(0);
        Assert.False(lBuilder.turnPending);
        Assert.False(lBuilder.leftTurnAvalible);
        Assert.Equal(RoadBuilder.TileRequestResult.TileNotAvalible, lBuilder.GetTurnTile(RoadBuilder.RailTurn.None, out BezierCurve lRail, out Tile lTile));

        MoveRunner(1);
        Assert.True(lBuilder.turnPending);
        Assert.True(lBuilder.leftTurnAvalible);
        Assert.True(lBuilder.rightTurnAvalible);
        AssertClose(new Vector3(1.5f, 0, 0), lBuilder.leftTurnPosition);
        AssertClose(new Vector3(1.75f, 0, 0), lBuilder.rightTurnPosition);

        // The exit taken is the next rail, and the road goes on from its end, heading +Z.
        Assert.Equal(RoadBuilder.TileRequestResult.Success, lBuilder.GetTurnTile(RoadBuilder.RailTurn.Left, out lRail, out lTile));
        Assert.Same(lTile.turnLeftRail, lRail);
        Assert.False(lBuilder.turnPending);
        Assert.Equal(RoadBuilder.TileRequestResult.Success, lBuilder.GetTile(2, out BezierCurve lExit, out Tile lTurnTile));
        Assert.Same(lRail, lExit);
        Assert.Same(lTile, lTurnTile);

        MoveRunner(2);
        lBuilder.Update(0f);
        Assert.Equal(RoadBuilder.TileRequestResult.Success, lBuilder.GetTile(3, out lRail, out lTile));
        AssertClose(new Vector3(1.5f, 0, 1), lTile.position);
        Assert.Equal(270f, lTile.rotation.y, 3);

        // The next turn has only a left exit, at (0.5, 0, 0) of the tile at (1.5, 0, 2) heading +Z.
        MoveRunner(4);
        Assert.True(lBuilder.leftTurnAvalible);
        Assert.False(lBuilder.rightTurnAvalible);
        AssertClose(new Vector3(1.5f, 0, 2.5f), lBuilder.leftTurnPosition);
        Assert.Equal(RoadBuilder.TileRequestResult.TileNotAvalible, lBuilder.GetTurnTile(RoadBuilder.RailTurn.Right, out lRail, out lTile));
        Assert.Equal(RoadBuilder.TileRequestResult.Success, lBuilder.GetTurnTile(RoadBuilder.RailTurn.Any, out lRail, out lTile));
        Assert.Same(lTile.turnLeftRail, lRail);
    }

    [Fact]
    public void TilesLeftBehindAreReleasedAndReused()
    {
        RoadBuilder lBuilder = CreateBuilder("straight");
        Tile lMenuTile = TilePool.GetTile(0);
        lMenuTile.isMenuEnviroment = true;
        lBuilder.InitializePath(lMenuTile);
        lBuilder.GetTile(1, out BezierCurve lRail, out Tile lSecondTile);

        MoveRunner(10);
        lBuilder.Update(0f);

        Assert.Equal(RoadBuilder.TileRequestResult.TileAlreadyReleased, lBuilder.GetTile(6, out lRail, out Tile lTile));
        Assert.Equal(RoadBuilder.TileRequestResult.Success, lBuilder.GetTile(7, out lRail, out lTile));
        Assert.Same(lTile, lBuilder.GetOldestAvalibeTile(out int lOldestIndex, out BezierCurve lOldestRail));
        Assert.Equal(7, lOldestIndex);

        // The menu environment's tile goes to its handler; the others back to the pool, which
        // hands them out again for the road laid ahead.
        Assert.Equal(new[] { lMenuTile }, mHandedBack);
        Assert.True(lSecondTile.active);
        Assert.Contains(Enumerable.Range(11, 16), _index => lBuilder.GetTile(_index, out lRail, out lTile) == RoadBuilder.TileRequestResult.Success && lTile == lSecondTile);
    }

    [Fact]
    public void TransitionNamesTheNextSetAndTheActiveSetFollowsTheRunner()
    {
        WriteSet("ZR Castle");
        WriteTile("ZR Castle", "castle_straight", "\"mainRail\": " + Line(0, 0, 1, 0));
        WriteTile(Forest, "gate", "\"type\": \"Transition\", \"mainRail\": " + Line(0, 0, 1, 0));
        RoadBuilder lBuilder = CreateBuilder("straight", "gate", "castle_straight");
        lBuilder.InitializePath(null);

        Assert.Equal("ZR Castle", lBuilder.nextPendingTileset);

        MoveRunner(2);
        lBuilder.Update(0f);
        Assert.Equal("ZR Castle", lBuilder.activeTileset);
        MoveRunner(3);
        lBuilder.Update(0f);
        Assert.Equal(Forest, lBuilder.activeTileset);
    }

    [Fact]
    public void CatalogAnswersAMissingTypeWithNullOrEmpty()
    {
        CreateBuilder("straight");
        TileCatalog.SetCollection lSet = Database.Tiles.catalog.sets[Forest];

        Assert.Null(lSet.Random(Tile.TileType.Transition));
        Assert.Empty(lSet[Tile.TileType.Transition]);
        Assert.Equal(Tile.TileType.Turn, lSet.Random(Tile.TileType.Turn).type);
        Assert.Equal(new[] { "straight" }, lSet[Tile.TileType.Clean].Select(_tile => _tile.name));
    }

    [Fact]
    public void InvalidTilesAndSetsWithoutCleanTilesAreLeftOut()
    {
        WriteTile(Forest, "turn_nowhere", "\"type\": \"Turn\", \"mainRail\": " + Line(0, 0, 1, 0));
        WriteSet("Bare");
        WriteTile("Bare", "bare_turn", "\"type\": \"Turn\", \"mainRail\": " + Line(0, 0, 1, 0)
            + ", \"leftTurnIntersectionLength\": 0.5, \"turnLeftRail\": " + Line(0.5f, 0, 0.5f, 1));
        CreateBuilder("straight");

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
        Assert.Equal(3f, lLine.mLength, 3);
        AssertClose(new Vector3(1.5f, 0, 0), lLine.GetPoint(1.5f));
        AssertClose(new Vector3(4f, 0, 0), lLine.GetPoint(4f));
        AssertClose(Vector3.right, lLine.GetDirection(2f));

        // A quarter circle of radius 1 then a straight of 2, turning from +X to +Z.
        const float Handle = 0.5523f;
        BezierCurve lBend = Curve(new Vector3(0, 0, 0), new Vector3(Handle, 0, 0), new Vector3(1, 0, 1 - Handle), new Vector3(1, 0, 1),
            new Vector3(1, 0, 1.5f), new Vector3(1, 0, 2.5f), new Vector3(1, 0, 3));
        Assert.Equal(Mathf.PI / 2 + 2, lBend.mLength, 2);
        AssertClose(new Vector3(0.7071f, 0, 0.2929f), lBend.GetPoint(Mathf.PI / 4));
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

        AssertClose(new Vector3(2, 0, -1), lTile.TransformRail(lTile.mainRail, 1f, out float lAngle));
        Assert.Equal(90f, lAngle, 3);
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
        lStats.RecordTile(lTile);
        lStats.RecordTile(lTile);
        Assert.Equal(6f, lStats.tilesetDistance, 3);
        lStats.activeTileSet = "B";
        lStats.activeTileSet = "A";
        lStats.activeTileSet = "A";

        Assert.Equal(0f, lStats.tilesetDistance);
        Assert.Equal(6f, lStats.totalDistance, 3);
        Assert.Equal(2, lStats.GetSetLoopCount("A"));
        Assert.Equal(1, lStats.GetSetLoopCount("B"));
        Assert.Equal(0, lStats.GetSetLoopCount("C"));
    }

    private RoadBuilder CreateBuilder(params string[] iSequence)
    {
        WriteFile("Environment/PathDesignerOptions.asset", "{\"class\": \"PathDesignerOptions\", \"mMode\": \"Debug\", \"mEnableSequenceGenerator\": true, \"mPredefinedSequence\": ["
            + string.Join(", ", iSequence.Select(_name => "\"" + _name + "\"")) + "]}");

        Database.Tiles.Initialize();
        TilePool.Initialize();

        PathDesigner lDesigner = new PathDesigner(Database.Tiles.catalog);
        lDesigner.InitializeSession(new SessionConfig(new CastleManager.CastleEffects()), new SessionStats(1, 0));

        return new RoadBuilder(mRunner, mHandedBack.Add, lDesigner);
    }

    /// <summary>
    /// Puts the runner iLength along rail iIndex, as its own movement does.
    /// </summary>
    private void MoveRunner(int iIndex, float iLength = 0f)
    {
        typeof(RoadRunner).GetField("mActiveTileIndex", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(mRunner, iIndex);
        typeof(RoadRunner).GetField("mActiveTileLength", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(mRunner, iLength);
    }

    private void WriteSet(string iSetName)
    {
        WriteFile("Environment/Tile Sets/" + iSetName + ".asset", "{\"class\": \"SetData\", \"setName\": \"" + iSetName + "\"}");
    }

    private void WriteTile(string iSetName, string iName, string iTileFields)
    {
        WriteFile("Environment/Tile Sets/" + iSetName + "/Tiles Prefabs/" + iName + ".prefab",
            "{\"components\": [{\"class\": \"Tile\", " + iTileFields + "}]}");
    }

    private void WriteFile(string iPath, string iText)
    {
        string lPath = Path.Combine(mResourcesPath, iPath);
        Directory.CreateDirectory(Path.GetDirectoryName(lPath));
        File.WriteAllText(lPath, iText);
    }

    /// <summary>
    /// A straight rail on the ground from (x0, z0) to (x1, z1), as prefab JSON.
    /// </summary>
    private static string Line(float iX0, float iZ0, float iX1, float iZ1)
    {
        IEnumerable<string> lPoints = Enumerable.Range(0, 4).Select(i => string.Format(System.Globalization.CultureInfo.InvariantCulture,
            "{{\"x\": {0}, \"y\": 0, \"z\": {1}}}", iX0 + (iX1 - iX0) * i / 3f, iZ0 + (iZ1 - iZ0) * i / 3f));
        return "{\"mPoints\": [" + string.Join(", ", lPoints) + "]}";
    }

    private static BezierCurve Curve(params Vector3[] iPoints)
    {
        BezierCurve lCurve = new BezierCurve { mPoints = iPoints };
        lCurve.Initialize();
        return lCurve;
    }

    private static void AssertClose(Vector3 iExpected, Vector3 iActual)
    {
        Assert.True((iExpected - iActual).magnitude < 0.001f, "expected " + iExpected + ", got " + iActual);
    }
}
