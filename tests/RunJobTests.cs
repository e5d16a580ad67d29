using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// Issue 7, a run played. The job tests play a development build through the host: its profile
/// editor puts the new profile past the controls tutorial (issue 9's), as a tester would, so each
/// run is a normal one. The rule tests run the game's own classes on small roads and profiles.
/// </summary>
public class RunJobTests : IDisposable
{
    private static readonly string[] ForestObstacles = { "Fallen Log", "Side Log", "Rock", "Face Rock", "Thorns", "Swing Log" };

    // The debug controls are IMGUI buttons at fixed places of the 720 x 1280 screen.
    private const string AutoTurnButton = "click 110 1215";
    private const string UnKillableButton = "click 110 1100";
    private const string CameraPresetButton = "click 160 840";
    private const string ResumeButton = "click 620 55";

    private readonly string mResources = Path.Combine(Path.GetTempPath(), "RunJobTests-" + Guid.NewGuid().ToString("N"));
    private readonly string mPreviousResources = Host.resourcesPath;
    private readonly List<GameObject> mCreated = new List<GameObject>();

    public void Dispose()
    {
        foreach (GameObject lObject in mCreated)
        {
            GameObject.Destroy(lObject);
        }
        Host.Frame(1f / 60f);
        Host.resourcesPath = mPreviousResources;
        if (Directory.Exists(mResources))
        {
            Directory.Delete(mResources, true);
        }
    }

    // ==== Jobs, played =========================================================================

    [Fact]
    public void ARunFromTheMenuRunsTheForestRoad()
    {
        using (GameDriver lGame = StartRun())
        {
            lGame.Send("wait 5");
            List<string> lLook = lGame.Look();

            // The camera has come down from the menu onto the road; the first chunk's second tile
            // carries obstacles of the starting set.
            Assert.Contains("camera \"Run Gui\" depth 1", lLook);
            Assert.Contains(lLook, _line => ForestObstacles.Any(_name => _line.StartsWith("  collider " + _name + " at")));
            int lDistance = Distance(lLook);
            Assert.True(lDistance > 10, "distance " + lDistance);

            lGame.Send("wait 1");
            Assert.True(Distance(lGame.Look()) > lDistance);
            AssertNoErrors(lGame);
        }
    }

    [Fact]
    public void SwipeUpJumpsAndTiltSideSteps()
    {
        using (GameDriver lGame = StartRun())
        {
            lGame.Send("wait 5.5");
            List<string> lBefore = lGame.Look();
            lGame.Send("tilt 1");
            lGame.Send("wait 0.2");
            List<string> lTilted = lGame.Look();
            lGame.Send("tilt -1");
            lGame.Send("wait 0.2");

            // The camera follows the runner's side-step, so the road's obstacles move across the
            // screen, all one way, then all back the other way.
            Assert.All(Shifts(lBefore, lTilted), _shift => Assert.True(_shift > 10f, "shift " + _shift));
            Assert.All(Shifts(lTilted, lGame.Look()), _shift => Assert.True(_shift < -10f, "shift " + _shift));

            lGame.Send("swipe up");
            lGame.Send("wait 0.2");
            Assert.True(Center(lGame.Look(), "Runner Rigidbody").y > Center(lBefore, "Runner Rigidbody").y + 40f);
            lGame.Send("tilt 0");
        }
    }

    [Fact]
    public void CoinsPickedUpInARunGoIntoTheProfile()
    {
        using (GameDriver lGame = StartRun())
        {
            lGame.Send("wait 1");
            DebugControls(lGame, AutoTurnButton, UnKillableButton);
            lGame.Send("wait 40");
            Assert.True(Coins(lGame.Look()) > 0);

            // Killable again, the runner falls; the run ends when the resurrection is let go.
            DebugControls(lGame, UnKillableButton);
            int lCoins = WaitFor(lGame, "Resurrection Gui", 60, Coins);
            WaitFor(lGame, "End Game Window", 20);

            Assert.Equal(lCoins, lGame.SavedProfile().coins);
        }
    }

    [Fact]
    public void ARunnerLeftAloneIsKnockedOutAndHandedToTheResurrectionScreen()
    {
        using (GameDriver lGame = StartRun())
        {
            WaitFor(lGame, "Resurrection Gui", 40);
            AssertNoErrors(lGame);
        }
    }

