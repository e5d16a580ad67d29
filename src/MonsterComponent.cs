/*
 * Runs the player's monster power as a state machine that an owner steps by calling Start once and
 * then Update every frame. Charges are kept in the player profile. While Ready, tap and hold
 * requests queued by IncrementCharge fill a one-second charge timer that otherwise drains, and a
 * full timer lets TransformInToMonster spend a charge and switch to Active. Active lasts
 * EffectTime seconds, during which short screen taps raise a decaying speed boost and the final
 * seconds pulse the runner's monster shader. Entering and leaving Active flips monster mode, which
 * calls the avatar callback and raises OnMonterModeChange.
 */
using System;
using UnityEngine;

public class MonsterComponent
{
    public enum ChargeIncrementType
    { 
        Tap,
        Hold
    }

    public enum State
    { 
        Disabled,
        NoCharges,
        Ready,
        Active
    }

    public delegate void MonsterModeChangeHandler(bool iEnabled);
    public delegate void MonsterTapHandler();

    //
    private const float MonsterTapMaxTime = 0.2f;
    private const float MonsterTapSeedIncrease = 0.2f;
    private const float MonsterMaxSeedMultiplyer = 0.3f;

    private const float MinTapGrawlTime = 0.7f;
    private const float NotifyMonsterEffectEndingAfter = 7f;

    private const string SpeedIncreaseConfigLocation = "Configs/MonsterSpeedMultiplyerCurve";
    private const string ShaderAnimationConfigLocation = "Configs/MonsterShaderAnimation";

    //
    private readonly RoadRunner mRoadRunner;
    private readonly Action<bool>   SetMonsterAvatar;
    /// <summary>
    /// When set, a transformation spends no charge.
    /// </summary>
    public bool TempMonsterTransforFree;

    //
    public  const   int MaxCharges    = 5;
    private const float ChargeTime    = 1f;
    public  const float EffectTime    = 10f;

    //
    public float            mActiveTime;
    private bool            mMonsterModeEnabled;
    private Action<bool>    setMonsterMode;

    //
    private State           mState;
    private float           mChargeTimer;
    private bool            mChargeHoldIncrementOnUpdate,
                            mChargeTapIncrementOnUpdate;

    // Touch Details
    private bool            mTouchBegan;
    private float           mInitialTouchTime;
    private float           mSpeedIncrease;
    private AnimationCurve  mSpeedIncreaseCurve;
    private AnimationCurve  mShaderAnimationCurve;

    // SoundGarbage
    private float           mLastTapGrawlTime;

    // Materials
    private float           mMonsterShaderTime;
    private bool            mTransitionFxSpawned;

    public event MonsterModeChangeHandler   OnMonterModeChange;
    public event MonsterTapHandler          OnMonsterTap;

    /// <summary>
    /// Applies transition side effects before storing the new value, so the check on mState below
    /// sees the old state and leaving Active turns monster mode off. OnMonterModeChange handlers
    /// therefore still read the previous state. Setting the current state again does nothing.
    /// </summary>
    public State state
    {
        get { return mState; }
        set
        {
            if (mState == value)
            {
                return;
            }

            if (value == State.Ready)
            {
                mChargeTimer = 0f;
                mChargeHoldIncrementOnUpdate = false;
            }

            if(value == State.Active)
            {
                mTransitionFxSpawned = false;
                monsterMode = true;
                mActiveTime = 0f;
                SoundSystem.PlayAudioClipGroup("MonsterGrawl", 1f);
                mChargeHoldIncrementOnUpdate = false;
            }

            if(mState ==  State.Active)
            {
                monsterMode = false;
            }

            mState = value;
        }
    }

    private bool monsterMode 
    { 
        get { return mMonsterModeEnabled; }
        set 
        { 
            if(value == mMonsterModeEnabled)
            {
                return;
            }

            mMonsterModeEnabled = value;
            SetMonsterAvatar(value);

            if(OnMonterModeChange != null)
            {
                OnMonterModeChange(value);
            }
        }
    }

    public int charges
    { 
        get {   return ProfileManager.profile.monsterCharges;   }
        private set
        {
            // Clamped to 0..MaxCharges, so decrementing at zero leaves zero and at most 5 charges
            // are stored.
            ProfileManager.profile.monsterCharges = Mathf.Clamp(value, 0, MaxCharges);
        }
    }

