using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

/// <summary>
/// The runner side of a run: what a collision does, the runner's body, the pickups, Igor's capture
/// by the monster and the knocked-out camera. Each test gets its own resources folder with the
/// placeholder files these classes load; the objects of the run they need but do not test are
/// built bare, with only the fields read set.
/// </summary>
public class RunnerTests : IDisposable
{
    private const string ForestSet = "ZR Forest";

    private readonly string mResources = Path.Combine(Path.GetTempPath(), "RunnerTests-" + Guid.NewGuid().ToString("N"));
    private readonly string mPreviousResources = Host.resourcesPath;
    private readonly Dictionary<string, object> mPreviousCommonObjects = new Dictionary<string, object>();
    private readonly List<GameObject> mCreated = new List<GameObject>();
    private readonly CollisionLogicComponent mLogic = new CollisionLogicComponent();

    public RunnerTests()
    {
        foreach (string lName in new[] { "pathDesigner", "fxManager", "menuEnvironment" })
        {
            mPreviousCommonObjects[lName] = typeof(CommonObjects).GetProperty(lName).GetValue(null);
        }
        Directory.CreateDirectory(mResources);
        Host.resourcesPath = mResources;
    }

    public void Dispose()
    {
        foreach (GameObject lObject in mCreated)
        {
            GameObject.Destroy(lObject);
        }
        Host.Frame(1f / 60f);
        foreach (KeyValuePair<string, object> lPair in mPreviousCommonObjects)
        {
            typeof(CommonObjects).GetProperty(lPair.Key).SetValue(null, lPair.Value);
        }
        Host.resourcesPath = mPreviousResources;
        Directory.Delete(mResources, true);
    }

    // ==== Collisions =========================================================================

    [Fact]
    public void HarmfulHitsKnockTheRunnerOutEachInItsWay()
    {
        TestObstacle lObstacle;
        Collision lCollision = HitObstacle(out lObstacle);

        lObstacle.impactType = Obstacle.ImpactType.Wall;
        CollisionResult lResult = mLogic.ProcessCollision(Request(lCollision));
        Assert.Same(lObstacle, lResult.obstacle);
        Assert.True(lResult.knockOutRunner);
        Assert.Equal(Obstacle.CollisionRespounce.KnockedOut, lResult.obstacleResponse);
        Assert.Equal(RoadRunner.RailMovementState.ImpactInertiaBack, lResult.movementStateOverride);
        Assert.Equal(CharacterAvatar.DeadAnimationType.FallBack, lResult.animateAvatar);
        Assert.False(lResult.forceInstantDeath);

        // A barrier hit on the ground trips the runner forward over it.
        lObstacle.impactType = Obstacle.ImpactType.Barrier;
        lResult = mLogic.ProcessCollision(Request(lCollision));
        Assert.True(lResult.knockOutRunner);
        Assert.True(lResult.animateBarrierJump);
        Assert.Equal(RoadRunner.RailMovementState.ImpactInertiaFront, lResult.movementStateOverride);
        Assert.Equal(CharacterAvatar.DeadAnimationType.TripFallFront, lResult.animateAvatar);

        lObstacle.impactType = Obstacle.ImpactType.Slide;
        lResult = mLogic.ProcessCollision(Request(lCollision));
        Assert.True(lResult.knockOutRunner);
        Assert.Equal(RoadRunner.RailMovementState.ImpactInertiaBack, lResult.movementStateOverride);
        Assert.Equal(CharacterAvatar.DeadAnimationType.HitHead, lResult.animateAvatar);

        // Falling in: no landing and no wait before death.
        lObstacle.impactType = Obstacle.ImpactType.Fall;
        lResult = mLogic.ProcessCollision(Request(lCollision));
        Assert.True(lResult.knockOutRunner);
        Assert.True(lResult.enableKnockOutFalling);
        Assert.True(lResult.forceInstantDeath);
        Assert.Equal(CharacterAvatar.DeadAnimationType.Fall, lResult.animateAvatar);
    }

