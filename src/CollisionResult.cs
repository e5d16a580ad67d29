/// <summary>
/// What a collision does to the runner and to the obstacle hit; RoadRunner applies it. Every
/// field left at its default changes nothing.
/// </summary>
public class CollisionResult
{
    public Obstacle obstacle;
    public Obstacle.CollisionRespounce obstacleResponse;
    public bool resetMonster;
    public bool disableShieldBoost;
    public RoadRunner.RailMovementState movementStateOverride;
    public float inertialMultiplier;
    public CharacterAvatar.DeadAnimationType animateAvatar;
    public bool animateBarrierJump;
    public RoadRunner.SideStepOverride sideStepOverride;
    public bool enableKnockOutFalling;
    public bool animateObstacleBounce;
    public bool animateMonsterPunch;
    public bool centerRunnerSidestep;
    public bool knockOutRunner;
    public bool forceInstantDeath;
}