    [Fact]
    public void ThreeTapsOnTheMonsterButtonSpendACharge()
    {
        using (GameDriver lGame = StartRun())
        {
            lGame.Send("wait 6");
            Rect lRunner = Box(lGame.Look(), "Runner Rigidbody");
            for (int i = 0; i < 3; i++)
            {
                lGame.Tap("Gui Monster Button Charges");
            }
            lGame.Send("wait 0.1");

            // The monster's body is 1.7 times the runner's; ten seconds on it is the runner again.
            Assert.InRange(Box(lGame.Look(), "Runner Rigidbody").height / lRunner.height, 1.6f, 1.8f);
            lGame.Send("wait 10.1");
            Assert.InRange(Box(lGame.Look(), "Runner Rigidbody").height / lRunner.height, 0.9f, 1.1f);

            WaitFor(lGame, "End Game Window", 60);
            Assert.Equal(MonsterComponent.MaxCharges - 1, lGame.SavedProfile().monsterCharges);
        }
    }

    [Fact]
    public void TheRunScreenCountsTheDistanceNoticesAndPausesAfterALongFrame()
    {
        using (GameDriver lGame = StartRun())
        {
            lGame.Send("wait 1");
            DebugControls(lGame, AutoTurnButton, UnKillableButton);

            bool lNoticed = false;
            for (int i = 0; i < 120 && !lNoticed; i++)
            {
                lGame.Send("wait 1");
                // The notice counts up to its distance under the stats, not in their corner.
                lNoticed = lGame.Look().Any(_line => _line.StartsWith("  text \"500m\" at 4"));
            }
            Assert.True(lNoticed, "no 500m notice");

            // A frame of under two seconds is a hitch; one of two seconds or more means the game
            // was away, and the run pauses itself.
            lGame.Send("stall 1.9");
            Assert.Contains("camera \"Run Gui\" depth 1", lGame.Look());
            lGame.Send("stall 2.5");
            List<string> lLook = lGame.Look();
            Assert.Contains("camera \"Pause Gui\" depth 1", lLook);
            Assert.Contains(lLook, _line => _line.StartsWith("  text \"PAUSED\""));
        }
    }

    [Fact]
    public void DebugControlsAreKeptForTheNextRun()
    {
        using (GameDriver lGame = StartRun())
        {
            lGame.Send("wait 1");
            lGame.Tap("Gui Stats Indicator Pause Button");
            lGame.Send("wait 0.5");
            lGame.Tap("Button_Debug_Inactive");
            lGame.Send("wait 0.1");
            Assert.Contains("AutoTurn:\nFalse\"", Gui(lGame.Look()));

            lGame.Send(AutoTurnButton);
            lGame.Send(CameraPresetButton);
            lGame.Send("wait 0.1");
            string lGui = Gui(lGame.Look());
            Assert.Contains("AutoTurn:\nTrue\"", lGui);
            Assert.Contains("UnKillable:\nFalse\"", lGui);
            Assert.Contains("Camera Preset:\nRun Camera Preset\"", lGui);
            Assert.Contains("\"Debug Gui Autoturn\": 1", File.ReadAllText(Path.Combine(lGame.dataPath, "PlayerPrefs.json")));

            lGame.Send(ResumeButton);
            lGame.Send("wait 0.5");
            Assert.Contains("camera \"Run Gui\" depth 1", lGame.Look());

            // The game started again on the same data (this one left as it is): its runner turns
            // by itself.
            using (GameDriver lNext = new GameDriver(lGame.dataPath, "--development"))
            {
                lNext.Send("wait 3");
                lNext.Tap("Button_StartRun_Inactive");
                lNext.Send("wait 1");
                lNext.Tap("Gui Stats Indicator Pause Button");
                lNext.Send("wait 0.5");
                lNext.Tap("Button_Debug_Inactive");
                lNext.Send("wait 0.1");
                Assert.Contains("AutoTurn:\nTrue\"", Gui(lNext.Look()));
            }
        }
    }

    // ==== Rules ===============================================================================