    [Fact]
    public void TheRightMovePassesItsObstacle()
    {
        TestObstacle lObstacle;
        Collision lCollision = HitObstacle(out lObstacle);

        lObstacle.impactType = Obstacle.ImpactType.Barrier;
        var lJumping = Request(lCollision);
        lJumping.runnerIsJumping = true;
        CollisionResult lResult = mLogic.ProcessCollision(lJumping);
        Assert.False(lResult.knockOutRunner);
        Assert.True(lResult.animateObstacleBounce);
        Assert.Equal(Obstacle.CollisionRespounce.DisableCollisions, lResult.obstacleResponse);

        // A landing just before the hit still counts as the jump.
        var lJustLanded = Request(lCollision);
        lJustLanded.runnerHasBeenJumpingBeforeCollision = true;
        Assert.False(mLogic.ProcessCollision(lJustLanded).knockOutRunner);

        lObstacle.impactType = Obstacle.ImpactType.Slide;
        var lSliding = Request(lCollision);
        lSliding.runnerIsSliding = true;
        Assert.Null(mLogic.ProcessCollision(lSliding));
        // Jumping is not the move for a slide obstacle.
        Assert.True(mLogic.ProcessCollision(lJumping).knockOutRunner);

        lObstacle.impactType = Obstacle.ImpactType.Slip;
        Assert.Null(mLogic.ProcessCollision(lJumping));

        lObstacle.impactType = Obstacle.ImpactType.Harmless;
        Assert.Null(mLogic.ProcessCollision(Request(lCollision)));
    }

    [Fact]
    public void ShieldBreaksInsteadOfTheRunner()
    {
        TestObstacle lObstacle;
        Collision lCollision = HitObstacle(out lObstacle);
        var lShielded = Request(lCollision);
        lShielded.runnerHasShieldBoost = true;

        lObstacle.impactType = Obstacle.ImpactType.Wall;
        CollisionResult lResult = mLogic.ProcessCollision(lShielded);
        Assert.False(lResult.knockOutRunner);
        Assert.True(lResult.disableShieldBoost);
        Assert.Equal(Obstacle.CollisionRespounce.DestroyedCollider, lResult.obstacleResponse);

        // A slip does no harm, so the shield stays.
        lObstacle.impactType = Obstacle.ImpactType.Slip;
        lResult = mLogic.ProcessCollision(lShielded);
        Assert.False(lResult.disableShieldBoost);
        Assert.Equal(Obstacle.CollisionRespounce.Sliped, lResult.obstacleResponse);
    }

    [Fact]
    public void MonsterPunchesThroughAndKeepsTheShield()
    {
        TestObstacle lObstacle;
        Collision lCollision = HitObstacle(out lObstacle);
        var lMonster = Request(lCollision);
        lMonster.runnerInMonsterMode = true;
        lMonster.runnerHasShieldBoost = true;

        foreach (Obstacle.ImpactType lImpact in new[] { Obstacle.ImpactType.Wall, Obstacle.ImpactType.Barrier, Obstacle.ImpactType.Slip })
        {
            lObstacle.impactType = lImpact;
            CollisionResult lResult = mLogic.ProcessCollision(lMonster);
            Assert.True(lResult.animateMonsterPunch);
            Assert.Equal(Obstacle.CollisionRespounce.DestroyedCollider, lResult.obstacleResponse);
            Assert.False(lResult.knockOutRunner);
            Assert.False(lResult.disableShieldBoost);
        }
    }

    [Fact]
    public void SlipPushesTowardTheSideTheRunnerIsOn()
    {
        TestObstacle lObstacle;
        Collision lCollision = HitObstacle(out lObstacle);
        lObstacle.impactType = Obstacle.ImpactType.Slip;

        var lLeft = Request(lCollision);
        lLeft.runnerSidestep = 0.2f;
        var lRight = Request(lCollision);
        lRight.runnerSidestep = -0.2f;

        CollisionResult lResult = mLogic.ProcessCollision(lLeft);
        Assert.False(lResult.knockOutRunner);
        Assert.Equal(RoadRunner.SideStepOverride.HitLeft, lResult.sideStepOverride);
        Assert.Equal(RoadRunner.SideStepOverride.HitRight, mLogic.ProcessCollision(lRight).sideStepOverride);
    }

    [Fact]
    public void RoadEndKnocksOutEvenTheMonsterAndTheShielded()
    {
        CollisionResult lResult = mLogic.ProcessEndOfTileCollision(Request(null));
        Assert.True(lResult.knockOutRunner);
        Assert.True(lResult.centerRunnerSidestep);
        Assert.Equal(RoadRunner.RailMovementState.Stopped, lResult.movementStateOverride);
        Assert.False(lResult.resetMonster);

        var lMonster = Request(null);
        lMonster.runnerInMonsterMode = true;
        lMonster.runnerHasShieldBoost = true;
        lResult = mLogic.ProcessEndOfTileCollision(lMonster);
        Assert.True(lResult.knockOutRunner);
        Assert.True(lResult.resetMonster);
        Assert.False(lResult.disableShieldBoost);
        Assert.False(lResult.animateMonsterPunch);
    }

