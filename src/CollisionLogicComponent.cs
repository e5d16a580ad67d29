using UnityEngine;

/// <summary>
/// Decides what a collision does from the runner's state at the moment of impact. Jumping passes a
/// barrier (with a bounce) and sliding passes a slide obstacle; any other hit by a harmful obstacle
/// is smashed by the monster, breaks the shield, or knocks the runner out. The end of the road
/// cannot be smashed: it knocks out even the monster, which turns back.
/// </summary>
public class CollisionLogicComponent
{
    private const float InertiaForward = 0.5f;
    private const float InertiaBackward = 0.3f;
    private const float InertiaRoadEnd = 0.2f;

    public class ProcessCollisionRequest
    {
        public Collision collision;
        public bool debugImmortality;
        public bool runnerHasShieldBoost;
        public bool runnerInMonsterMode;
        public bool runnerIsKnockedOut;
        public bool runnerIsSliding;
        public bool runnerIsJumping;
        public float runnerJumpHeight;
        public float runnerSidestep;
        public float runnerTileLength;
        public bool runnerHasBeenJumpingBeforeCollision;
    }

    /// <summary>
    /// Null when nothing happens: the runner is already down, or what was hit is no obstacle
    /// (ground, debris).
    /// </summary>
    public CollisionResult ProcessCollision(ProcessCollisionRequest iRequest)
    {
        if (iRequest.runnerIsKnockedOut || iRequest.collision == null)
        {
            return null;
        }

        Obstacle obstacle = iRequest.collision.collider.GetComponent<Obstacle>();
        if (obstacle == null)
        {
            return null;
        }

        CollisionResult result = ProcessImpact(obstacle.impact, iRequest);
        if (result != null)
        {
            result.obstacle = obstacle;
        }
        return result;
    }

    /// <summary>
    /// The runner reached the end of a tile whose turn was not taken.
    /// </summary>
    public CollisionResult ProcessEndOfTileCollision(ProcessCollisionRequest iRequest)
    {
        if (iRequest.runnerIsKnockedOut)
        {
            return null;
        }
        return ProcessImpact(Obstacle.ImpactType.RoadEnd, iRequest);
    }

    private CollisionResult ProcessImpact(Obstacle.ImpactType iImpact, ProcessCollisionRequest iRequest)
    {
        var result = new CollisionResult();

        switch (iImpact)
        {
            case Obstacle.ImpactType.LeftRailBump:
                result.sideStepOverride = RoadRunner.SideStepOverride.HitLeft;
                return result;

            case Obstacle.ImpactType.RightRailBump:
                result.sideStepOverride = RoadRunner.SideStepOverride.HitRight;
                return result;

            case Obstacle.ImpactType.Slip:
                if (iRequest.runnerIsJumping)
                {
                    return null;
                }
                if (iRequest.runnerInMonsterMode)
                {
                    return Smash(result);
                }
                // The runner slips on toward the side of the road it is already on.
                result.sideStepOverride = iRequest.runnerSidestep < 0
                    ? RoadRunner.SideStepOverride.HitRight
                    : RoadRunner.SideStepOverride.HitLeft;
                result.obstacleResponse = Obstacle.CollisionRespounce.Sliped;
                return result;

            case Obstacle.ImpactType.Barrier:
                // A jump, or a landing just before the hit, clears the barrier with a small bounce.
                if (iRequest.runnerIsJumping || iRequest.runnerHasBeenJumpingBeforeCollision)
                {
                    result.animateObstacleBounce = true;
                    result.obstacleResponse = Obstacle.CollisionRespounce.DisableCollisions;
                    return result;
                }
                break;

            case Obstacle.ImpactType.Slide:
                if (iRequest.runnerIsSliding)
                {
                    return null;
                }
                break;

            case Obstacle.ImpactType.Wall:
            case Obstacle.ImpactType.Fall:
            case Obstacle.ImpactType.RoadEnd:
                break;

            default:
                return null;
        }

        if (iImpact != Obstacle.ImpactType.RoadEnd)
        {
            if (iRequest.runnerInMonsterMode)
            {
                return Smash(result);
            }

            if (iRequest.runnerHasShieldBoost)
            {
                result.obstacleResponse = Obstacle.CollisionRespounce.DestroyedCollider;
                result.disableShieldBoost = true;
                return result;
            }

            if (iRequest.debugImmortality)
            {
                result.obstacleResponse = Obstacle.CollisionRespounce.DisableCollisions;
                return result;
            }
        }
        else if (iRequest.debugImmortality)
        {
            return null;
        }

        KnockOut(iImpact, iRequest, result);
        return result;
    }

    private CollisionResult Smash(CollisionResult iResult)
    {
        iResult.obstacleResponse = Obstacle.CollisionRespounce.DestroyedCollider;
        iResult.animateMonsterPunch = true;
        return iResult;
    }

    private void KnockOut(Obstacle.ImpactType iImpact, ProcessCollisionRequest iRequest, CollisionResult iResult)
    {
        iResult.knockOutRunner = true;
        iResult.obstacleResponse = Obstacle.CollisionRespounce.KnockedOut;
        // Only the end of the road knocks the monster out; it turns back before falling.
        iResult.resetMonster = iRequest.runnerInMonsterMode;

        switch (iImpact)
        {
            case Obstacle.ImpactType.Barrier:
                // Trips over the barrier: thrown up and tumbling forward.
                iResult.animateAvatar = CharacterAvatar.DeadAnimationType.TripFallFront;
                iResult.movementStateOverride = RoadRunner.RailMovementState.ImpactInertiaFront;
                iResult.inertialMultiplier = InertiaForward;
                iResult.animateBarrierJump = true;
                break;

            case Obstacle.ImpactType.Wall:
                iResult.animateAvatar = CharacterAvatar.DeadAnimationType.FallBack;
                iResult.movementStateOverride = RoadRunner.RailMovementState.ImpactInertiaBack;
                iResult.inertialMultiplier = InertiaBackward;
                break;

            case Obstacle.ImpactType.Slide:
                iResult.animateAvatar = CharacterAvatar.DeadAnimationType.HitHead;
                iResult.movementStateOverride = RoadRunner.RailMovementState.ImpactInertiaBack;
                iResult.inertialMultiplier = InertiaBackward;
                break;

            case Obstacle.ImpactType.Fall:
                // Falls into it: no landing, and no wait before death.
                iResult.animateAvatar = CharacterAvatar.DeadAnimationType.Fall;
                iResult.movementStateOverride = RoadRunner.RailMovementState.ImpactInertiaFront;
                iResult.inertialMultiplier = InertiaForward;
                iResult.enableKnockOutFalling = true;
                iResult.forceInstantDeath = true;
                break;

            case Obstacle.ImpactType.RoadEnd:
                iResult.animateAvatar = CharacterAvatar.DeadAnimationType.FallBack;
                iResult.movementStateOverride = RoadRunner.RailMovementState.Stopped;
                iResult.inertialMultiplier = InertiaRoadEnd;
                iResult.centerRunnerSidestep = true;
                break;
        }
    }
}