    [Fact]
    public void AJumpArcEndsInABoostOnlyOfALevelTheCastleHasBuilt()
    {
        Tile lClean = MakeTile(Tile.TileType.Clean);
        Tile lJump = MakeTile(Tile.TileType.Obsticle);
        lJump.obstacleStartPoint = 3f;
        lJump.obstacleConfiguration = new[] { Tile.ObstacleConfiguration.Jump, Tile.ObstacleConfiguration.Jump, Tile.ObstacleConfiguration.Jump };

        // A castle of multiplier 3 has built no score boost: none comes; with its level, one does.
        PickUpDesigner lNoBoost = Designer(new CastleManager.CastleEffects { multiplier = 3 });
        PickUpDesigner lScoreBoost = Designer(new CastleManager.CastleEffects { scoreBoostLevel = 1 });
        // A boost comes at most once in ten seconds.
        for (int i = 0; i < 32; i++)
        {
            Host.Frame(1f / 3f);
        }

        PickupSpawn[] lArc = Arc(lNoBoost, lClean, lJump);
        Assert.Equal(PickUp.Type.Coin, lArc.Last().type);
        Assert.Equal(PickUp.Type.ScoreBoost, Arc(lScoreBoost, lClean, lJump).Last().type);

        // The arc's coins keep their small jitter along the road; it fades out towards the reward.
        Assert.True(lArc.Length > 10);
        Assert.All(lArc, _spawn => Assert.InRange(_spawn.xOffset, -0.035f, 0.035f));
        Assert.Equal(0f, lArc[lArc.Length - 2].xOffset);
    }

    [Fact]
    public void BoostsEndWithTheRun()
    {
        if (GameObject.Find("Run Camera") == null)
        {
            mCreated.Add(new GameObject("Run Camera"));
        }
        PickUpManager lManager = new PickUpManager(BareRunner());
        mCreated.Add((GameObject)GetField(lManager, "mPickUpRoot"));
        lManager.InitializeSession(null, new SessionStats(1, 0));

        lManager.Spawn(new PickupSpawn(PickUp.Type.ScoreBoost, PickupSpawn.Lane.Middle, 0f, 0.3f, 0f), new Vector3(0f, 0.3f, 0f));
        lManager.Spawn(new PickupSpawn(PickUp.Type.CoinEnchanter, PickupSpawn.Lane.Middle, 0f, 0.3f, 0f), new Vector3(0f, 0.3f, 0f));
        for (int i = 0; i < 10; i++)
        {
            lManager.Update(0.02f);
        }
        Assert.True(lManager.scoreBoostEnabled);
        Assert.True(lManager.coinEnchanterEnabled);

        // The next run starts without them.
        lManager.InitializeSession(null, new SessionStats(1, 0));
        Assert.False(lManager.scoreBoostEnabled);
        Assert.False(lManager.coinEnchanterEnabled);
        Assert.False(lManager.magnetBoostEnabled);
    }

    [Fact]
    public void ATurnIsTakenOnlyNearItsExitAndElsewhereASwipeBumps()
    {
        Host.resourcesPath = mResources;
        WriteFile("Environment/PathDesignerOptions.asset", "{\"class\": \"PathDesignerOptions\", \"mMode\": \"Debug\", \"mEnableSequenceGenerator\": true, \"mPredefinedSequence\": [\"straight\", \"turn_l\"]}");
        WriteFile("Environment/Tile Sets/ZR Forest.asset", "{\"class\": \"SetData\", \"setName\": \"ZR Forest\"}");
        WriteFile("Environment/Tile Sets/ZR Forest/Tiles Prefabs/straight.prefab", "{\"components\": [{\"class\": \"Tile\", \"type\": \"Clean\", \"mainRail\": " + Line(0, 0, 10, 0) + "}]}");
        WriteFile("Environment/Tile Sets/ZR Forest/Tiles Prefabs/turn_l.prefab", "{\"components\": [{\"class\": \"Tile\", \"type\": \"Turn\", \"mainRail\": " + Line(0, 0, 10, 0)
            + ", \"leftTurnIntersectionLength\": 8, \"turnLeftRail\": " + Line(8, 0, 8, 5) + "}]}");
        Database.Tiles.Initialize();
        TilePool.Initialize();
        PathDesigner lDesigner = new PathDesigner(Database.Tiles.catalog);
        lDesigner.InitializeSession(new SessionConfig(new CastleManager.CastleEffects()), new SessionStats(1, 0));

        RoadRunner lRunner = BareRunner();
        lRunner.mPathController = new RoadBuilder(lRunner, _tile => { }, lDesigner);
        lRunner.mPathController.InitializePath(null);
        SetField(lRunner, "mActiveTileIndex", 1);

        // Five units before the left exit (at 18, 0, 0) is too far: the runner bumps leftwards.
        SetField(lRunner, "mRailPosition", new Vector3(13f, 0f, 0f));
        lRunner.ProcessMovementActionInput(InputProcessor.InterpretedAction.TurnLeft);
        Assert.Equal(RoadBuilder.RailTurn.None, GetField(lRunner, "mTurnIntension"));
        Assert.Equal(RoadRunner.SideStepOverride.HitLeft, GetField(lRunner, "mSideStepOverride"));

        // Three units before it, the turn is taken; there is no right exit to take.
        SetField(lRunner, "mSideStepOverride", RoadRunner.SideStepOverride.None);
        SetField(lRunner, "mRailPosition", new Vector3(15f, 0f, 0f));
        lRunner.ProcessMovementActionInput(InputProcessor.InterpretedAction.TurnRight);
        Assert.Equal(RoadRunner.SideStepOverride.HitRight, GetField(lRunner, "mSideStepOverride"));
        SetField(lRunner, "mSideStepOverride", RoadRunner.SideStepOverride.None);
        lRunner.ProcessMovementActionInput(InputProcessor.InterpretedAction.TurnLeft);
        Assert.Equal(RoadBuilder.RailTurn.Left, GetField(lRunner, "mTurnIntension"));
        Assert.Equal(RoadRunner.SideStepOverride.None, GetField(lRunner, "mSideStepOverride"));
    }