    [Fact]
    public void NothingMoreHappensToAKnockedOutRunnerNorOnWhatIsNoObstacle()
    {
        TestObstacle lObstacle;
        Collision lCollision = HitObstacle(out lObstacle);
        lObstacle.impactType = Obstacle.ImpactType.Wall;
        var lKnockedOut = Request(lCollision);
        lKnockedOut.runnerIsKnockedOut = true;

        Assert.Null(mLogic.ProcessCollision(lKnockedOut));
        Assert.Null(mLogic.ProcessEndOfTileCollision(lKnockedOut));

        Collision lGround = Hit(Track(new GameObject("Ground")).AddComponent<BoxCollider>().gameObject, new Vector3(1500f, 0f, 1500f));
        Assert.Null(mLogic.ProcessCollision(Request(lGround)));
    }

    [Fact]
    public void DebugImmortalityNeverKnocksOut()
    {
        TestObstacle lObstacle;
        Collision lCollision = HitObstacle(out lObstacle);
        lObstacle.impactType = Obstacle.ImpactType.Wall;
        var lImmortal = Request(lCollision);
        lImmortal.debugImmortality = true;

        CollisionResult lResult = mLogic.ProcessCollision(lImmortal);
        Assert.False(lResult.knockOutRunner);
        Assert.Equal(Obstacle.CollisionRespounce.DisableCollisions, lResult.obstacleResponse);
        Assert.Null(mLogic.ProcessEndOfTileCollision(lImmortal));
    }

    [Fact]
    public void MonsterBodyReachesWhatTheRunnersDoesNot()
    {
        GameObject lObstacle = Track(new GameObject("Beside"));
        // Beside the runner's box (0.2 wide), inside the monster's (0.34).
        lObstacle.AddComponent<BoxCollider>().size = new Vector3(0.06f, 0.06f, 0.06f);
        lObstacle.transform.position = new Vector3(2000f, 0.2f, 0.14f);

        var lHits = new List<Collision>();
        RigidbodyController lBody = RigidbodyController.Create(lHits.Add);
        Track(lBody.gameObject);
        lBody.position = new Vector3(2000f, 0f, 0f);
        Host.Frame(1f / 60f);
        Assert.Empty(lHits);

        lBody.monsterMode = true;
        lBody.velocity = Vector3.zero;
        lBody.position = new Vector3(2000f, 0f, 0f);
        Host.Frame(1f / 60f);
        Assert.Single(lHits);
        Assert.Same(lObstacle, lHits[0].collider.gameObject);
    }

    // ==== Pickups ============================================================================

    [Fact]
    public void EveryTypeIsCreatedAsItsOwnPickUp()
    {
        WritePickUpResources();
        GameObject lRoot = Track(new GameObject("Test PickUps"));

        for (int i = 0; i < (int)PickUp.Type.Length; i++)
        {
            PickUp lPickUp = PickUp.Create(lRoot, (PickUp.Type)i);
            Assert.Equal((PickUp.Type)i, lPickUp.type);
        }
        Assert.IsType<Coin>(PickUp.Create(lRoot, PickUp.Type.Coin));
        Assert.IsType<SuperCoin>(PickUp.Create(lRoot, PickUp.Type.SuperCoin));
        Assert.IsType<ShieldBoost>(PickUp.Create(lRoot, PickUp.Type.Shield));
        Assert.IsType<ScoreBoost>(PickUp.Create(lRoot, PickUp.Type.ScoreBoost));
        Assert.Equal((int)PickUp.Type.Length, (int)PickUp.Type.TypeCount);
    }