    public bool isInMonsterMode
    {
        get { return mState == State.Active; }
    }

    public bool isCanTransform
    {
        get { return mState == State.Ready; }
    }

    public float chargeProgress
    { 
        get { return mChargeTimer / ChargeTime; }
    }

    public float effectProgress
    { 
        get { return mActiveTime / EffectTime; }
    }

    public float effectTimeLeft
    { 
        get { return EffectTime - mActiveTime; }
    }

    public float speedMultiplyer
    { 
        get 
        {   
            if(!isInMonsterMode)
            {
                return 1f;
            }

            // Example: if the curve gives 1 at full boost, the multiplier is 1.3; outside Active
            // it is 1.
            return 1f + MonsterMaxSeedMultiplyer * mSpeedIncreaseCurve.Evaluate(mSpeedIncrease);
        }
    }

    public float speedUpEffect
    { 
        get
        {
            if(!isInMonsterMode)
            {
                return 0f;
            }

            return mSpeedIncrease;
        }
    }

    // Custructor
    public MonsterComponent(RoadRunner iRoadRunner, Action<bool> iSetMonsterAvatar)
    {
        mRoadRunner = iRoadRunner;
        SetMonsterAvatar = iSetMonsterAvatar;

        mSpeedIncreaseCurve = CurveConfig.LoadCurveConfig(SpeedIncreaseConfigLocation);
        mShaderAnimationCurve = CurveConfig.LoadCurveConfig(ShaderAnimationConfigLocation);
    }

    // Methods

    // Monobehaviour
    public void     Start()
    {
        // Reset goes through the state setter, so a fresh object, whose state defaults to
        // Disabled, becomes Ready with a zeroed timer, and an Active one turns monster mode off
        // first.
        Reset();
        mState = State.Ready;
    }

    public void     Update(float iDeltaTime)
    {
        // Disabled freezes everything, including the decay of the charge timer and of the speed
        // boost.
        if(state == State.Disabled)
        {
            return;
        }

        if(charges > 0 && state == State.NoCharges)
        { 
            state = State.Ready;
        }

        // With no charges outside Active it stops here, skipping the speed and material updates
        // for the frame.
        if(charges <= 0 && mState != State.Active)
        {
            state = State.NoCharges;
            return;
        }

        if (mState == State.Ready)
        { 
            // Each request flag is consumed once per frame, so several taps in one frame count as
            // one. Example: each tap adds 0.4, so a third tap in quick succession reaches 1.2,
            // which TransformInToMonster accepts before the clamp below.
            if (mChargeTapIncrementOnUpdate)
            {
                mChargeTapIncrementOnUpdate = false;
                mChargeTimer += ChargeTime * 0.4f;

                TransformInToMonster();
            }
            else if(mChargeHoldIncrementOnUpdate)
            {
                // Holding fills at 1.2 per second, so about 0.83 seconds of continuous hold
                // reaches full charge. With no request the timer drains at 1.1 per second.
                mChargeTimer += iDeltaTime * ChargeTime * 1.2f;
                mChargeHoldIncrementOnUpdate = false;

                TransformInToMonster();
            }
            else
            {
                mChargeTimer -= iDeltaTime * ChargeTime * 1.1f;
            }
            mChargeTimer = Mathf.Clamp(mChargeTimer, 0f, ChargeTime);
        }

        // Also runs in the frame a transformation happens, so the first Active frame already
        // counts its delta time.
        if (mState == State.Active)
        {
            if(!CommonObjects.tutorialController.unendingMonsterTimeOverride)
            {
                mActiveTime += iDeltaTime;
            }

            if(!mTransitionFxSpawned && effectTimeLeft < MonsterTapMaxTime)
            {
                mTransitionFxSpawned = true;
            }

            // Ending leaves Active through the setter, which turns monster mode off;
            // UpdateSpeedMultiplyer below then zeroes the boost in this same frame.
            if (mActiveTime >= EffectTime)
            {
                CommonObjects.fxManager.Spawn(FxBase.FxType.TransformationWave, null);

                if (charges <= 0)
                {
                    state = State.NoCharges;
                }
                else
                {
                    state = State.Ready;
                }
            }
        }

        UpdateSpeedMultiplyer(iDeltaTime);
        UpdateMaterial(iDeltaTime);
    }