    [Theory]
    [InlineData("Release", false, null)]
    [InlineData("Debug", false, "Warning:\nPath designer in Debug Mode.")]
    [InlineData("Debug", true, "Warning:\nPath designer running predefined sequence.")]
    public void TheRunScreenWarnsWhenThePathDesignerIsNotInRelease(string iMode, bool iSequence, string iWarning)
    {
        Host.resourcesPath = mResources;
        WriteFile("Environment/PathDesignerOptions.asset", "{\"class\": \"PathDesignerOptions\", \"mMode\": \"" + iMode + "\", \"mEnableSequenceGenerator\": " + (iSequence ? "true" : "false") + "}");
        WriteFile("Gui/Font/kimberley bl.ttf", "");
        Camera lCamera = new GameObject("Run Job Test Camera").AddComponent<Camera>();
        mCreated.Add(lCamera.gameObject);
        lCamera.orthographic = true;

        new DebugWarningGui(lCamera);

        string[] lTexts = lCamera.gameObject.GetComponentsInChildren<TextMesh>(true).Where(_text => _text.name.StartsWith("Debug Warning Gui")).Select(_text => _text.text).ToArray();
        Assert.Equal(iWarning == null ? new string[0] : new[] { iWarning, iWarning }, lTexts);
    }

    [Fact]
    public void SpentMonsterChargesComeBackOneByOneWhileFewerThanFive()
    {
        FieldInfo lActiveProfile = typeof(ProfileManager).GetField("mActiveProfile", BindingFlags.Static | BindingFlags.NonPublic);
        object lPrevious = lActiveProfile.GetValue(null);
        try
        {
            PlayerProfile lProfile = PlayerProfile.Create();
            lActiveProfile.SetValue(null, lProfile);

            // A charge spent starts the clock; the first one back takes three minutes.
            lProfile.monsterCharges = 4;
            TimeManager.Update();
            Assert.True(lProfile.monsterRechargeEnabled);
            lProfile.mMonsterRechargeTimestamp -= TimeSpan.FromMinutes(2.9);
            TimeManager.Update();
            Assert.Equal(4, lProfile.monsterCharges);
            lProfile.mMonsterRechargeTimestamp -= TimeSpan.FromMinutes(0.2);
            TimeManager.Update();
            Assert.Equal(5, lProfile.monsterCharges);
            Assert.False(lProfile.monsterRechargeEnabled);

            // With three spent the next takes twenty minutes, then the one after six.
            lProfile.monsterCharges = 2;
            TimeManager.Update();
            lProfile.mMonsterRechargeTimestamp -= TimeSpan.FromMinutes(21);
            TimeManager.Update();
            Assert.Equal(3, lProfile.monsterCharges);
            TimeManager.Update();
            Assert.Equal(3, lProfile.monsterCharges);
            lProfile.mMonsterRechargeTimestamp -= TimeSpan.FromMinutes(6);
            TimeManager.Update();
            Assert.Equal(4, lProfile.monsterCharges);
        }
        finally
        {
            lActiveProfile.SetValue(null, lPrevious);
        }
    }