    [Fact]
    public void CoinInRangeFliesIntoTheRunnerAndCountsOnce()
    {
        WritePickUpResources();
        RoadRunner lRunner = BareRunner(new Vector3(0f, 0f, 0f));
        PickUpManager lManager = new PickUpManager(lRunner);
        Track((GameObject)GetField(lManager, "mPickUpRoot"));
        SessionStats lStats = new SessionStats(1, 0);
        lManager.InitializeSession(null, lStats);

        var lSpawn = new PickupSpawn(PickUp.Type.Coin, PickupSpawn.Lane.Middle, 0f, 0.3f, 0f);
        lManager.Spawn(lSpawn, new Vector3(0.2f, 0.3f, 0f));

        // In range: it starts its flight, and counts when it arrives.
        lManager.Update(0.02f);
        Assert.Equal(0, lStats.coins);
        for (int i = 0; i < 30; i++)
        {
            lManager.Update(0.02f);
        }
        Assert.Equal(1, lStats.coins);

        // A coin out of range stays.
        lManager.Spawn(lSpawn, new Vector3(3f, 0.3f, 0f));
        for (int i = 0; i < 30; i++)
        {
            lManager.Update(0.02f);
        }
        Assert.Equal(1, lStats.coins);
    }

    [Fact]
    public void CoinSpawnedAsVaporCondensesOnItsWay()
    {
        WritePickUpResources();
        GameObject lRoot = Track(new GameObject("Test PickUps"));
        Coin lCoin = Coin.Create(lRoot);
        MeshFilter lFilter = lCoin.GetComponent<MeshFilter>();
        Mesh lBase = lFilter.sharedMesh;

        lCoin.OnSpawn(new Vector3(0f, 0f, 0f), new Vector3(4f, 0f, 0f), 0f, true, true);
        float lFirstSpread = lFilter.sharedMesh.bounds.size.x;
        Assert.True(lFirstSpread > lBase.bounds.size.x);

        lCoin.UpdatePickUp(0.2f);
        Assert.True(lCoin.isSpawning);
        Assert.NotSame(lBase, lFilter.sharedMesh);
        Assert.True(lFilter.sharedMesh.bounds.size.x < lFirstSpread);

        lCoin.UpdatePickUp(0.3f);
        Assert.False(lCoin.isSpawning);
        Assert.Same(lBase, lFilter.sharedMesh);
        Assert.True((lCoin.position - new Vector3(4f, 0f, 0f)).magnitude < 0.0001f);
    }

    // ==== Igor ===============================================================================

    [Fact]
    public void MonsterCatchesIgorOncePerMonsterModeForOneReward()
    {
        CatchRunner lIgor = BareCatchRunner(out RoadRunner lRunner, out BagProbe lBag);
        MonsterComponent lMonster = lRunner.mMonsterComponent;
        int lRewards = 0;
        int lShakes = 0;
        Action<List<CastleManager.PriceConstructor>> lCount = _rewards => lRewards++;
        lIgor.OnCapturedByMonsterEvent += () => lShakes++;
        ShopManager.MonsterCaptureRewarded += lCount;
        try
        {
            lIgor.StartRun(new SessionStats(1, 0), false);
            SetField(lMonster, "mState", MonsterComponent.State.Active);
            SetField(lMonster, "mSpeedIncrease", 1f);

            Run(lIgor, 10f);
            Assert.Equal(CatchRunner.Status.Captured, lIgor.status);
            Assert.Equal(1, lRewards);
            Assert.Equal(1, lShakes);
            Assert.Equal(1, lBag.spawns);
            Assert.False(lIgor.avatar.renderingEnable);

            // Human again: Igor is back ahead, and the next monster mode can catch him again.
            SetField(lMonster, "mState", MonsterComponent.State.Ready);
            Run(lIgor, 1f);
            Assert.Equal(CatchRunner.Status.Running, lIgor.status);
            Assert.True(lIgor.avatar.renderingEnable);

            SetField(lMonster, "mState", MonsterComponent.State.Active);
            Run(lIgor, 10f);
            Assert.Equal(2, lRewards);
            Assert.Equal(2, lBag.spawns);
        }
        finally
        {
            ShopManager.MonsterCaptureRewarded -= lCount;
        }
    }