    private void    UpdateMaterial(float iDeltaTime)
    {
        if (!isInMonsterMode)
        {
            mRoadRunner.monster.lerp = 0f;
            return;
        }

        mMonsterShaderTime += iDeltaTime;

        // Only the final 7 seconds are animated. Example: with 3.5 seconds left, evaluation is
        // 0.5, the sine wave swings value between 0 and 0.5, and the clamp keeps it no lower than
        // the curve at 0.5. The pulse therefore grows stronger toward the end.
        if (NotifyMonsterEffectEndingAfter > effectTimeLeft)
        {
            float evaluation = (NotifyMonsterEffectEndingAfter - effectTimeLeft) / NotifyMonsterEffectEndingAfter;
            float wave = 0.5f + Mathf.Sin(mMonsterShaderTime * 10f) * 0.5f;

            float value = wave * evaluation;

            float lerpEvaluation = mShaderAnimationCurve.Evaluate(evaluation);
            mRoadRunner.monster.lerp = Mathf.Clamp(value, lerpEvaluation, float.MaxValue);
        }
    }


    // Methods
    public void  TransformInToMonster()
    {
        // Requires Ready and a full timer. A charge is needed and spent unless
        // TempMonsterTransforFree is set.
        if (state != State.Ready || mChargeTimer < ChargeTime)
        {
            return;
        }

        if (charges <= 0 && !TempMonsterTransforFree)
        {
            return;
        }


        if (!TempMonsterTransforFree)
        {
            charges--;
        }
        state = State.Active;
        mChargeTimer = 0f;

        CommonObjects.fxManager.Spawn(FxBase.FxType.TransformationWave, null);
    }

    public void  Reset()
    {
        state = State.Ready;
        mChargeTimer = 0f;
        mActiveTime = 0f;
        mSpeedIncrease = 0f;
    }

    /// <summary>
    /// Only raises a flag; the next Update applies the charge while Ready.
    /// </summary>
    public void  IncrementCharge(ChargeIncrementType iType)
    {
        if(iType == ChargeIncrementType.Hold)
        {
            mChargeHoldIncrementOnUpdate = true;
        }

        if (iType == ChargeIncrementType.Tap)
        {
            mChargeTapIncrementOnUpdate = true;
        }
    }

    // Input processing
    public void ProcessTouchInput(Touch iTouch)
    {
        // Touches are only timed in monster mode. A press counts as a tap when Began to Ended
        // takes at most 0.2 seconds of real time, so the time scale does not affect it.
        if(!isInMonsterMode)
        {
            return;
        }

        if (iTouch.phase == TouchPhase.Began && !mTouchBegan)
        {
            mInitialTouchTime = Time.realtimeSinceStartup;
            mTouchBegan = true;
        }
        else if (iTouch.phase == TouchPhase.Ended)
        {
            if (Time.realtimeSinceStartup - mInitialTouchTime <= MonsterTapMaxTime)
            {
                OnScreenTap();
            }
            mTouchBegan = false;
        }
    }

    private void OnScreenTap()
    {
        if (!isInMonsterMode)
        {
            return;
        }

        // Each tap adds 0.2, so five quick taps reach the full boost of 1.
        mSpeedIncrease = Mathf.Clamp01(mSpeedIncrease + MonsterTapSeedIncrease);

        // Growls are limited to one per 0.7 seconds, and a boost of 0.95 or more picks the
        // stronger sound.
        if (Time.realtimeSinceStartup - mLastTapGrawlTime >= MinTapGrawlTime)
        {   
            if(mSpeedIncrease < 0.95f)
            {
                SoundSystem.PlayAudioClipGroup("MonsterTapGrawl", 0.5f);
            }
            else
            {
                SoundSystem.PlayAudioClipGroup("MonsterTapSuperGrawl", 0.5f);
            }
            mLastTapGrawlTime = Time.realtimeSinceStartup;
        }

        if(OnMonsterTap != null)
        {
            OnMonsterTap();
        }
    }

    private void    UpdateSpeedMultiplyer(float iDeltaTime)
    {
        if(!isInMonsterMode)
        {
            mSpeedIncrease = 0f;
            return;
        }

        // Decays at 0.5 per second, so a full boost fades out in 2 seconds without more taps.
        mSpeedIncrease -= iDeltaTime * 0.5f;
        mSpeedIncrease = Mathf.Clamp01(mSpeedIncrease);
    }
}
