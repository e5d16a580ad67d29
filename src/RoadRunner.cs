/*
 * Moves a player character along a chain of rail curves that a road builder supplies, and combines
 * forward travel, side-stepping, jumping, sliding, collision responses and death into one
 * per-frame Update. Progress is kept as a distance along the active rail plus a tile index. The
 * tile's TransformRail turns these into a world position and angle, and the rigidbody and visible
 * avatar follow that point with a lateral offset. Collisions reported by the rigidbody controller
 * callback, and end-of-tile blocks, go to a collision logic component; its result is then applied
 * as state changes. mPathController must be assigned from outside, and StartRun or
 * RessurectionReset must fetch a first rail before Running updates move the runner.
 */
using System;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class RoadRunner
{
    /// <summary>
    /// Chooses how rail progress advances each frame in UpdateRailMovement. Running adds
    /// speed-based steps, Stopped keeps re-evaluating the same distance, and both inertia states
    /// slide forward or back by a decaying mImpactInertia. None shares value 0 with Running.
    /// </summary>
    public enum RailMovementState
    {
        Running = 0,
        Stopped,
        ImpactInertiaBack,
        ImpactInertiaFront,

        StateCount,
        None = Running
    }

    /// <summary>
    /// OnGround pins the rigidbody to rail height with zero velocity. Jumping lets it move under
    /// its own velocity until it comes back to rail height. UpdateGravityState neither lands nor
    /// zeroes velocity in KnockOutFalling; Reset or a barrier jump result leaves it.
    /// </summary>
    private enum GravityState
    {
        OnGround = 0,
        Jumping,
        KnockOutFalling
    }

    /// <summary>
    /// Lateral offset for a full side-step input: the target offset is input times this, so an
    /// input of 1 targets 0.43 and an input of -1 targets -0.43.
    /// </summary>
    public const float RoadWidth = 0.43f;
    public const float InitialSpeed = 5.5f;
    /// <summary>
    /// RailMovementRunning raises speed by 4 per second while it is below InitialSpeed, so a slow
    /// start at 0.2 reaches 5.5 after roughly 1.3 seconds.
    /// </summary>
    public const float SlowStartSpeed = 0.2f;
    /// <summary>
    /// Seconds from knockout to death. While still sliding in an inertia state,
    /// UpdateBehaviourRunning waits three times this, i.e. 6 seconds.
    /// </summary>
    private const float KnockOutTimeBeforeDeath = 2.0f;
    /// <summary>
    /// Compared against a squared distance, so a turn is accepted only within 4 units of the turn
    /// point.
    /// </summary>
    private const float TurnProximitySqrDistanceMax = 16;
    private const float JumpVelocity = 5.85f;
    /// <summary>
    /// Duration in seconds of the shield boost; shieldBoostProgression divides the elapsed timer by
    /// this.
    /// </summary>
    private const float ShieldBoostEffectLength = 5.0f;
    /// <summary>
    /// Minimum seconds between slide starts. UpdateGravityState also multiplies the reflected
    /// velocity by this value when a bounce rebounds.
    /// </summary>
    private const float SlidingRepeatMinimumTime = 0.7f;
    /// <summary>
    /// Seconds a slide lasts before UpdateSliding clears mSliding.
    /// </summary>
    private const float SlidingTime = 0.8f;

    /// <summary>
    /// Forces the lateral target regardless of input in UpdateSideStep. HitLeft drives toward
    /// +RoadWidth, HitRight toward -RoadWidth and Center toward 0.
    /// </summary>
    public enum SideStepOverride
    {
        None = 0,
        HitLeft,
        HitRight,
        Center
    }

    /// <summary>
    /// Values stored in mQueuedMovementAction. ExecuteQueuedAction only runs Jump and Slide, and it
    /// logs and drops the turn values.
    /// </summary>
    public enum MovementAction
    {
        None = 0,
        Jump,
        Slide,
        MonsterTransform,
        TurnLeft,
        TurnRight
    }

    /// <summary>
    /// Changing the value through behaviourState runs OnBehaviourStateChange. UpdateBehaviour
    /// throws for None and StateCount, so one of the other three must be set before Update.
    /// </summary>
    public enum BehaviourState
    {
        None = 0,
        MenuIdle,
        Running,
        Dead,

        StateCount
    }

    /// <summary>
    /// Not assigned in the constructor. It must be set before StartRun, because GetNextRail and the
    /// turn logic query it.
    /// </summary>
    public RoadBuilder mPathController;
    public readonly MonsterComponent mMonsterComponent;
    private readonly CollisionLogicComponent mCollisionLogicComponent;
    private readonly RigidbodyController mRigidbody;
    private MonsterAvatar mMonsterAvatar;
    private CharacterAvatar mCharacterAvatar;
    private readonly SceneCamera mSceneCamera;

    private SessionStats mActiveSessionStats;
    private CharacterAvatar mAvatar;

    private BehaviourState mBehaviourState;
    private RailMovementState mRailMovementState;
    private GravityState mGravityState;
    private AvatarShadow mShadow;

    /// <summary>
    /// Turn chosen by input or auto-turn. It waits here until RailMovementRunning sees the runner
    /// pass the turn point. It is cleared on every behaviour change and in Reset.
    /// </summary>
    private RoadBuilder.RailTurn mTurnIntension;

    private float mSpeed;

    private SideStepOverride mSideStepOverride;
    /// <summary>
    /// Seconds the runner has stayed pushed to the hit side. After 1.1 seconds the override is
    /// released.
    /// </summary>
    private float mSideStepOverrideHold;
    /// <summary>
    /// One-shot callback run the first frame the override reaches its side, then cleared.
    /// </summary>
    private Action mSideStepOverrideFinalizationAction;  

    /// <summary>
    /// Latest side-step input, scaled by RoadWidth into the lateral target. It keeps its last value
    /// while knocked out because new input is ignored then.
    /// </summary>
    private float mSideStepPositionInput;
    /// <summary>
    /// Current lateral offset, applied as a local z translation after the rail rotation for both
    /// the rigidbody and the avatar.
    /// </summary>
    private float mSideStepPosition;

    private Vector3 mRailPosition;
    private float mRailAngle;

    private Tile mActiveTile;
    private BezierCurve mActiveRail;
    /// <summary>
    /// Starts at -1 so the first GetNextRail requests index 0.
    /// </summary>
    private int mActiveTileIndex = -1;
    /// <summary>
    /// Distance travelled along the active rail, not the rail's length. tileLength exposes it, and
    /// it is passed to TransformRail and to collision requests.
    /// </summary>
    private float mActiveTileLength;

    private AnimationCurve mSideStepSmoothCurve;
    private AnimationCurve mSlideSpeedIncreaseCurve;
    private AnimationCurve mSpeedIncreaseConfig;
    private AnimationCurve MenuRunPositionBlendAnimation;
    /// <summary>
    /// Velocity and time captured by OnLanding. A knockout fall within 0.1 seconds of landing
    /// reuses this velocity, and the collision request uses the time.
    /// </summary>
    private Vector3 mRigidbodyVelocityBeforeLanding;
    private float mLastLandingTime;
    /// <summary>
    /// Scale that UpdateAvatarScale approaches gradually; OnBehaviourStateChange sets it to the run
    /// scale for every state except MenuIdle.
    /// </summary>
    private float mTargetAvatarScale;

    private PickUpManager mPickUpManager;
    private bool mKnockedOut;
    /// <summary>
    /// Speed in units per second used by the inertia states. It is reduced each frame until it
    /// falls below 0.02, which stops the runner.
    /// </summary>
    private float mImpactInertia;
    private float mTimeSinceKnockedOut;
    private MovementAction mQueuedMovementAction;
    private bool mSliding;
    private float mSlideStartTime;
    /// <summary>
    /// Time of the slide curve's last key; after that much slide time the speed multiplier falls
    /// back to 1.
    /// </summary>
    private float mSlideSpeedIncreaseCurveMaxTime;
    private float mJumpStartTime;
    private bool mInTileShadow;
    /// <summary>
    /// Smoothed 0 to 1 factor of how much the runner is inside a tile's shadow, fed to the avatar
    /// and the ground shadow alpha.
    /// </summary>
    private float mInTileShadowValue;
    public bool mAutoTurn;
    public bool mUnkillable;
    private bool mShieldBoostActive;
    private float mShieldBoostTimer;
    private string mCharacterAvatarName;
    private string mMonsterAvatarName;

    /// <summary>
    /// Set by StartRun when asked to blend. UpdateAvatarMovement then eases the avatar from the
    /// menu spot to the rail position while the timer runs from 0 past 1.
    /// </summary>
    private bool mBlendRailPositionWithMenuPosition;
    private float mBlendRailPositionWithMenuPositionTime;
    private FxShieldBoost mShieldActiveFx;
    private bool mBouncing;

    /// <summary>
    /// Signature of runnerDied, which OnBehaviourStateChange raises on entering Dead.
    /// </summary>
    public delegate void RunnerDiedHendler ();
    /// <summary>
    /// Signature of broadcastTrigger, which OnChangeTile raises with the trigger id of a tile's
    /// broadcast instruction.
    /// </summary>
    public delegate void BroadcastTriggerHandler (int Id);

    public event RunnerDiedHendler runnerDied;
    public event BroadcastTriggerHandler broadcastTrigger;

    /// <summary>
    /// The avatars come first through the property setters, which read mMonsterComponent as null,
    /// so isInMonsterMode is false here. SetActiveAvatar runs before mRigidbody exists, so its
    /// UpdateAvatarMovement call returns early. The rigidbody gets ProcessCollision as its
    /// callback, and the monster component gets SetMonsterAvatar to swap avatars.
    /// </summary>
    public RoadRunner(SceneCamera iSceneCamera)
    {
        mSceneCamera = iSceneCamera;

        characterAvatar = ProfileManager.profile.activeCharacterAvatar;
        monsterAvatar = ProfileManager.profile.activeMonsterAvatar;

        // Both avatars start hidden; the character setter has already made the character the
        // active avatar through SetActiveAvatar.
        mCharacterAvatar.renderingEnable = false;
        mMonsterAvatar.renderingEnable = false;

        SetActiveAvatar(mCharacterAvatar);

        mRigidbody = RigidbodyController.Create(ProcessCollision);
        mShadow = AvatarShadow.Create();
        mMonsterComponent = new MonsterComponent(this, SetMonsterAvatar);

        mCollisionLogicComponent = new CollisionLogicComponent();

        LoadCurveConfigs();
    }

    #region Properties

    /// <summary>
    /// The avatar currently in use, either the character or the monster, as swapped by
    /// SetActiveAvatar.
    /// </summary>
    public CharacterAvatar avatar
    {
        get { return mAvatar; }
    }

    public MonsterAvatar monster
    {
        get { return mMonsterAvatar; }
    }

    public string characterAvatar 
    {
        // Returns the stored name, which becomes the fallback name when the requested avatar could
        // not be found.
        get
        {
            return mCharacterAvatarName;
        }
        set
        {
            // Setting the current name again returns early, so the avatar is not rebuilt.
            if (value != null && value.Equals(mCharacterAvatarName))
                return;

            mCharacterAvatarName = value;

            CharacterAvatar avatar = Database.Characters.GetAvatar(value);

            // The old character is destroyed only when the new lookup succeeds. On failure the
            // fallback avatar and name are used, and that name is what gets stored in the profile.
            if (avatar != null)
            {
                if (mCharacterAvatar != null)
                {
                    mCharacterAvatar.Destroy();
                    mCharacterAvatar = null;
                }
                mCharacterAvatar = avatar;
            }
            else
            {
                mCharacterAvatar = Database.Characters.GetAvatar("Zombie_Base_M");
                mCharacterAvatarName = "Zombie_Base_M";
            }

            ProfileManager.profile.activeCharacterAvatar = mCharacterAvatarName;

            // Makes the character the active avatar even while in monster mode; SetActiveAvatar
            // applies scale and run speed for the current behaviour state.
            SetActiveAvatar(mCharacterAvatar);
        }
    }

    public string monsterAvatar
    {
        get
        {
            return mMonsterAvatarName;
        }
        // Unlike the character setter, this does not activate the avatar; it only loads it and
        // shows it if monster mode is already on.
        set
        {
            if (value != null && value.Equals(mMonsterAvatarName))
                return;

            mMonsterAvatarName = value;
            MonsterAvatar avatar = Database.Characters.GetAvatar(value) as MonsterAvatar;

            if (avatar != null)
            {
                if (mMonsterAvatar != null)
                {
                    mMonsterAvatar.Destroy();
                    mMonsterAvatar = null;
                }
                mMonsterAvatar = avatar;
            }
            else
            {
               mMonsterAvatar = Database.Characters.GetAvatar("Mutant_01") as MonsterAvatar;
               mMonsterAvatarName = "Mutant_01";
            }

            // During construction this is false, because isInMonsterMode returns false while
            // mMonsterComponent is still null.
            mMonsterAvatar.renderingEnable = isInMonsterMode;
            ProfileManager.profile.activeMonsterAvatar = mMonsterAvatarName;     
        }
    }

    public float tileLength
    {
        get { return mActiveTileLength; }
    }

    public int tileIndex
    {
        get { return mActiveTileIndex; }
    }

    public BezierCurve activeRail
    {
        get { return mActiveRail; }
    }

    public BehaviourState behaviourState
    {
        get { return mBehaviourState; }
        // Only real changes run OnBehaviourStateChange; assigning the current value has no side
        // effects.
        set
        {
            if (mBehaviourState == value) return;
            mBehaviourState = value;
            OnBehaviourStateChange(mBehaviourState);
        }
    }

    public Vector3 avatarPosition
    {
        get { return mAvatar.transform.position; }
    }

    public Vector3 railPosition
    {
        get { return mRailPosition; }
    }

    public bool knockedOut
    {
        get { return mKnockedOut; }
    }

    /// <summary>
    /// Guards against being read before the constructor has created the monster component.
    /// </summary>
    public bool isInMonsterMode
    {
        get
        {
            if (mMonsterComponent == null) return false;
            return mMonsterComponent.isInMonsterMode;
        }
    }

    public bool isJumping
    {
        get { return mGravityState == GravityState.Jumping; }
    }

    public bool isSliding
    {
        get { return mSliding; }
    }

    public bool isShieldBoostEnabled
    {
        get { return mShieldBoostActive; }
    }

    /// <summary>
    /// Ranges from 0 to 1 while active; for example 2.5 seconds into the 5-second boost gives 0.5.
    /// It returns 0 when inactive.
    /// </summary>
    public float shieldBoostProgression
    {
        get
        {
            if (!isShieldBoostEnabled) return 0.0f;
            return mShieldBoostTimer / ShieldBoostEffectLength;
        }
    }

    /// <summary>
    /// Height of the rigidbody above the rail point. UpdateRigidbodyPosition pins y to the rail on
    /// the ground, so it is 0 there.
    /// </summary>
    public float jumpHeight
    {
        get { return mRigidbody.position.y - mRailPosition.y; }
    }

    public float speed
    {
        get { return mSpeed; }
        // Changes smaller than 0.001 are ignored and not forwarded to the avatar's run speed.
        set
        {
            if (Math.Abs(mSpeed - value) < 0.001f) return;
            mSpeed = value;
            mAvatar.SetRunSpeed(value);
        }
    }
    #endregion
        
    #region Public methods

    public Vector3 InverseTransformPoint(Vector3 iPoint)
    {
        return mAvatar.transform.InverseTransformPoint(iPoint);
    }

    public Vector3 InverseTransformDirection(Vector3 Direction)
    {
        return mAvatar.transform.InverseTransformDirection(Direction);
    }
    
    /// <summary>
    /// Reset puts the index back to -1 before the Running transition sets speed to InitialSpeed;
    /// GetNextRail then loads rail 0. The slow-start speed is applied after that transition so it
    /// is not overwritten. If the state was already Running, the setter skips
    /// OnBehaviourStateChange, but Reset still clears the knockout flag.
    /// </summary>
    public void StartRun(SessionStats iSessionStats, bool iSlowStart, bool iBlendMenuPositionStart = false)
    {
        Reset();
        behaviourState = BehaviourState.Running;
        GetNextRail();

        if (iSlowStart)
        {
            speed = SlowStartSpeed;
        }

        mActiveSessionStats = iSessionStats;
        mMonsterComponent.Start();

        mAvatar.AnimateStartRun();

        if (iBlendMenuPositionStart)
        {
            mBlendRailPositionWithMenuPosition = true;
            mBlendRailPositionWithMenuPositionTime = 0;
        }
    }

    /// <summary>
    /// Same reset as StartRun, but the fog switches with animation and progress starts halfway
    /// along the tile. For a tile length of 20 the runner starts at distance 10. The halfway point
    /// uses the tile's length, not the rail's mLength.
    /// </summary>
    public void RessurectionReset()
    {
        Reset();
        behaviourState = BehaviourState.Running;

        GetNextRail();
        mSceneCamera.SwitchFog(mActiveTile.Set, iAnimate: true);
        mActiveTileLength = mActiveTile.length * 0.5f;
        mAvatar.AnimateRun(true);
    }

    /// <summary>
    /// Order matters. Rail movement sets this frame's rail point before side-step and gravity place
    /// the rigidbody. The avatar then follows the updated rigidbody, and the shadows read the final
    /// avatar position.
    /// </summary>
    public void Update(float iDeltaTime)
    {
        UpdateBehaviour(iDeltaTime);
        UpdateRailMovement(iDeltaTime);
        UpdateSideStep(iDeltaTime);
        UpdateJumping(iDeltaTime);
        UpdateSliding();
        UpdateAvatarScale(iDeltaTime);

        mMonsterComponent.Update(iDeltaTime);

        UpdateShieldBoost(iDeltaTime);

        UpdateAvatarMovement(iDeltaTime);
        UpdateGroundShadow();
        UpdateTileShadow(iDeltaTime);
    }

    private void UpdateAvatarScale(float iDeltaTime)
    {
        // Skipped in the menu, where OnBehaviourStateChange sets the menu scale directly, and in
        // monster mode.
        if (behaviourState == BehaviourState.MenuIdle || isInMonsterMode) return;

        if (mTargetAvatarScale != avatar.scale)
        {
            // Moves 0.03 per second, so growing from 1.00 to 1.06 takes about 2 seconds.
            avatar.scale = Mathf.MoveTowards(avatar.scale, mTargetAvatarScale, iDeltaTime * 0.03f);
        }
    }

    public void TransformInToMonster()
    {
        mMonsterComponent.TransformInToMonster();
    }

    public void ProcessTouchInput(Touch iTouch)
    {
        mMonsterComponent.ProcessTouchInput(iTouch);
    }

    public void ProcessSideStepMovementInput(float iUnscaledValue)
    {
        // While knocked out the previous input is kept, not cleared.
        if (mKnockedOut) return;
        mSideStepPositionInput = iUnscaledValue;
    }

    /// <summary>
    /// A turn request that TryTurn rejects becomes a rail bump toward that side. Values outside the
    /// handled set throw.
    /// </summary>
    public void ProcessMovementActionInput(InputProcessor.InterpretedAction iMovementAction)
    {
        if (mKnockedOut) return;

        switch (iMovementAction)
        {
            case InputProcessor.InterpretedAction.None:
                break;

            case InputProcessor.InterpretedAction.Jump:
                Jump();
                break;

            case InputProcessor.InterpretedAction.Slide:
                Slide();
                break;

            case InputProcessor.InterpretedAction.TurnLeft:
                if (!TryTurn(RoadBuilder.RailTurn.Left))
                {
                    ProcessRailBump(Obstacle.ImpactType.LeftRailBump);
                }
                break;

            case InputProcessor.InterpretedAction.TurnRight:
                if (!TryTurn(RoadBuilder.RailTurn.Right))
                {
                    ProcessRailBump(Obstacle.ImpactType.RightRailBump);
                }
                break;

            case InputProcessor.InterpretedAction.MutantTrtansform:
                mMonsterComponent.IncrementCharge(MonsterComponent.ChargeIncrementType.Tap);
                break;

            case InputProcessor.InterpretedAction.Debug_Suicide:
                if (Debug.isDebugBuild) Kill();
                break;

            default:
                throw new ArgumentOutOfRangeException("iMovementAction", iMovementAction, null);
        }
    }

    /// <summary>
    /// Calling this again while active restarts the timer; the effect is spawned only when none
    /// exists.
    /// </summary>
    public void InitializeShieldBoost()
    {
        mShieldBoostActive = true;
        mShieldBoostTimer = 0;
        if (mShieldActiveFx == null)
            mShieldActiveFx = CommonObjects.fxManager.Spawn (FxBase.FxType.ShieldBoost, null) as FxShieldBoost;
    }

    /// <summary>
    /// Entering Dead through the setter stops rail movement and raises runnerDied, unless the state
    /// was already Dead.
    /// </summary>
    public void Kill()
    {
        mKnockedOut = true;
        mAvatar.AnimateDead(CharacterAvatar.DeadAnimationType.Fall);
        behaviourState = BehaviourState.Dead;
    }

    #endregion

    #region Update

    private void UpdateShieldBoost(float iDeltaTime)
    {
        if (!mShieldBoostActive) return;

        mShieldBoostTimer += iDeltaTime;

        // The shield effect is hidden while in monster mode and shown again afterwards.
        if (mShieldActiveFx != null) {
            mShieldActiveFx.hidden = isInMonsterMode;
        }

        // At timeout the effect plays its timeout end animation and the reference is dropped, so a
        // later boost spawns a new one.
        if (mShieldBoostTimer >= ShieldBoostEffectLength)
        {
            mShieldBoostActive = false;
            if (mShieldActiveFx != null)
            {
                mShieldActiveFx.EndAnimation(FxShieldBoost.EndAnimationType.BoostTimeOut);
                mShieldActiveFx = null;
            }
        }
    }

    private void UpdateSideStep(float iDeltaTime)
    {
        // The menu always holds the runner centred.
        if (behaviourState == BehaviourState.MenuIdle)
        {
            mSideStepPosition = 0;
            return;
        }

        // A knocked-out runner keeps its offset unless an override is centring it.
        if (knockedOut && mSideStepOverride != SideStepOverride.Center)
        {
            return;
        }

        float sideStepSmooth = 1;
        float targetSideStepValue;

        // An override replaces input as the target and moves 1.3 times faster.
        if (mSideStepOverride != SideStepOverride.None)
        {
            float sideStepOverrideMultiplyer = 0;
            sideStepSmooth = 1.3f;

            if (mSideStepOverride == SideStepOverride.HitLeft)
            {
                sideStepOverrideMultiplyer = 1;
            }
            else if (mSideStepOverride == SideStepOverride.HitRight)
            {
                sideStepOverrideMultiplyer = -1;
            } 
            else if (mSideStepOverride == SideStepOverride.Center)
            {
                sideStepOverrideMultiplyer = 0;
            }
            targetSideStepValue = sideStepOverrideMultiplyer * RoadWidth;
        }
        else
        {
            targetSideStepValue = mSideStepPositionInput * RoadWidth;
        }

        // The step comes from the smoothing curve evaluated at the remaining distance, so it
        // changes as the offset nears the target. It is not multiplied by iDeltaTime, so it is
        // applied per frame. The sign of the difference picks the direction.
        float sideStepChange = mSideStepPosition - targetSideStepValue;
        float sideStepStep = mSideStepSmoothCurve.Evaluate(Mathf.Abs(sideStepChange)) * sideStepSmooth;
        if (sideStepChange < 0)
        {
            mSideStepPosition += sideStepStep;
        }
        else
        {
            mSideStepPosition -= sideStepStep;
        }

        if (mSideStepOverride != SideStepOverride.None)
        {
            // 0.28 of the 0.43 road width counts as having reached the hit side. From then on the
            // hold time accumulates, the finalization callback fires once, and after 1.1 seconds
            // the override is released.
            if ((mSideStepOverride == SideStepOverride.HitLeft && mSideStepPosition > 0.28f) ||
                (mSideStepOverride == SideStepOverride.HitRight && mSideStepPosition < -0.28f))
            {
                mSideStepOverrideHold += iDeltaTime;
                if (mSideStepOverrideFinalizationAction != null)
                {
                    mSideStepOverrideFinalizationAction();
                    mSideStepOverrideFinalizationAction = null;
                }
                if (mSideStepOverrideHold >= 1.1f)
                {
                    mSideStepOverride = SideStepOverride.None;
                    mSideStepOverrideHold = 0;
                }
            }
            else if (mSideStepOverride == SideStepOverride.Center)
            {
                // A centring override ends once the offset is within 0.05 of the middle.
                if (Mathf.Abs(mSideStepPosition) < 0.05f)
                {
                    mSideStepOverride = SideStepOverride.None;
                }
            }
        }
    }

    private void UpdateBehaviour(float iDeltaTime)
    {
        switch (behaviourState)
        {
            case BehaviourState.MenuIdle:
            {
                UpdateBehaviourMenuIdle();
                break;
            }
            case BehaviourState.Running:
            {
                UpdateBehaviourRunning(iDeltaTime);
                break;
            }
            case BehaviourState.Dead:
            {
                break;
            }
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private void UpdateBehaviourRunning(float iDeltaTime)
    {
        // With a knockout at time 0, a runner that has stopped dies just after 2 seconds. One
        // still in an inertia state dies just after 6 seconds, or after 2 if it stops between
        // those times.
        if (mKnockedOut)
        {
            mTimeSinceKnockedOut += iDeltaTime;
            if (mTimeSinceKnockedOut > KnockOutTimeBeforeDeath)
            {
                if (mRailMovementState == RailMovementState.ImpactInertiaBack ||
                    mRailMovementState == RailMovementState.ImpactInertiaFront)
                {
                    if (mTimeSinceKnockedOut > KnockOutTimeBeforeDeath * 3)
                    {
                        behaviourState = BehaviourState.Dead;
                    }
                }
                else
                {
                    behaviourState = BehaviourState.Dead;
                }
            }
        }
    }

    /// <summary>
    /// Places the runner at the menu set's location plus the avatar's own adjustment. It clears the
    /// active tile, so RailMovementStopped does nothing and the tile shadow turns off.
    /// </summary>
    private void UpdateBehaviourMenuIdle()
    {
        MenuSetData menuSet = CommonObjects.menuEnvironment.menuSetData;

        mActiveTile = null;

        if (menuSet != null)
        {
            mSideStepPosition = 0;

            mRailPosition = menuSet.PlayerCharacterLocation + mAvatar.mData.menuPositionAdjustment;
            mRailAngle = menuSet.PlayerCharacterRotation;
        }
        else
        {
            Debug.LogError("RoadRuner: UpdateBehaviourMenuIdle unable to het MenuSetData to apply character position!");
        }
    }

    /// <summary>
    /// Every change clears the pending turn. Running clears the knockout and sets InitialSpeed.
    /// MenuIdle performs a full Reset and applies the menu scale immediately, while the other
    /// states only set a target scale that is approached gradually. Dead stops rail movement and
    /// raises runnerDied.
    /// </summary>
    private void OnBehaviourStateChange(BehaviourState iState)
    {
        mTurnIntension = RoadBuilder.RailTurn.None;

        if (iState == BehaviourState.Running)
        {
            mKnockedOut = false;
            mTimeSinceKnockedOut = 0; 
            mRailMovementState = RailMovementState.Running;
            speed = InitialSpeed;

            mAvatar.AnimateRun(false);
        }

        if (iState == BehaviourState.MenuIdle)
        {
            Reset();
            mKnockedOut = false;
            mTimeSinceKnockedOut = 0;
            mRailMovementState = RailMovementState.Stopped;
            mAvatar.ResetAnimationStates();
            mAvatar.SetAwakePose();
            mAvatar.scale = mAvatar.mData.menuScale;
        }
        else
        {
            mTargetAvatarScale = mAvatar.mData.runScale;
        }

        if (iState == BehaviourState.Dead)
        {
            mRailMovementState = RailMovementState.Stopped;

            if (runnerDied != null)
            {
                runnerDied();
            }
        }
    }

    /// <summary>
    /// Auto-turn is decided before movement, so a chosen turn can be taken in the same frame's
    /// RailMovementRunning.
    /// </summary>
    private void UpdateRailMovement(float iDeltaTime)
    {
        UpdateAutoTurn();

        switch (mRailMovementState)
        {
            case RailMovementState.Running:
            {
                RailMovementRunning(iDeltaTime);
                break;
            }
            case RailMovementState.Stopped:
            {
                RailMovementStopped(iDeltaTime);
                break;
            }
            case RailMovementState.ImpactInertiaBack:
            case RailMovementState.ImpactInertiaFront:
            {
                RailMovementImpactInertia(iDeltaTime);
                break;
            }
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Acts only in monster mode or with mAutoTurn, only while the builder has a turn pending, and
    /// only if no turn is chosen yet. When both sides are open, a side is picked at random.
    /// </summary>
    private void UpdateAutoTurn()
    {
        if (!isInMonsterMode && !mAutoTurn)
        {
            return;
        }
        
        if (!mPathController.turnPending)
        {
            return;
        }

        if (mTurnIntension != RoadBuilder.RailTurn.None)
        {
            return;
        }

        if (mPathController.leftTurnAvalible && mPathController.rightTurnAvalible)
        {
            mTurnIntension = Random.Range(0, 2) == 0 ? RoadBuilder.RailTurn.Left : RoadBuilder.RailTurn.Right;
        }
        else if (mPathController.leftTurnAvalible)
        {
            mTurnIntension = RoadBuilder.RailTurn.Left;
        }
        else if (mPathController.rightTurnAvalible)
        {
            mTurnIntension = RoadBuilder.RailTurn.Right;
        }
        else
        {
            Debug.LogError("Road runner: Unable to decide autoturn");
        }
    }

    /// <summary>
    /// Accepts a turn only if that side is available and close. A turn point 3 units away gives 9,
    /// which is within 16, so it is accepted; at 5 units, 25 is rejected. Success only records the
    /// intent; RailMovementRunning performs the switch.
    /// </summary>
    private bool TryTurn(RoadBuilder.RailTurn iTurn)
    {
        if (iTurn == RoadBuilder.RailTurn.None || iTurn == RoadBuilder.RailTurn.Any)
        {
            Debug.LogError("TryTurn: unexpected turn request " + iTurn);
            return false;
        }

        bool foundTurn;
        Vector3 turnPosition;

        if (iTurn == RoadBuilder.RailTurn.Left)
        {
            foundTurn = mPathController.leftTurnAvalible;
            turnPosition = mPathController.leftTurnPosition;
        }
        else
        {
            foundTurn = mPathController.rightTurnAvalible;
            turnPosition = mPathController.rightTurnPosition;
        }

        if (!foundTurn)
        {
            return false;
        }

        float distance = (turnPosition - mRailPosition).sqrMagnitude;
        if (distance > TurnProximitySqrDistanceMax)
        {
            return false;
        }

        mTurnIntension = iTurn;
        return true;
    }

    /// <summary>
    /// Requests the rail after the current index. On success the overshoot becomes the start
    /// distance on the new rail, so no distance is lost: rail length 10 and distance 10.3 start the
    /// next rail at 0.3. Results other than success or released leave all state unchanged for the
    /// caller to handle.
    /// </summary>
    private RoadBuilder.TileRequestResult GetNextRail(float iLeftowerStep = 0)
    {
        BezierCurve nextRail;
        Tile nextTile;
        var result = mPathController.GetTile(mActiveTileIndex + 1, out nextRail, out nextTile);

        if (result == RoadBuilder.TileRequestResult.Success)
        {
            bool tileChanged = mActiveTile != nextTile;
            mActiveTile = nextTile;
            mActiveRail = nextRail;
            mActiveTileLength = iLeftowerStep;
            mActiveTileIndex++;
            // Tile effects run only when the tile object itself changes.
            if (tileChanged)
            {
                OnChangeTile(nextTile);
            }
        }
        else if (result == RoadBuilder.TileRequestResult.TileAlreadyReleased)
        {
            Debug.LogError("Requesting already released tile. Jumping to the oldest avalibe tile.");
            JumpToOldestAvalibleTile();
        }
        return result;
    }

    /// <summary>
    /// Counterpart of GetNextRail used by backward inertia; it requests the previous index and
    /// leaves state untouched on any failure.
    /// </summary>
    private RoadBuilder.TileRequestResult GetLastRail(float iLeftowerStep = 0)
    {
        BezierCurve nextRail;
        Tile nextTile;
        var result = mPathController.GetTile(mActiveTileIndex - 1, out nextRail, out nextTile);

        if (result == RoadBuilder.TileRequestResult.Success)
        {
            bool tileChanged = mActiveTile != nextTile;
            mActiveTile = nextTile;
            mActiveRail = nextRail;
            // Stepping backward starts near the end of the previous rail. The leftover is negative
            // here, so adding it moves the runner back from that end.
            mActiveTileLength = mActiveRail.mLength + iLeftowerStep;
            mActiveTileIndex--;
            if (tileChanged)
            {
                OnChangeTile(nextTile);
            }
        }
        else if (result == RoadBuilder.TileRequestResult.TileAlreadyReleased)
        {
            return RoadBuilder.TileRequestResult.TileAlreadyReleased;
        }
        return result;
    }

    /// <summary>
    /// Switches onto the rail behind a turn and advances the index. Unlike GetNextRail, it does not
    /// call OnChangeTile.
    /// </summary>
    private RoadBuilder.TileRequestResult GetNextTurnRail(RoadBuilder.RailTurn iTunrIntention, float iLeftowerStep = 0)
    {
        BezierCurve nextRail;
        Tile nextTile;
        var result = mPathController.GetTurnTile(iTunrIntention, out nextRail, out nextTile);
        if (result == RoadBuilder.TileRequestResult.Success)
        {
            mActiveRail = nextRail;
            mActiveTile = nextTile;
            mActiveTileLength = iLeftowerStep;
            mActiveTileIndex++;
        }
        else if (result == RoadBuilder.TileRequestResult.TileAlreadyReleased)
        {
            Debug.LogError("Requesting already released tile. Jumping to the oldest avalibe tile.");
            JumpToOldestAvalibleTile();
        }
        return result;
    }

    private float SmoothRailAngle(float iOriginalAngle, float iTargetAngle, float iDeltaTime)
    {
        // LerpAngle takes the shortest way around 360 degrees. At 60 frames per second the factor
        // is about 0.17, closing roughly a sixth of the gap each frame.
        return Mathf.LerpAngle(iOriginalAngle, iTargetAngle, iDeltaTime * 10);
    }

    private void RailMovementRunning(float iDeltaTime)
    {
        // For example, speed 5.5 with both multipliers at 1 and a 0.02-second frame advances 0.11
        // units.
        float step = speed * GetSlideSpeedMultiplyer() * mMonsterComponent.speedMultiplyer * iDeltaTime;
        mActiveTileLength += step;

        if (speed < InitialSpeed)
        {
            speed += iDeltaTime * 4;
        }

        // Distance is recorded before any rail switch, so the whole step counts even when it
        // crosses a boundary.
        RecordDistanceStep(step);

        if (mActiveTileLength > mActiveRail.mLength)
        {
            float leftoverFromCurrentTile = mActiveTileLength - mActiveRail.mLength;
            var result = GetNextRail(leftoverFromCurrentTile);

            // Only mAutoTurn exempts the runner here; monster-mode auto-turning is not included in
            // this flag.
            bool autoTurning = mAutoTurn && mTurnIntension != RoadBuilder.RailTurn.None;
            // The builder refused the next straight rail because a turn is pending. The runner
            // hits the end of the tile and does not move this frame.
            if (result == RoadBuilder.TileRequestResult.TurnPendingBlock && autoTurning == false)
            {
                ProcessEndOfTileCollision();
                return;
            }
        }

        float outAngle;
        MoveRail(mActiveTileLength, iDeltaTime, out outAngle);

        // Turn checks run only while a turn is pending, a side is chosen, and the runner moved
        // forward this frame.
        if (!mPathController.turnPending || mTurnIntension == RoadBuilder.RailTurn.None || step <= 0)
        {
            return;
        }

        Vector3 turnPosion = mTurnIntension == RoadBuilder.RailTurn.Left ?
            mPathController.leftTurnPosition :
            mPathController.rightTurnPosition;

        // Compares the squared distance to the turn point now and after one more step along the
        // raw rail angle. If it would grow, the runner has passed its closest approach, so it
        // switches onto the turn rail with no leftover and gains speed.
        float oldDelta = (mRailPosition - turnPosion).sqrMagnitude;

        var deltaPosition = new Vector3(
            x: Mathf.Cos(outAngle * Mathf.Deg2Rad * -1),
            y: 0,
            z: Mathf.Sin(outAngle * Mathf.Deg2Rad * -1)) * step;

        float newDelta = (mRailPosition + deltaPosition - turnPosion).sqrMagnitude;
        bool hasPassed = newDelta > oldDelta;

        if (hasPassed)
        {
            var result = GetNextTurnRail(mTurnIntension, 0);
            mTurnIntension = RoadBuilder.RailTurn.None;

            IncrementSpeed();
        }
    }

    private void IncrementSpeed()
    {
        // The increase comes from the curve evaluated at the current speed; the fallback curve is
        // zero at both keys, so with it the speed stays the same.
        speed += mSpeedIncreaseConfig.Evaluate(speed);
    }

    /// <summary>
    /// Re-evaluates the rail at an unchanged distance, so position stays put while the angle keeps
    /// smoothing. Without a tile, as in the menu, it does nothing.
    /// </summary>
    private void RailMovementStopped(float iDeltaTime)
    {
        if (mActiveTile == null)
        {
            return;
        }
        MoveRail(mActiveTileLength, iDeltaTime);
    }

    /// <summary>
    /// Moves forward or back by the inertia, then reduces it by 5 per second while positive and 8
    /// once negative, or 2.5 while bouncing. An inertia of 5.5 therefore lasts about 1.1 seconds.
    /// Crossing either end of the rail moves to the neighbouring rail, and any refusal stops the
    /// runner.
    /// </summary>
    private void RailMovementImpactInertia(float iDeltaTime)
    {
        float step = iDeltaTime * mImpactInertia;

        if (mRailMovementState == RailMovementState.ImpactInertiaFront)
        {
            mActiveTileLength += step;
        }
        else
        {
            mActiveTileLength -= step;
        }

        float deAccelMagnitude;
        if (mBouncing)
        {
            deAccelMagnitude = 2.5f;
        }
        else if (mImpactInertia > 0)
        {
            deAccelMagnitude = 5.0f;
        }
        else
        {
            deAccelMagnitude = 8.0f;
        }

        mImpactInertia -= (iDeltaTime * deAccelMagnitude);
          
        MoveRail(mActiveTileLength, iDeltaTime);

        if (mActiveTileLength > mActiveRail.mLength)
        {
            float leftoverFromCurrentTile = mActiveTileLength - mActiveRail.mLength;
            var result = GetNextRail(leftoverFromCurrentTile);
            if (result == RoadBuilder.TileRequestResult.TurnPendingBlock)
            {
                mRailMovementState = RailMovementState.Stopped;
                return;
            }
        }

        // If backward inertia runs past the tile start, the runner steps onto the previous tile.
        // The negative remainder is taken off that rail's length.
        if (mActiveTileLength < 0)
        {
            float leftoverFromCurrentTile = mActiveTileLength;
            var result = GetLastRail(leftoverFromCurrentTile);
            // Any failure, including the first rail having no predecessor, stops the runner at its
            // current distance.
            if (result != RoadBuilder.TileRequestResult.Success)
            {
                mRailMovementState = RailMovementState.Stopped;
                return;
            }
        }

        // Below 0.02 units per second the slide is treated as finished.
        if (mImpactInertia < 0.02f)
        {
            mRailMovementState = RailMovementState.Stopped;
        }
    }

    private void MoveRail(float iTileLength, float iDeltaTime)
    {
        float outAngle;
        MoveRail(iTileLength, iDeltaTime, out outAngle);
    }

    /// <summary>
    /// Sets the rail position instantly but smooths the angle. outAngle returns the unsmoothed
    /// angle for the turn prediction.
    /// </summary>
    private void MoveRail(float iTileLength, float iDeltaTime, out float outAngle)
    {
        // If the tile was released, progress restarts at the builder's oldest available tile
        // before it is evaluated.
        if (!mActiveTile.active)
        {
            Debug.LogError("RoadRunner: moving on inactive tile, probebly tile has been released. Jumping to the oldes avalible tile.");
            JumpToOldestAvalibleTile();
        }

        float angle;
        mRailPosition = mActiveTile.TransformRail(mActiveRail, iTileLength, out angle);

        if (Debug.isDebugBuild)
        {
            if (mActiveTile.type != Tile.TileType.Turn)
            {
                // C# % keeps the sign of the dividend, so a result below -180 needs the extra 360.
                // With smoothed 10 and rail 350: (10 - 350 + 180) % 360 - 180 = -340, plus 360
                // gives 20, which exceeds 5 and is logged.
                float delta = (mRailAngle - angle + 180) % 360 - 180;
                float diff = delta < -180 ? delta + 360 : delta;
                if (diff > 5)
                {
                    Debug.LogError("Error: Recorder Sharp angle (" + diff + ") on time " + mActiveTile.name);
                }
            }
        }

        mRailAngle = SmoothRailAngle(mRailAngle, angle, iDeltaTime);
       
        outAngle = angle;
    }

    /// <summary>
    /// The index and rail come from the builder and progress restarts at 0. If no tile is
    /// available, Debug.Break pauses the editor.
    /// </summary>
    private void JumpToOldestAvalibleTile()
    {
        Debug.LogError("RoadRunner: Jumping to the oldest tile.");
        mActiveTile = mPathController.GetOldestAvalibeTile(out mActiveTileIndex, out mActiveRail);
        mActiveTileLength = 0;
        if (mActiveTile == null)
        {
            Debug.LogError("RoadRunner: Faild to get oldest tile. No tiles avalible!");
            Debug.Break();
        }
    }

    private void UpdateJumping(float iDeltaTime)
    {
        // The gravity state is settled first, so the rigidbody placement sees this frame's
        // landing.
        UpdateGravityState();
        UpdateRigidbodyPosition();
    }

    /// <summary>
    /// From the ground it cancels any slide and queued action and sets an upward velocity of 5.85.
    /// In the air it queues one jump, which OnLanding runs; the knocked-out check blocks both.
    /// </summary>
    private void Jump()
    {
        if (mKnockedOut) return;

        if (mGravityState == GravityState.OnGround)
        {
            mQueuedMovementAction = MovementAction.None;
            mSlideStartTime = 0;
            mSliding = false;

            mGravityState = GravityState.Jumping;
            mRigidbody.velocity = new Vector3(0, JumpVelocity, 0);

            SoundSystem.PlayAudioClipGroup("CharacterShout_Man_Jump", 1);
            mJumpStartTime = Time.time;

            mAvatar.AnimateJump();
        }
        else if (mGravityState == GravityState.Jumping)
        {
            mQueuedMovementAction = MovementAction.Jump;
        }
    }

    private void UpdateGravityState()
    {
        // Landing needs the rigidbody at or below rail height with vertical velocity under 1,
        // which includes any downward fall.
        if (mGravityState == GravityState.Jumping)
        {
            if (mRigidbody.position.y <= mRailPosition.y)
            {
                if (mRigidbody.velocity.y < 1)
                {
                    if (!mBouncing)
                    {
                        mGravityState = GravityState.OnGround;
                        OnLanding();
                    }
                    else
                    {
                        if (Mathf.Abs(mRigidbody.velocity.y) < 1.5f)
                        {
                            mBouncing = false;
                            mGravityState = GravityState.OnGround;
                            OnLanding ();
                        }
                        else
                        {
                            mRigidbody.velocity = new Vector3(0, -mRigidbody.velocity.y * SlidingRepeatMinimumTime, 0);
                            mAvatar.AnimateBounce();
                            mImpactInertia -= 1.2f;
                        }
                    }
                    
               }
                    
            }
        }

        // Velocity is cleared every grounded frame; UpdateRigidbodyPosition holds the height at
        // the rail.
        if (mGravityState == GravityState.OnGround)
        {
            mRigidbody.velocity = Vector3.zero;
        }
    }

    /// <summary>
    /// The landing sound and run animation play only when no queued action ran and the runner is
    /// not knocked out.
    /// </summary>
    private void OnLanding()
    {
        mRigidbodyVelocityBeforeLanding = mRigidbody.velocity;
        mLastLandingTime = Time.timeSinceLevelLoad;
        if (!ExecuteQueuedAction() && !mKnockedOut)
        {
            SoundSystem.PlayAudioClipGroup("CharacterShout_Man_Land", 0.5f);
            mAvatar.AnimateRun(false);
        }
    }

    /// <summary>
    /// The queue is cleared before Jump or Slide is called, because Slide may queue itself again
    /// when it is too soon to repeat. Returns true when an action ran, so OnLanding skips its own
    /// landing effects.
    /// </summary>
    private bool ExecuteQueuedAction()
    {
        if (mQueuedMovementAction == MovementAction.None)
        {
            return false;
        }

        if (mQueuedMovementAction == MovementAction.TurnLeft ||
            mQueuedMovementAction == MovementAction.TurnRight)
        {
            Debug.LogError("ExecuteQueuedAction: Queued action is set to " + mQueuedMovementAction
                + ". Only Jump and Slide are supported actions.");
            mQueuedMovementAction = MovementAction.None;
            return false;
        }

        if (mQueuedMovementAction == MovementAction.Jump)
        {
            mQueuedMovementAction = MovementAction.None;
            Jump();
            return true;
        }
        
        if (mQueuedMovementAction == MovementAction.Slide)
        {
            mQueuedMovementAction = MovementAction.None;
            Slide();
            return true;
        }

        mQueuedMovementAction = MovementAction.None;
        return true;
    }

    /// <summary>
    /// On the ground, a slide starts only more than 0.7 seconds after the previous start; otherwise
    /// it is queued. For example, with a slide started at 3.0 and a press at 3.5, UpdateSliding
    /// starts it shortly after 3.7. In the air, after the first 0.25 seconds of a jump, the runner
    /// is pushed down at 5 units per second, and the slide is queued for landing.
    /// </summary>
    private void Slide()
    {
        if (mGravityState == GravityState.OnGround)
        {
            float timeSinceSlideLastStart = Time.time - mSlideStartTime;
            if (timeSinceSlideLastStart > SlidingRepeatMinimumTime)
            {
                mSliding = true;
                mSlideStartTime = Time.time;

                SoundSystem.PlayAudioClipGroup("CharacterFX_Slide", 0.1f);
                mAvatar.AnimateSlide();
            }
            else
            {
                mQueuedMovementAction = MovementAction.Slide;
            }
        }
        else if (mGravityState == GravityState.Jumping)
        {
            float timeSinceJumpStarted = Time.time - mJumpStartTime;
            if (timeSinceJumpStarted > 0.25f)
            {
                mRigidbody.velocity = new Vector3(0, -5, 0);
            }
            mQueuedMovementAction = MovementAction.Slide;
        }
    }

    /// <summary>
    /// Ends a slide after 0.8 seconds and retries a queued slide once 0.7 seconds have passed since
    /// the last start.
    /// </summary>
    private void UpdateSliding()
    {
        if (!mSliding)
        {
            return;
        }

        float timeSinceSlideLastStart = Time.time - mSlideStartTime;
        if (timeSinceSlideLastStart >= SlidingTime)
        {
            mSliding = false;

        }

        if (mQueuedMovementAction == MovementAction.Slide)
        {
            if (timeSinceSlideLastStart > SlidingRepeatMinimumTime)
            {
                mQueuedMovementAction = MovementAction.None;
                Slide();
            }
        }
    }

    /// <summary>
    /// Returns 1 plus the curve value during the curve's time span after a slide start, otherwise
    /// 1. Jump resets the start time to 0, so later the elapsed time normally exceeds the span.
    /// </summary>
    private float GetSlideSpeedMultiplyer()
    {
        if (mSlideSpeedIncreaseCurve == null) return 1;

        float slideTime = Time.time - mSlideStartTime;
        if (slideTime > mSlideSpeedIncreaseCurveMaxTime) return 1;

        return 1 + mSlideSpeedIncreaseCurve.Evaluate(slideTime);
    }

    /// <summary>
    /// Distance is not recorded during the tutorial. While the pickup manager's score boost is on,
    /// it is recorded as boosted.
    /// </summary>
    private void RecordDistanceStep(float iStep)
    {
        if (CommonObjects.tutorialController.enabled)
        {
            return;
        }

        var type = CommonObjects.pickupManager.scoreBoostEnabled
            ? SessionStats.RecordType.ScoreBoosted 
            : SessionStats.RecordType.Normal;

        mActiveSessionStats.Record(SessionStats.RecordTarget.Distance, iStep, type);
    }

    #endregion

    #region Jumping

    /// <summary>
    /// x and z follow the rail. y is the rail height on the ground and the rigidbody's own height
    /// otherwise. Rotating to the rail angle before Translate makes the side-step offset act along
    /// the local z axis.
    /// </summary>
    private void UpdateRigidbodyPosition()
    {
        float y = mGravityState == GravityState.OnGround ? mRailPosition.y : mRigidbody.position.y;

        mRigidbody.position = new Vector3(mRailPosition.x, y, mRailPosition.z);
        mRigidbody.transform.eulerAngles = new Vector3(0, mRailAngle, 0);
        mRigidbody.transform.Translate(0, 0, mSideStepPosition);
    }

    #endregion

    #region Avatar movement

    private void UpdateAvatarMovement(float iDeltaTime)
    {
        if (mAvatar == null || mRigidbody == null)
        {
            return;
        }

        // The avatar height chases the rigidbody rather than matching it; at 60 frames per second
        // the factor is about 0.33.
        float height = Mathf.Lerp(mAvatar.transform.position.y, mRigidbody.position.y, iDeltaTime * 20);
        Vector3 runnerRunPosition = new Vector3(mRailPosition.x, height, mRailPosition.z);

        Vector3 runnerPosition;
        if (!mBlendRailPositionWithMenuPosition)
        {
            runnerPosition = runnerRunPosition;
        }
        else
        {
            // The blend time grows 3 per second, so the menu-to-rail blend finishes after about a
            // third of a second; the curve shapes the easing.
            mBlendRailPositionWithMenuPositionTime += iDeltaTime * 3;
            MenuSetData menuSet = CommonObjects.menuEnvironment.menuSetData;
            Vector3 runnerMenuPosition = menuSet.PlayerCharacterLocation + mAvatar.mData.menuPositionAdjustment;
            float time = MenuRunPositionBlendAnimation.Evaluate(mBlendRailPositionWithMenuPositionTime);
            runnerPosition = Vector3.Lerp(runnerMenuPosition, runnerRunPosition, time);

            if (mBlendRailPositionWithMenuPositionTime > 1)
            {
                mBlendRailPositionWithMenuPosition = false;
            }
        }

        mAvatar.transform.position = runnerPosition;
        mAvatar.transform.eulerAngles = new Vector3(0, mRailAngle, 0);
        mAvatar.transform.Translate(0, 0, mSideStepPosition);

        // The camera gets the avatar's horizontal position with the side-step applied, but the
        // rail height, so jumps do not move it vertically.
        var railposition = new Vector3(mAvatar.transform.position.x, mRailPosition.y, mAvatar.transform.position.z);
        mSceneCamera.UpdateRunnerPosition(railposition, mRailAngle);
    }

    #endregion

    #region Shadows

    private void UpdateGroundShadow()
    {
        // The shadow sits closer to the rail while knocked out.
        float shadowOffset = knockedOut ?  0.005f : 0.03f;

        if (mAvatar == null) return;

        if (mBehaviourState == BehaviourState.MenuIdle)
        {
            mShadow.UpdateShadowAlpha(10);
            return;
        }

        // A fixed alpha of 10 is used in the menu and while falling after a knockout.
        if (mGravityState == GravityState.KnockOutFalling)
        {
            mShadow.UpdateShadowAlpha(10);
            return;
        }

        mShadow.monsterMode = isInMonsterMode;

        Vector3 avatarTorsoPosition;

        // A knocked-out runner's shadow follows the torso bone instead of the avatar root.
        if (knockedOut)
        {
            avatarTorsoPosition = mAvatar.torsoBonePosition;
        }
        else
        {
            avatarTorsoPosition = mAvatar.transform.position;
        }

        mShadow.position = new Vector3(
            avatarTorsoPosition.x,
            mRailPosition.y + shadowOffset,
            avatarTorsoPosition.z);

        // The alpha grows with height and tile shadow. At 0.2 above the rail with full tile shadow
        // it is 0.2 * 3 + 1 * 0.6 = 1.2.
        float jumpProgress = (avatarTorsoPosition.y - mRailPosition.y) * 3.0f;
        float blendedShadowAlpha = jumpProgress + (mInTileShadowValue * 0.6f);

        mShadow.UpdateShadowAlpha(blendedShadowAlpha);
    }

    /// <summary>
    /// Eases the factor toward the previous frame's in-shadow flag at 13 per second, then
    /// recomputes the flag. The flag is off without a tile or when more than 0.5 above the rail.
    /// </summary>
    private void UpdateTileShadow(float iDeltaTime)
    {
        if (mInTileShadow)
        {
            mInTileShadowValue = Mathf.Lerp(mInTileShadowValue, 1, iDeltaTime * 13);
        }
        else
        {
            mInTileShadowValue = Mathf.Lerp(mInTileShadowValue, 0, iDeltaTime * 13);
        }

        if (mAvatar != null)
        {
            mAvatar.ApplyShadow(mInTileShadowValue);
        }

        if (mActiveTile == null)
        {
            mInTileShadow = false;
            return;
        }

        if (jumpHeight > 0.5f)
        {
             mInTileShadow = false;
             return;
        }

        mInTileShadow = mActiveTile.PositionIsAffectedByShadow(mAvatar.transform.position);
    }

    #endregion

    #region General

    /// <summary>
    /// Returns rail progress to index -1 and puts the runner at the origin. It clears movement,
    /// turn, slide and knockout state and resets the monster component. Behaviour state, speed and
    /// shield are left as they are.
    /// </summary>
    private void Reset()
    {
        mActiveTile = null;
        mActiveRail = null;
        mActiveTileIndex = -1;
        mQueuedMovementAction = MovementAction.None;
        mRailPosition = Vector3.zero;
        mRailAngle = 0;
        mRigidbody.position = mRailPosition;
        mAvatar.transform.position = mRailPosition;
        mAvatar.transform.eulerAngles = new Vector3(0, mRailAngle, 0);
        mSideStepOverride = SideStepOverride.None;
        mSideStepOverrideHold = 0;
        mMonsterComponent.Reset();
        mGravityState = GravityState.OnGround;
        mTurnIntension = RoadBuilder.RailTurn.None;
        mSliding = false;
        mKnockedOut = false;

        mAvatar.ResetAnimationStates();
    }

    #region Collision
    /// <summary>
    /// Callback given to the rigidbody controller. It builds a snapshot of runner state, and a null
    /// result means the contact is ignored. The obstacle is notified before the result changes the
    /// runner.
    /// </summary>
    private void ProcessCollision(Collision iCollision)
    {
        var request = GenerateCollisionRequest();
        request.collision = iCollision;

        CollisionResult collisionResult = mCollisionLogicComponent.ProcessCollision(request);

        if (collisionResult == null) return;

        if (collisionResult.obstacle != null && collisionResult.obstacleResponse != Obstacle.CollisionRespounce.None)
        {
            collisionResult.obstacle.OnCollidedByRunner(collisionResult.obstacleResponse, iCollision);
        }

        ApplyCollisionResult(collisionResult);
    }

    /// <summary>
    /// Handles a blocked straight rail at a pending turn like a collision, with no contact object
    /// in the request.
    /// </summary>
    private void ProcessEndOfTileCollision()
    {
        var request = GenerateCollisionRequest();
        CollisionResult result = mCollisionLogicComponent.ProcessEndOfTileCollision(request);
        if (result == null)
        {
            return;
        }
        ApplyCollisionResult(result);
    }

    /// <summary>
    /// A bump sets the matching override when none is active. A bump to the opposite side cancels
    /// an active one. A repeat of the same side, or an active Center, is left unchanged. A left
    /// bump yields HitLeft, which pushes toward +RoadWidth.
    /// </summary>
    private void ProcessRailBump(Obstacle.ImpactType iImpact)
    {
        var bumpoverride = iImpact == Obstacle.ImpactType.LeftRailBump
            ? SideStepOverride.HitLeft
            : SideStepOverride.HitRight;

        if (mSideStepOverride == SideStepOverride.None)
        {
            mSideStepOverride = bumpoverride;
        }
        else if (mSideStepOverride == SideStepOverride.HitRight && bumpoverride == SideStepOverride.HitLeft)
        {
            mSideStepOverride = SideStepOverride.None;
        }
        else if (mSideStepOverride == SideStepOverride.HitLeft && bumpoverride == SideStepOverride.HitRight)
        {
            mSideStepOverride = SideStepOverride.None;
        }
    }
    #endregion

    #region CollisionLogic
    /// <summary>
    /// The jumping flag is true when the last landing was within 0.1 seconds, so contacts right
    /// after touching down count as part of the jump.
    /// </summary>
    private CollisionLogicComponent.ProcessCollisionRequest GenerateCollisionRequest()
    {
        return new CollisionLogicComponent.ProcessCollisionRequest
        {
            debugImmortality = mUnkillable,
            runnerHasShieldBoost = isShieldBoostEnabled,
            runnerInMonsterMode = isInMonsterMode,
            runnerIsKnockedOut = mKnockedOut,
            runnerIsSliding = isSliding,
            runnerIsJumping = isJumping,
            runnerJumpHeight = jumpHeight,
            runnerSidestep = mSideStepPosition,
            runnerTileLength = mActiveTileLength,
            runnerHasBeenJumpingBeforeCollision = Mathf.Abs(mLastLandingTime - Time.timeSinceLevelLoad) < 0.1f
        };
    }

    /// <summary>
    /// Effects are applied in a fixed order, so later fields win. A centring flag overrides a
    /// side-step override from the same result, and forced death comes last. Back and front inertia
    /// are speed times the multiplier, for example 6 * 0.5 = 3 units per second. A Stopped override
    /// becomes a forward slide of 2.5 times the multiplier.
    /// </summary>
    private void ApplyCollisionResult(CollisionResult iCollisionResult)
    {
        if (iCollisionResult.obstacleResponse == Obstacle.CollisionRespounce.DestroyedCollider)
        {
            mActiveSessionStats.Record(SessionStats.RecordTarget.DestroyedObstacles, 1, SessionStats.RecordType.Normal);
        }

        if (iCollisionResult.resetMonster)
        {
            mMonsterComponent.Reset();
        }

        if (iCollisionResult.disableShieldBoost)
        {
            mShieldBoostActive = false;
            if (mShieldActiveFx != null)
            {
                mShieldActiveFx.EndAnimation(FxShieldBoost.EndAnimationType.Break);
                mShieldActiveFx = null;
            }
        }

        if (iCollisionResult.movementStateOverride == RailMovementState.ImpactInertiaBack)
        {
            mRailMovementState = iCollisionResult.movementStateOverride;
            mImpactInertia = speed * iCollisionResult.inertialMultiplier;
        }
        else if (iCollisionResult.movementStateOverride == RailMovementState.ImpactInertiaFront)
        {
            mRailMovementState = iCollisionResult.movementStateOverride;
            if (iCollisionResult.animateAvatar == CharacterAvatar.DeadAnimationType.TripFallFront)
            {
                mImpactInertia = speed * iCollisionResult.inertialMultiplier;
            }
            else
            {
                mImpactInertia = speed * iCollisionResult.inertialMultiplier;
            }
           
        }
        else if (iCollisionResult.movementStateOverride == RailMovementState.Stopped)
        {
            mRailMovementState = RailMovementState.ImpactInertiaFront;
            mImpactInertia = 2.5f * iCollisionResult.inertialMultiplier;
        }

        if (iCollisionResult.animateAvatar != CharacterAvatar.DeadAnimationType.None)
        {
            mAvatar.AnimateDead(iCollisionResult.animateAvatar);
        }

        if (iCollisionResult.animateBarrierJump)
        {
            // Lifts the runner with an upward velocity between 3 and 4.
            mGravityState = GravityState.Jumping;
            mRigidbody.velocity = new Vector3(0.0f, 3 + Random.Range(0.0f, 1.0f), 0.0f);
        }

        if (iCollisionResult.sideStepOverride != SideStepOverride.None)
        {
            mSideStepOverride = iCollisionResult.sideStepOverride;
            // The slip animation waits until UpdateSideStep sees the runner reach the pushed side.
            mSideStepOverrideFinalizationAction = () =>
            {
                mAvatar.AnimateSlip();
            };
        }

        if (iCollisionResult.enableKnockOutFalling)
        {
            mGravityState = GravityState.KnockOutFalling;

            // If the knockout comes right after landing, 60 percent of the pre-landing velocity is
            // restored. Any upward component is then replaced with a fall of 1 unit per second.
            if (Mathf.Abs(mLastLandingTime - Time.timeSinceLevelLoad) < 0.1f)
            {
                mRigidbody.velocity = mRigidbodyVelocityBeforeLanding * 0.6f;
            }

            if (mRigidbody.velocity.y > 0)
            {
                mRigidbody.velocity = new Vector3(mRigidbody.velocity.x, -1, mRigidbody.velocity.z);
            }
        }

        // Only a runner that is still jumping gets the small bounce.
        if (iCollisionResult.animateObstacleBounce && isJumping)
        {
            mRigidbody.velocity = new Vector3 (0, 1.5f, 0);
            SoundSystem.PlayAudioClipGroup ("CharacterFX_Slide", 0.1f);
            mAvatar.AnimateJump ();
        }

        if (iCollisionResult.animateMonsterPunch && isInMonsterMode)
        {
            mAvatar.AnimateMonsterPunch();
        }

        if (iCollisionResult.centerRunnerSidestep)
        {
            mSideStepOverride = SideStepOverride.Center;
        }

        // Death follows later from the knockout timer in UpdateBehaviourRunning unless
        // forceInstantDeath ends the run now.
        if (iCollisionResult.knockOutRunner)
        {
            mSceneCamera.AnimateCameraShake(0.1f);
            mSceneCamera.state = SceneCamera.State.KnockedOut;
            mKnockedOut = true;
        }

        if (iCollisionResult.forceInstantDeath)
        {
            behaviourState = BehaviourState.Dead;
        }
    }
    #endregion


    #endregion

    #region Set avatar

    /// <summary>
    /// Disables the previous avatar and enables the new one. It applies scale and animation for
    /// Running or MenuIdle, and copies the current run speed. The call with a delta of 10 gives a
    /// height lerp factor of 200, which Mathf.Lerp clamps to 1, so the new avatar snaps to the
    /// rigidbody height.
    /// </summary>
    private void SetActiveAvatar(CharacterAvatar iAvatar)
    {
        if (mAvatar != null)
        {
            mAvatar.enable = false;
        }

        mAvatar = iAvatar;
        mAvatar.enable = true;
        mAvatar.ResetAnimationStates();

        if (behaviourState == BehaviourState.Running)
        {
            mAvatar.AnimateRun(true);
            mAvatar.scale = mAvatar.mData.runScale;
        }
        else if (behaviourState == BehaviourState.MenuIdle)
        {
            mAvatar.scale = mAvatar.mData.menuScale;
        }

        mAvatar.SetRunSpeed(speed);

        UpdateAvatarMovement(10);
    }

    #endregion
    #region Helpers

    /// <summary>
    /// Side-step and speed-increase curves get built-in fallbacks when loading fails. A missing
    /// slide curve is allowed, and GetSlideSpeedMultiplyer then returns 1.
    /// </summary>
    private void LoadCurveConfigs()
    {
        mSideStepSmoothCurve = CurveConfig.LoadCurveConfig("Configs/RunnerSideStepMovementCurve");
        if (mSideStepSmoothCurve == null)
        {
            Debug.LogError("NewRoadRunner: Unable to load Sidestep config at Configs/RunnerSideStepMovementCurve. Creating default curve instead.");
            mSideStepSmoothCurve = new AnimationCurve(
                new Keyframe(0f, 0),
                new Keyframe(0.5f, 0.05f));
        }

        mSlideSpeedIncreaseCurve = CurveConfig.LoadCurveConfig("Configs/RunnerSlideSpeedIncreaseCruve");
        if (mSlideSpeedIncreaseCurve != null)
        {
            // The slide boost lasts until the time of the curve's last key.
            mSlideSpeedIncreaseCurveMaxTime = mSlideSpeedIncreaseCurve[mSlideSpeedIncreaseCurve.length - 1].time;
        }

        mSpeedIncreaseConfig = CurveConfig.LoadCurveConfig("Configs/RunnerSpeedIncreaseConfig");
        if (mSpeedIncreaseConfig == null)
        {
            Debug.LogError("NewRoadRunner: Unable to load Speed Increase config at Configs/RunnerSpeedIncreaseConfig. Creating default curve instead.");
            mSpeedIncreaseConfig = new AnimationCurve(
                new Keyframe(0f, 0),
                new Keyframe(5f, 0));
        }

        MenuRunPositionBlendAnimation = CurveConfig.LoadCurveConfig("Configs/RunnerMenuRunPositionBlend");
    }

    /// <summary>
    /// Camera dive turns on only for transition tiles, and the fog switches to the builder's next
    /// pending tileset. Only the first broadcast instruction is raised, and only if a listener is
    /// attached.
    /// </summary>
    private void OnChangeTile(Tile iTile)
    {
        mSceneCamera.enableCameraDive = iTile.type == Tile.TileType.Transition;

        if (iTile.type == Tile.TileType.Transition)
        {
            mSceneCamera.SwitchFog(mPathController.nextPendingTileset, true);
        }

        if (iTile.instructions != null)
        {
            var instruction = iTile.instructions.FirstOrDefault(_instruction => _instruction.type == Instruction.Type.BroadcastTrigger);

            if (instruction != null && broadcastTrigger != null)
            {
                broadcastTrigger((instruction as InstructionBroadcastTrigger).triggerId);
            }
        }
    }

    /// <summary>
    /// Callback from the monster component. It swaps the active avatar and tells the rigidbody
    /// which mode to use.
    /// </summary>
    private void SetMonsterAvatar(bool iEnable)
    {
        SetActiveAvatar(iEnable ? mMonsterAvatar : mCharacterAvatar);
        mRigidbody.monsterMode = iEnable;
    }
    #endregion
}