    [Fact]
    public void MonsterGainsOnIgorOnlyByItsExtraSpeed()
    {
        CatchRunner lIgor = BareCatchRunner(out RoadRunner lRunner, out BagProbe lBag);
        lIgor.StartRun(new SessionStats(1, 0), false);

        // Human: never caught.
        Run(lIgor, 20f);
        Assert.Equal(CatchRunner.Status.Running, lIgor.status);

        // A monster without taps runs no faster than Igor.
        SetField(lRunner.mMonsterComponent, "mState", MonsterComponent.State.Active);
        SetField(lRunner.mMonsterComponent, "mSpeedIncrease", 0f);
        Run(lIgor, 20f);
        Assert.Equal(CatchRunner.Status.Running, lIgor.status);
        Assert.Equal(0, lBag.spawns);

        // At 1.3 times Igor's speed 5.5 it gains 1.65 a second on his lead of 6: caught in the
        // fourth second.
        SetField(lRunner.mMonsterComponent, "mSpeedIncrease", 1f);
        Run(lIgor, 3f);
        Assert.Equal(CatchRunner.Status.Running, lIgor.status);
        Run(lIgor, 0.5f);
        Assert.Equal(CatchRunner.Status.Captured, lIgor.status);
    }

    [Fact]
    public void IgorRunsAheadAlongTheRoadAndWaitsAtATurnNotTaken()
    {
        CatchRunner lIgor = BareCatchRunner(out RoadRunner lRunner, out BagProbe lBag);
        // A straight tile of 10, then a turn tile of 10 whose left exit leaves at 5, towards +Z.
        Tile lStraight = MakeTile(Tile.TileType.Clean, Rail(Vector3.zero, new Vector3(10f, 0f, 0f)), null);
        Tile lTurn = MakeTile(Tile.TileType.Turn, Rail(Vector3.zero, new Vector3(10f, 0f, 0f)),
            Rail(new Vector3(5f, 0f, 0f), new Vector3(5f, 0f, 10f)));
        lTurn.leftTurnIntersectionLength = 5f;
        var lPath = new QueueTilePath(20, _pair => { });
        lPath.Add(lStraight, lStraight.mainRail, null);
        lPath.Add(lTurn, lTurn.mainRail, null);
        RoadBuilder lRoad = (RoadBuilder)GetField(lIgor, "mPathController");
        SetField(lRoad, "mPath", lPath);
        SetField(lRoad, "mTurnTile", lTurn);
        SetField(lRoad, "mTurnTileIndex", 1);

        lIgor.StartRun(new SessionStats(1, 0), false);
        SetField(lRunner, "mActiveTileIndex", 0);
        SetField(lRunner, "mActiveTileLength", 2f);
        lIgor.Update(0.05f);
        AssertNear(new Vector3(8f, 0f, 0f), lIgor.railPosition);
        AssertNear(lIgor.railPosition, lIgor.avatarPosition);

        // Onto the turn tile: he stops where its exit leaves, his lead shrinking to 5.5.
        SetField(lRunner, "mActiveTileLength", 8f);
        lIgor.Update(0.05f);
        AssertNear(new Vector3(14f, 0f, 0f), lIgor.railPosition);
        SetField(lRunner, "mActiveTileLength", 9.5f);
        lIgor.Update(0.05f);
        AssertNear(new Vector3(15f, 0f, 0f), lIgor.railPosition);

        // The runner takes the exit: he runs on along it, his lead growing back by 1.5 a second.
        lPath.AddDuplicate(lTurn, lTurn.turnLeftRail, null);
        SetField(lRoad, "mTurnTile", null);
        SetField(lRunner, "mActiveTileIndex", 2);
        SetField(lRunner, "mActiveTileLength", 0.5f);
        lIgor.Update(0.2f);
        AssertNear(new Vector3(15f, 0f, 0.5f + 5.5f + 0.3f), lIgor.railPosition);
        Assert.Equal(CatchRunner.Status.Running, lIgor.status);
    }

    // ==== Camera =============================================================================