    // ==== Helpers ==============================================================================

    /// <summary>
    /// A development build from the main menu into a run; a new profile is put past the controls
    /// tutorial in the profile editor (Tutorial State: Controls, Resurrection, Monster, Completed).
    /// </summary>
    private static GameDriver StartRun(string iDataPath = null)
    {
        GameDriver lGame = new GameDriver(iDataPath, "--development");
        lGame.Send("wait 3");
        Vector2 lEditor = Center(lGame.Look().Where(_line => _line.Contains("Button_DebugNetwork_Inactive")).Skip(1).ToList(), "Button_DebugNetwork_Inactive");
        lGame.Send(string.Format(CultureInfo.InvariantCulture, "tap {0} {1}", lEditor.x, lEditor.y));
        lGame.Send("wait 0.5");
        for (int i = 0; i < 3; i++)
        {
            lGame.Send("click 120 497");
        }
        // A look shows what the last frame drew, before that frame's click.
        lGame.Send("wait 0.1");
        Assert.Contains("Tutorial State:\nCompleted\"", Gui(lGame.Look()));
        lGame.Send("click 600 43");
        lGame.Send("wait 1");
        lGame.Tap("Button_StartRun_Inactive");
        return lGame;
    }

    /// <summary>
    /// Pauses the run, presses the given debug control buttons and resumes.
    /// </summary>
    private static void DebugControls(GameDriver iGame, params string[] iButtons)
    {
        iGame.Tap("Gui Stats Indicator Pause Button");
        iGame.Send("wait 0.5");
        iGame.Tap("Button_Debug_Inactive");
        iGame.Send("wait 0.1");
        foreach (string lButton in iButtons)
        {
            iGame.Send(lButton);
        }
        iGame.Send(ResumeButton);
    }

    /// <summary>
    /// Waits a second at a time until iCamera shows; returns iRead of the last look before it.
    /// </summary>
    private static int WaitFor(GameDriver iGame, string iCamera, int iSeconds, Func<List<string>, int> iRead = null)
    {
        int lLast = 0;
        for (int i = 0; i < iSeconds; i++)
        {
            List<string> lLook = iGame.Look();
            if (lLook.Contains("camera \"" + iCamera + "\" depth 1"))
            {
                return lLast;
            }
            lLast = iRead == null ? 0 : iRead(lLook);
            iGame.Send("wait 1");
        }
        throw new Xunit.Sdk.XunitException(iCamera + " not shown in " + iSeconds + " s");
    }

    /// <summary>
    /// The run screen's stats at the top right: the coins, and under them the distance in meters.
    /// </summary>
    private static int Coins(List<string> iLook)
    {
        return StatsNumber(iLook, "");
    }

    private static int Distance(List<string> iLook)
    {
        return StatsNumber(iLook, "m");
    }

    private static int StatsNumber(List<string> iLook, string iUnit)
    {
        foreach (string lLine in iLook)
        {
            Match lMatch = Regex.Match(lLine, "^  text \"(\\d+)" + iUnit + "\" at (\\d+) (\\d+) ");
            if (lMatch.Success && int.Parse(lMatch.Groups[2].Value) > 550 && int.Parse(lMatch.Groups[3].Value) > 1150)
            {
                return int.Parse(lMatch.Groups[1].Value);
            }
        }
        return -1;
    }

    /// <summary>
    /// The IMGUI lines of a look as one text (a button's text may hold a line break).
    /// </summary>
    private static string Gui(List<string> iLook)
    {
        return string.Join("\n", iLook.SkipWhile(_line => !_line.StartsWith("gui ")));
    }

    private static Rect Box(List<string> iLook, string iName)
    {
        Match lMatch = iLook.Select(_line => Regex.Match(_line, "^  collider " + iName + " at \\S+ \\S+ \\[x (-?\\d+) y (-?\\d+) w (\\d+) h (\\d+)\\]")).First(_match => _match.Success);
        return new Rect(float.Parse(lMatch.Groups[1].Value), float.Parse(lMatch.Groups[2].Value), float.Parse(lMatch.Groups[3].Value), float.Parse(lMatch.Groups[4].Value));
    }

