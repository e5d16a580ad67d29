/*
 * Tests the collision logic directly and then the monster capture and a wall hit on the booted
 * game. The direct tests build a real contact by putting a physics body onto a test obstacle. Each
 * test feeds the resulting collision, with runner flags set on a request, into ProcessCollision or
 * ProcessEndOfTileCollision and checks the result. The booted-game tests drive a real run through
 * taps, touches and timed play, and read the runner's state afterwards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// The runner side of a run: what a collision does, as the collision logic answers the collision
/// the runner's body reports; and Igor's capture by the monster, played on the booted game.
/// </summary>
public class RunnerTests : IDisposable
{
    /// <summary>
    /// Every object a test creates is recorded here, so Dispose can remove it and the next test's
    /// body touches nothing left behind.
    /// </summary>
    private readonly List<GameObject> mCreated = new List<GameObject>();
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own logic component.
    /// </summary>
    private readonly CollisionLogicComponent mLogic = new CollisionLogicComponent();

    public void Dispose()
    {
        // Unity's Destroy takes effect at the end of a frame, so one more frame is run after the
        // loop to clear the scene before the next test.
        foreach (GameObject lObject in mCreated)
        {
            GameObject.Destroy(lObject);
        }
        Host.Frame(1f / 60f);
    }

    // ==== Collisions =========================================================================

    [Fact]
    public void HarmfulHitsKnockTheRunnerOutEachInItsWay()
    {
        TestObstacle lObstacle;
        // One collision serves every case below: the logic reads the impact from the obstacle on
        // each call, so changing impactType changes the case.
        Collision lCollision = HitObstacle(out lObstacle);

        lObstacle.impactType = Obstacle.ImpactType.Wall;
        // Request sets only the collision, so every runner flag is false: on the ground, not
        // jumping, unshielded and human.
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
        // The same request is reused further down against the slide obstacle, to show that a jump
        // only clears barriers.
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
        // A null result means the collision has no effect at all, not even on the obstacle.
        Assert.Null(mLogic.ProcessCollision(lSliding));
        // Jumping is not the move for a slide obstacle.
        Assert.True(mLogic.ProcessCollision(lJumping).knockOutRunner);

        lObstacle.impactType = Obstacle.ImpactType.Slip;
        // A slip lets a jumping runner through untouched.
        Assert.Null(mLogic.ProcessCollision(lJumping));

        lObstacle.impactType = Obstacle.ImpactType.Harmless;
        // Harmless obstacles give no result whatever the runner is doing.
        Assert.Null(mLogic.ProcessCollision(Request(lCollision)));
    }

    [Fact]
    public void ShieldBreaksInsteadOfTheRunner()
    {
        TestObstacle lObstacle;
        Collision lCollision = HitObstacle(out lObstacle);
        var lShielded = Request(lCollision);
        // Only the shield flag is set, so the runner is on the ground and would be knocked out by
        // the wall without it.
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

        // In monster mode, wall, barrier and slip all end the same way: the obstacle is destroyed
        // and the shield is left untouched.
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

        // A sidestep of +0.2 gives HitLeft and -0.2 gives HitRight, so the sign of runnerSidestep
        // picks the side of the push.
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
        // The end of a tile needs no collision, so the request carries null.
        CollisionResult lResult = mLogic.ProcessEndOfTileCollision(Request(null));
        Assert.True(lResult.knockOutRunner);
        Assert.True(lResult.centerRunnerSidestep);
        Assert.Equal(RoadRunner.RailMovementState.Stopped, lResult.movementStateOverride);
        // For a runner who is not a monster, resetMonster stays false; the monster case below sets
        // it.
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

        // Once knocked out, the runner gets no result from either kind of collision.
        Assert.Null(mLogic.ProcessCollision(lKnockedOut));
        Assert.Null(mLogic.ProcessEndOfTileCollision(lKnockedOut));

        // A collider with no Obstacle component counts as no obstacle. It sits at 1500 rather than
        // 1000, so the new body touches only the ground and not the obstacle made above.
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
        // The obstacle stops colliding instead of being destroyed, and the road's end gives
        // nothing at all.
        Assert.Equal(Obstacle.CollisionRespounce.DisableCollisions, lResult.obstacleResponse);
        Assert.Null(mLogic.ProcessEndOfTileCollision(lImmortal));
    }

    // ==== Igor ===============================================================================

    [Collection(BootedGame.Collection)]
    public class OnTheBootedGame
    {
        [Fact]
        public void OnlyAMonsterSpedUpByTapsCatchesIgorAndOnceAMonsterModeForOneReward()
        {
            int lRewards = 0;
            // Counts each capture reward the shop raises; the handler is removed in finally, so a
            // failed assertion leaves no handler behind for other tests in the collection.
            Action<List<CastleManager.PriceConstructor>> lCount = _rewards => lRewards++;
            ShopManager.MonsterCaptureRewarded += lCount;
            try
            {
                RoadRunner lRunner = BootedGame.StartRun();
                // Turns are taken automatically, so the run lasts through the several seconds
                // played here.
                lRunner.mAutoTurn = true;
                CatchRunner lIgor = CommonObjects.catchRunner;

                // The runner never catches him, nor does a monster that runs no faster than he does.
                BootedGame.Play(5f);
                TurnIntoTheMonster(lRunner);
                BootedGame.Play(3f);
                // A monster that is not tapped has still not caught him after three seconds.
                Assert.Equal(CatchRunner.Status.Running, lIgor.status);

                // Taps speed the monster up until it catches him, once however long it taps on;
                // human again, the runner has him back ahead, and the next monster mode catches him again.
                TapUntilTheMonsterModeEnds(lRunner);
                Assert.Equal(1, lRewards);
                // A tenth of a second after the mode ends, he is running again, ready to be caught
                // by the next monster mode.
                BootedGame.Play(0.1f);
                Assert.Equal(CatchRunner.Status.Running, lIgor.status);
                TurnIntoTheMonster(lRunner);
                TapUntilTheMonsterModeEnds(lRunner);
                Assert.Equal(2, lRewards);
                BootedGame.EndRun();
            }
            finally
            {
                ShopManager.MonsterCaptureRewarded -= lCount;
            }
        }

        [Fact]
        public void AWallHitJustPastATurnsExitThrowsTheRunnerBackOntoTheExitRail()
        {
            RoadRunner lRunner = BootedGame.StartRun();
            lRunner.mAutoTurn = true;
            // The exit rail is longer than its turn tile's main rail.
            BezierCurve lExit = null;
            Tile lTurn = null;
            // Waits up to 60 seconds for a tile the path controller reports as a turn whose rail
            // is not its main rail, then keeps that exit rail and tile for the assertions.
            BootedGame.PlayUntil(() => CommonObjects.pathController.GetTile(lRunner.tileIndex, out lExit, out lTurn) == RoadBuilder.TileRequestResult.Success
                && lTurn.type == Tile.TileType.Turn && lExit != lTurn.mainRail, 60f, "a turn's exit");
            int lIndex = lRunner.tileIndex;
            // The runner is past the exit once its tile index grows beyond the turn's index.
            BootedGame.PlayUntil(() => lRunner.tileIndex > lIndex, 10f, "the rail after the exit");

            // Killable for this run (the next run takes the debug control again).
            lRunner.mUnkillable = false;
            GameObject lWall = new GameObject("Wall");
            lWall.AddComponent<BoxCollider>();
            lWall.AddComponent<TestObstacle>().impactType = Obstacle.ImpactType.Wall;
            // The wall is placed on the runner's own position, so the next frames of physics give
            // the wall hit.
            lWall.transform.position = lRunner.avatarPosition;
            BootedGame.Play(1f);
            GameObject.Destroy(lWall);

            // Thrown back a little way, he lies near the end of the exit.
            Assert.True(lRunner.knockedOut);
            Assert.Same(lExit, lRunner.activeRail);
            // With an exit rail 20 long, he must end between 19.5 and 19.9 along it: thrown back
            // onto the exit, not left on the next rail.
            Assert.InRange(lRunner.tileLength, lExit.mLength - 0.5f, lExit.mLength - 0.1f);
            // Taps through the resurrection menu and closes it, then plays a second, so the run is
            // left in the state this test began from.
            BootedGame.Tap("Gui Resurrection Menu Button");
            BootedGame.Tap("Button_Close_Inactive");
            BootedGame.Play(1f);
        }

        /// <summary>Three quick taps on the monster button fill its charge.</summary>
        private static void TurnIntoTheMonster(RoadRunner iRunner)
        {
            for (int i = 0; i < 3; i++)
            {
                BootedGame.Tap("Gui Monster Button Charges");
            }
            // The mode must start within a second of the taps, or the wait fails.
            BootedGame.PlayUntil(() => iRunner.isInMonsterMode, 1f, "the monster");
        }

        private static void TapUntilTheMonsterModeEnds(RoadRunner iRunner)
        {
            // At most 400 touches at the screen's centre, so a monster mode that never ends fails
            // the assertion below instead of looping forever.
            for (int i = 0; i < 400 && iRunner.isInMonsterMode; i++)
            {
                BootedGame.Touch(new Vector2(Screen.width / 2f, Screen.height / 2f), Vector2.zero);
            }
            Assert.False(iRunner.isInMonsterMode);
        }
    }

    // ==== Helpers ============================================================================

    /// <summary>
    /// An obstacle whose impact the test sets.
    /// </summary>
    private class TestObstacle : Obstacle
    {
        /// <summary>
        /// Read through the impact override, so a test can change the obstacle's kind between
        /// calls.
        /// </summary>
        public ImpactType impactType;

        public override bool enabled { get; set; }
        public override ObstacleType genericType { get { return ObstacleType.Static; } }
        public override ImpactType impact { get { return impactType; } }
        public override Mesh mesh { get { return null; } }
        public override Renderer obstacleRenderer { get { return null; } }
        /// <summary>
        /// The callbacks do nothing, so what a test checks is only the result the collision logic
        /// returns.
        /// </summary>
        public override void ObsticleUpdate(float iDeltaTime) { }
        public override void OnCollidedByRunner(CollisionRespounce iResponse, Collision iCollision) { }
        public override void onPathPlacement() { }
        public override void onRelease() { }
    }

    private static CollisionLogicComponent.ProcessCollisionRequest Request(Collision iCollision)
    {
        // Every other request field keeps its default, so a test sets only the flags its case
        // needs.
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
        // All obstacles sit at (1000, 0, 1000); Dispose clears each test's obstacle before the
        // next one is made.
        return Hit(lObstacle, new Vector3(1000f, 0f, 1000f));
    }

    private Collision Hit(GameObject iTarget, Vector3 iPosition)
    {
        iTarget.transform.position = iPosition;
        var lHits = new List<Collision>();
        // The body passes each collision it reports to the list, so the frame below fills it.
        RigidbodyController lBody = RigidbodyController.Create(lHits.Add);
        Track(lBody.gameObject);
        lBody.position = iPosition;
        // One 60th of a second of physics is enough for the body, placed on the target, to report
        // the contact.
        Host.Frame(1f / 60f);
        // Exactly one contact, with the target itself, is required; a stray collider at the same
        // spot would fail here.
        Assert.Single(lHits);
        Assert.Same(iTarget, lHits[0].collider.gameObject);
        return lHits[0];
    }

    private GameObject Track(GameObject iObject)
    {
        mCreated.Add(iObject);
        return iObject;
    }
}