    [Fact]
    public void KnockedOutCameraMovesToTheKnockOutViewByItsCurve()
    {
        Write("Temp/CameraPresets/Test Preset.asset", "{\"class\":\"CameraPreset\"," +
            "\"Position\":{\"x\":-2,\"y\":2,\"z\":0},\"Rotation\":{\"x\":20,\"y\":90,\"z\":0},\"FieldOfView\":46," +
            "\"DivePosition\":{\"x\":-1,\"y\":1,\"z\":0},\"DiveRotation\":{\"x\":10,\"y\":90,\"z\":0}," +
            "\"KnockOutPosition\":{\"x\":2,\"y\":3,\"z\":1},\"KnockOutRotation\":{\"x\":60,\"y\":-90,\"z\":0}," +
            "\"DiveAnimationCurve\":" + LinearCurve + ",\"KnockOutAnimationCurve\":" + LinearCurve + "," +
            "\"EnableKnockedOutState\":true}");
        Write("Various/CameraMenuRunBlendBone/Take 001.anim", "{\"length\":5}");
        Write("Various/CameraMenuRunBlendBone/CameraMenuRunBlendBone.prefab", "{\"name\":\"Bone\"," +
            "\"components\":[{\"class\":\"Animation\",\"clip\":\"Various/CameraMenuRunBlendBone/Take 001\"," +
            "\"clips\":[\"Various/CameraMenuRunBlendBone/Take 001\"]}],\"children\":[{\"name\":\"Point\"}]}");

        SceneCamera lCamera = new SceneCamera();
        Track(lCamera.cameraTransform.parent.gameObject);
        lCamera.UpdateRunnerPosition(new Vector3(10f, 0f, 5f), 90f);
        lCamera.state = SceneCamera.State.Run;
        lCamera.Update(0.1f);
        Vector3 lRunPosition = lCamera.cameraTransform.position;
        Quaternion lRunner = Quaternion.Euler(0f, 90f, 0f);
        Assert.True((lRunPosition - (new Vector3(10f, 0f, 5f) + lRunner * new Vector3(-2f, 2f, 0f))).magnitude < 0.001f);

        Vector3 lKnockOutPosition = new Vector3(10f, 0f, 5f) + lRunner * new Vector3(2f, 3f, 1f);
        lCamera.state = SceneCamera.State.KnockedOut;
        lCamera.Update(0.5f);
        Assert.True((lCamera.cameraTransform.position - Vector3.Lerp(lRunPosition, lKnockOutPosition, 0.5f)).magnitude < 0.001f);

        lCamera.Update(0.6f);
        Assert.True((lCamera.cameraTransform.position - lKnockOutPosition).magnitude < 0.001f);
        Quaternion lKnockOutRotation = lRunner * Quaternion.Euler(60f, -90f, 0f);
        Assert.True((lCamera.cameraTransform.forward - lKnockOutRotation * Vector3.forward).magnitude < 0.001f);
        Assert.True((lCamera.cameraTransform.up - lKnockOutRotation * Vector3.up).magnitude < 0.001f);
    }

    // ==== Helpers ============================================================================

    private const string LinearCurve = "{\"keys\":[{\"time\":0,\"value\":0,\"inTangent\":1,\"outTangent\":1}," +
        "{\"time\":1,\"value\":1,\"inTangent\":1,\"outTangent\":1}]}";

    private const string SmallMesh = "{\"vertices\":[{\"x\":-0.05,\"y\":0,\"z\":-0.05},{\"x\":0.05,\"y\":0,\"z\":-0.05}," +
        "{\"x\":0,\"y\":0.1,\"z\":0.05}],\"triangles\":[0,1,2]}";

    /// <summary>
    /// An obstacle whose impact the test sets.
    /// </summary>
    private class TestObstacle : Obstacle
    {
        public ImpactType impactType;

        public override bool enabled { get; set; }
        public override ObstacleType genericType { get { return ObstacleType.Static; } }
        public override ImpactType impact { get { return impactType; } }
        public override Mesh mesh { get { return null; } }
        public override Renderer obstacleRenderer { get { return null; } }
        public override void ObsticleUpdate(float iDeltaTime) { }
        public override void OnCollidedByRunner(CollisionRespounce iResponse, Collision iCollision) { }
        public override void onPathPlacement() { }
        public override void onRelease() { }
    }

    /// <summary>
    /// Stands in the effect pool for Igor's bag (twice, as no frame releases it), counting its
    /// spawns.
    /// </summary>
    private class BagProbe : FxBase
    {
        public int spawns;

        public override FxType type { get { return FxType.IgorBag; } }

        public override void OnEnable(FxManager.FxWorkParameters iWorkParameters)
        {
            base.OnEnable(iWorkParameters);
            spawns++;
        }
    }

    private static CollisionLogicComponent.ProcessCollisionRequest Request(Collision iCollision)
    {
        return new CollisionLogicComponent.ProcessCollisionRequest { collision = iCollision };
    }

    /// <summary>
    /// The collision the runner's body reports when it is put on an obstacle.
    /// </summary>
    private Collision HitObstacle(out TestObstacle outObstacle)
    {
        GameObject lObstacle = Track(new GameObject("Obstacle"));
        lObstacle.AddComponent<BoxCollider>();
        outObstacle = lObstacle.AddComponent<TestObstacle>();
        return Hit(lObstacle, new Vector3(1000f, 0f, 1000f));
    }