    private static Vector2 Center(List<string> iLook, string iName)
    {
        Rect lBox = Box(iLook, iName);
        return new Vector2(lBox.x + lBox.width / 2f, lBox.y + lBox.height / 2f);
    }

    /// <summary>
    /// How far across the screen each forest obstacle seen in both looks has moved; not none.
    /// </summary>
    private static float[] Shifts(List<string> iFrom, List<string> iTo)
    {
        float[] lShifts = ForestObstacles.Select(_name => At(iTo, _name) - At(iFrom, _name)).Where(_shift => !float.IsNaN(_shift)).ToArray();
        Assert.NotEmpty(lShifts);
        return lShifts;
    }

    /// <summary>
    /// The screen x of the only collider named iName, or NaN when there is not exactly one.
    /// </summary>
    private static float At(List<string> iLook, string iName)
    {
        string[] lLines = iLook.Where(_line => _line.StartsWith("  collider " + iName + " at")).ToArray();
        return lLines.Length == 1 ? Center(lLines.ToList(), iName).x : float.NaN;
    }

    private static void AssertNoErrors(GameDriver iGame)
    {
        Assert.DoesNotContain(iGame.log, _line => _line.StartsWith("[Error]") || _line.StartsWith("[Exception]"));
    }

    private static PickUpDesigner Designer(CastleManager.CastleEffects iCastle)
    {
        PickUpDesigner lDesigner = new PickUpDesigner();
        lDesigner.InitializeSession(new SessionConfig(iCastle), new SessionStats(iCastle.multiplier, 0));
        lDesigner.Reset();
        return lDesigner;
    }

    /// <summary>
    /// The pickups of a jump tile after a clean one, which brings the coins it may spend.
    /// </summary>
    private static PickupSpawn[] Arc(PickUpDesigner iDesigner, Tile iClean, Tile iJump)
    {
        Assert.Null(iDesigner.DesignSpawns(iClean, iClean.mainRail));
        return iDesigner.DesignSpawns(iJump, iJump.mainRail);
    }

    private Tile MakeTile(Tile.TileType iType)
    {
        GameObject lObject = new GameObject("Run Job Test Tile");
        mCreated.Add(lObject);
        Tile lTile = lObject.AddComponent<Tile>();
        lTile.type = iType;
        lTile.mainRail = new BezierCurve { mPoints = new[] { Vector3.zero, new Vector3(10f / 3f, 0f, 0f), new Vector3(20f / 3f, 0f, 0f), new Vector3(10f, 0f, 0f) } };
        lTile.InitializeTile();
        return lTile;
    }

    /// <summary>
    /// A runner holding only an avatar at the origin and a monster component; it is not knocked
    /// out.
    /// </summary>
    private RoadRunner BareRunner()
    {
        RoadRunner lRunner = (RoadRunner)RuntimeHelpers.GetUninitializedObject(typeof(RoadRunner));
        GameObject lModel = new GameObject("Run Job Test Avatar");
        mCreated.Add(lModel);
        SetField(lRunner, "mAvatar", new CharacterAvatar(new CharacterData(), lModel, null));
        SetField(lRunner, "mMonsterComponent", new MonsterComponent(lRunner, _enable => { }));
        return lRunner;
    }

    private void WriteFile(string iPath, string iText)
    {
        string lPath = Path.Combine(mResources, iPath);
        Directory.CreateDirectory(Path.GetDirectoryName(lPath));
        File.WriteAllText(lPath, iText);
    }

    /// <summary>
    /// A straight rail on the ground from (x0, z0) to (x1, z1), as prefab JSON.
    /// </summary>
    private static string Line(float iX0, float iZ0, float iX1, float iZ1)
    {
        IEnumerable<string> lPoints = Enumerable.Range(0, 4).Select(i => string.Format(CultureInfo.InvariantCulture,
            "{{\"x\": {0}, \"y\": 0, \"z\": {1}}}", iX0 + (iX1 - iX0) * i / 3f, iZ0 + (iZ1 - iZ0) * i / 3f));
        return "{\"mPoints\": [" + string.Join(", ", lPoints) + "]}";
    }

    private static object GetField(object iTarget, string iName)
    {
        return iTarget.GetType().GetField(iName, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(iTarget);
    }

    private static void SetField(object iTarget, string iName, object iValue)
    {
        iTarget.GetType().GetField(iName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(iTarget, iValue);
    }
}
