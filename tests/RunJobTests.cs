using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// Issue 7, a run played. The job tests play a development build through the host: its profile
/// editor puts the new profile past the controls tutorial (issue 9's), as a tester would, so each
/// run is a normal one. The rule tests run the game's own classes on small roads, or play on the
/// booted game.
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
    public void WithoutCameraPresetsTheCameraTakesTheDefaultPlaceAndFieldOfView()
    {
        Host.resourcesPath = mResources;
        const string Bone = "Various/CameraMenuRunBlendBone/CameraMenuRunBlendBone.prefab";
        WriteFile(Bone, File.ReadAllText(Path.Combine(mPreviousResources, Bone)));
        SceneCamera lSceneCamera = new SceneCamera();
        mCreated.Add(lSceneCamera.cameraTransform.parent.gameObject);
        Camera lCamera = lSceneCamera.cameraTransform.GetComponent<Camera>();

        // The menu widens the default 46 degrees by 2.
        lSceneCamera.state = SceneCamera.State.Menu;
        for (int i = 0; i < 60; i++)
        {
            lSceneCamera.Update(1f / 60f);
        }
        Assert.InRange(lCamera.fieldOfView, 47.5f, 48f);

        // In the run it looks over the runner's shoulder from behind and above.
        lSceneCamera.UpdateRunnerPosition(new Vector3(10f, 0f, 0f), 0f);
        lSceneCamera.state = SceneCamera.State.Run;
        lSceneCamera.Update(1f / 60f);
        Assert.True((lSceneCamera.cameraTransform.position - new Vector3(7.6445f, 2f, 0f)).magnitude < 0.001f, "camera at " + lSceneCamera.cameraTransform.position);
    }

    [Fact]
    public void AShieldPickupSwirlsAroundItsSpawnPoint()
    {
        mCreated.Add(new GameObject("Run Camera"));
        GameObject lRoot = new GameObject("Run Job Test PickUps");
        mCreated.Add(lRoot);
        PickUp lShield = PickUp.Create(lRoot, PickUp.Type.Shield);
        lShield.OnSpawn(Vector3.zero, Vector3.zero, 0f);

        // Spawned at the angle 0, it goes off that line to both sides.
        List<float> lSides = new List<float>();
        for (int i = 0; i < 60; i++)
        {
            lShield.UpdatePickUp(1f / 60f);
            lSides.Add(lShield.position.z);
        }
        Assert.True(lSides.Min() < -0.01f && lSides.Max() > 0.01f, "from " + lSides.Min() + " to " + lSides.Max());
    }

    // ==== Rules, on the booted game ==========================================================

    [Collection(BootedGame.Collection)]
    public class OnTheBootedGame
    {
        [Fact]
        public void BoostsEndWithTheRun()
        {
            BootedGame.StartRun();
            PickUpManager lPickUps = CommonObjects.pickupManager;
            foreach (PickUp.Type lBoost in new[] { PickUp.Type.ScoreBoost, PickUp.Type.CoinEnchanter, PickUp.Type.Magnet })
            {
                BootedGame.Collect(lBoost);
            }
            Assert.True(lPickUps.scoreBoostEnabled && lPickUps.coinEnchanterEnabled && lPickUps.magnetBoostEnabled);

            // The next run starts without them.
            BootedGame.EndRun();
            BootedGame.StartRun();
            Assert.False(lPickUps.scoreBoostEnabled);
            Assert.False(lPickUps.coinEnchanterEnabled);
            Assert.False(lPickUps.magnetBoostEnabled);
            BootedGame.EndRun();
        }

        [Fact]
        public void ATurnIsTakenOnlyNearAnExitOfItsTileAndIgorWaitsAtATurnNotTaken()
        {
            RoadRunner lRunner = BootedGame.StartRun();
            RoadBuilder lRoad = CommonObjects.pathController;

            // Near the turn, a swipe towards an exit of its tile takes that exit.
            Tile lTurn = RunUpToATurn(lRunner);
            float lSide = lTurn.leftTurnIntersectionLength > 0f ? -1f : 1f;
            BootedGame.PlayUntil(() => lRoad.turnPending && ((lSide < 0f ? lRoad.leftTurnPosition : lRoad.rightTurnPosition) - lRunner.railPosition).magnitude < 3f, 10f, "the turn");
            Swipe(lSide);
            BootedGame.PlayUntil(() => !lRoad.turnPending, 2f, "the turn taken");
            Assert.Same(lSide < 0f ? lTurn.turnLeftRail : lTurn.turnRightRail, lRunner.activeRail);

            // A swipe before the next turn's tile is lost, and so is one on it towards a side without
            // an exit: the runner runs into the end of the road, where Igor waits at the turn.
            lTurn = RunUpToATurn(lRunner);
            lSide = lTurn.leftTurnIntersectionLength > 0f ? -1f : 1f;
            Swipe(lSide);
            BootedGame.PlayUntil(() => lRoad.turnPending, 10f, "the next turn");
            if ((lSide < 0f ? lTurn.rightTurnIntersectionLength : lTurn.leftTurnIntersectionLength) <= 0f)
            {
                Swipe(-lSide);
            }
            BootedGame.Play(2f);
            Assert.True(lRoad.turnPending);
            Vector3 lIgor = CommonObjects.catchRunner.railPosition;
            Assert.True((lRoad.leftTurnAvalible && (lRoad.leftTurnPosition - lIgor).magnitude < 0.1f) || (lRoad.rightTurnAvalible && (lRoad.rightTurnPosition - lIgor).magnitude < 0.1f), "Igor at " + lIgor);
            BootedGame.EndRun();
        }

        [Fact]
        public void SpentMonsterChargesComeBackOneByOneWhileFewerThanFive()
        {
            PlayerProfile lProfile = ProfileManager.profile;
            lProfile.monsterCharges = MonsterComponent.MaxCharges;
            BootedGame.Play(0.1f);

            // A charge spent starts the clock; the first one back takes three minutes.
            lProfile.monsterCharges = 4;
            BootedGame.Play(0.1f);
            Assert.True(lProfile.monsterRechargeEnabled);
            lProfile.mMonsterRechargeTimestamp -= TimeSpan.FromMinutes(2.9);
            BootedGame.Play(0.1f);
            Assert.Equal(4, lProfile.monsterCharges);
            lProfile.mMonsterRechargeTimestamp -= TimeSpan.FromMinutes(0.2);
            BootedGame.Play(0.1f);
            Assert.Equal(5, lProfile.monsterCharges);
            Assert.False(lProfile.monsterRechargeEnabled);

            // With three spent the next takes twenty minutes, then the one after six.
            lProfile.monsterCharges = 2;
            BootedGame.Play(0.1f);
            lProfile.mMonsterRechargeTimestamp -= TimeSpan.FromMinutes(21);
            BootedGame.Play(0.1f);
            Assert.Equal(3, lProfile.monsterCharges);
            lProfile.mMonsterRechargeTimestamp -= TimeSpan.FromMinutes(6);
            BootedGame.Play(0.1f);
            Assert.Equal(4, lProfile.monsterCharges);
        }

        /// <summary>Plays until the runner is on the tile before a turn tile, and returns that turn tile.</summary>
        private static Tile RunUpToATurn(RoadRunner iRunner)
        {
            Tile lNext = null;
            BezierCurve lRail = null;
            BootedGame.PlayUntil(() => CommonObjects.pathController.GetTile(iRunner.tileIndex + 1, out lRail, out lNext) == RoadBuilder.TileRequestResult.Success
                && lNext.type == Tile.TileType.Turn && lRail == lNext.mainRail, 60f, "a turn tile");
            return lNext;
        }

        /// <summary>A swipe from the centre, a quarter of the screen's height left (iSide -1) or right (1).</summary>
        private static void Swipe(float iSide)
        {
            BootedGame.Touch(new Vector2(Screen.width / 2f, Screen.height / 2f), new Vector2(iSide * Screen.height / 4f, 0f));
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

    private void WriteFile(string iPath, string iText)
    {
        string lPath = Path.Combine(mResources, iPath);
        Directory.CreateDirectory(Path.GetDirectoryName(lPath));
        File.WriteAllText(lPath, iText);
    }
}