    private Collision Hit(GameObject iTarget, Vector3 iPosition)
    {
        iTarget.transform.position = iPosition;
        var lHits = new List<Collision>();
        RigidbodyController lBody = RigidbodyController.Create(lHits.Add);
        Track(lBody.gameObject);
        lBody.position = iPosition;
        Host.Frame(1f / 60f);
        Assert.Single(lHits);
        Assert.Same(iTarget, lHits[0].collider.gameObject);
        return lHits[0];
    }

    /// <summary>
    /// A runner holding only an avatar (at iPosition) and a monster component.
    /// </summary>
    private RoadRunner BareRunner(Vector3 iPosition)
    {
        RoadRunner lRunner = (RoadRunner)RuntimeHelpers.GetUninitializedObject(typeof(RoadRunner));
        GameObject lModel = Track(new GameObject("Runner Avatar"));
        lModel.transform.position = iPosition;
        SetField(lRunner, "mAvatar", new CharacterAvatar(new CharacterData(), lModel, null));
        MonsterComponent lMonster = new MonsterComponent(lRunner, _enable => { });
        SetField(lMonster, "mSpeedIncreaseCurve", new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f)));
        SetField(lRunner, "mMonsterComponent", lMonster);
        SetField(lRunner, "mSpeed", RoadRunner.InitialSpeed);
        SetField(lRunner, "mActiveTileIndex", -1);
        return lRunner;
    }

    /// <summary>
    /// Igor from the character database, behind a bare runner and a road not built yet, with the
    /// reward generator, the path designer's set loops and a probe for his bag.
    /// </summary>
    private CatchRunner BareCatchRunner(out RoadRunner outRunner, out BagProbe outBag)
    {
        Write("Characters/Catch/Base Animation Set/Base Animation Controller.controller",
            "{\"states\":[{\"name\":\"AwakePose\",\"length\":1},{\"name\":\"Run\",\"length\":0.8,\"loop\":true},{\"name\":\"Mocking\",\"length\":2}]}");
        Write("Characters/Catch/Base Animation Set/Run.anim", "{\"length\":0.8,\"wrapMode\":\"Loop\"}");
        Write("Characters/Catch/Runner Test Igor/Runner Test Igor Data.asset",
            "{\"class\":\"CharacterData\",\"characterName\":\"Runner Test Igor\",\"type\":\"Catch\"}");
        Write("Characters/Catch/Runner Test Igor/Runner Test Igor.prefab",
            "{\"name\":\"Runner Test Igor\",\"components\":[{\"class\":\"MeshRenderer\"}]}");
        Write("Materials/Characters/Player Character Material.mat", "");
        Database.Characters.Initialize();

        outRunner = BareRunner(Vector3.zero);
        RoadBuilder lRoad = (RoadBuilder)RuntimeHelpers.GetUninitializedObject(typeof(RoadBuilder));
        SetField(lRoad, "mActiveTileset", ForestSet);

        SetStaticField(typeof(ShopManager), "mRewardGenerator", new RewardGenerator());
        PathDesigner lDesigner = (PathDesigner)RuntimeHelpers.GetUninitializedObject(typeof(PathDesigner));
        SetField(lDesigner, "mActivePathStats", new SessionPathStats { activeTileSet = ForestSet });
        typeof(CommonObjects).GetProperty("pathDesigner").SetValue(null, lDesigner);

        outBag = new BagProbe();
        FxManager lFx = (FxManager)RuntimeHelpers.GetUninitializedObject(typeof(FxManager));
        SetField(lFx, "mActiveFx", new List<FxBase>());
        SetField(lFx, "mPooledFxTypes", new[] { new List<FxBase> { outBag, outBag }, new List<FxBase>(), new List<FxBase>(), new List<FxBase>() });
        typeof(CommonObjects).GetProperty("fxManager").SetValue(null, lFx);

        CatchRunner lIgor = new CatchRunner(lRoad, outRunner, null);
        Assert.Equal("Runner Test Igor", lIgor.avatar.mData.characterName);
        Track(lIgor.avatar.transform.gameObject);
        return lIgor;
    }

    private Tile MakeTile(Tile.TileType iType, BezierCurve iMainRail, BezierCurve iLeftRail)
    {
        Tile lTile = Track(new GameObject("Runner Test Tile")).AddComponent<Tile>();
        lTile.type = iType;
        lTile.mainRail = iMainRail;
        lTile.turnLeftRail = iLeftRail;
        lTile.InitializeTile();
        return lTile;
    }

    private static BezierCurve Rail(Vector3 iFrom, Vector3 iTo)
    {
        return new BezierCurve { mPoints = new[] { iFrom, Vector3.Lerp(iFrom, iTo, 1f / 3f), Vector3.Lerp(iFrom, iTo, 2f / 3f), iTo } };
    }

    private static void AssertNear(Vector3 iExpected, Vector3 iActual)
    {
        Assert.True((iExpected - iActual).magnitude < 0.01f, "expected " + iExpected + ", got " + iActual);
    }

    private static void Run(CatchRunner iIgor, float iSeconds)
    {
        for (float lTime = 0f; lTime < iSeconds - 0.001f; lTime += 0.05f)
        {
            iIgor.Update(0.05f);
        }
    }

    private void WritePickUpResources()
    {
        // Coins keep their mesh and vapor stages once made; these are made from this folder's.
        SetStaticField(typeof(Coin), "mSharedBaseMesh", null);
        SetStaticField(typeof(Coin), "mBaseVaporMeshes", null);
        Write("Coins/Sphere-Coin.prefab", "{\"name\":\"Sphere-Coin\",\"components\":[{\"class\":\"MeshFilter\",\"sharedMesh\":" + SmallMesh + "}]}");
        Write("Coins/Sphere-Coin-Glow.prefab", "{\"name\":\"Sphere-Coin-Glow\",\"components\":[{\"class\":\"MeshFilter\",\"sharedMesh\":" + SmallMesh + "}]}");
        Write("Materials/Enviroment/Coin Material.mat", "");
        Write("Materials/Enviroment/SuperCoin Material.mat", "");
        Write("Materials/Enviroment/Fx/SuperCoinFX Glow.mat", "");
        Write("Materials/Gui/Colorized Alpha Gui Material.mat", "");
        WritePng("Environment/FX/Textures/Twirl Texture", 64, 64);
        Write("Various/Varius Mesh/Plane Mesh.prefab", "{\"name\":\"Plane Mesh\",\"components\":[{\"class\":\"MeshFilter\",\"sharedMesh\":" + SmallMesh + "}]}");
        foreach (string lBoost in new[] { "Star", "Shield", "Gem", "CoinEnchanter", "Magnet" })
        {
            Write("Coins/Boost PickUps/PickUp_" + lBoost + ".prefab",
                "{\"name\":\"PickUp_" + lBoost + "\",\"components\":[{\"class\":\"MeshFilter\",\"sharedMesh\":" + SmallMesh + "},{\"class\":\"MeshRenderer\"}]}");
        }
        if (GameObject.Find("Run Camera") == null)
        {
            Track(new GameObject("Run Camera"));
        }
    }

    private GameObject Track(GameObject iObject)
    {
        mCreated.Add(iObject);
        return iObject;
    }

    private static object GetField(object iTarget, string iName)
    {
        return iTarget.GetType().GetField(iName, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(iTarget);
    }

    private static void SetField(object iTarget, string iName, object iValue)
    {
        iTarget.GetType().GetField(iName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(iTarget, iValue);
    }

    private static void SetStaticField(Type iType, string iName, object iValue)
    {
        iType.GetField(iName, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, iValue);
    }

    private void WritePng(string iPath, int iWidth, int iHeight)
    {
        // The signature and the IHDR size are all the engine stand-in reads of a PNG.
        List<byte> lBytes = new List<byte> { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R' };
        lBytes.AddRange(BitConverter.GetBytes(iWidth).Reverse());
        lBytes.AddRange(BitConverter.GetBytes(iHeight).Reverse());
        string lFile = Path.Combine(mResources, iPath + ".png");
        Directory.CreateDirectory(Path.GetDirectoryName(lFile));
        File.WriteAllBytes(lFile, lBytes.ToArray());
    }

    private void Write(string iPath, string iText)
    {
        string lFile = Path.Combine(mResources, iPath);
        Directory.CreateDirectory(Path.GetDirectoryName(lFile));
        File.WriteAllText(lFile, iText);
    }
}
