/*
 * A shield effect pinned to the runner's chest. It combines an animated shield mesh, two mirrored
 * glow meshes and a hit flash, all under a private root beneath the fx root. Its life is a state
 * machine. OnEnable enters AnimateIn, which plays a sound, flashes the hit mesh and samples the in
 * clip by progress, then passes to Loop after AnimateInDuration. Loop pulses the glow until
 * EndAnimation switches to AnimateOut, which fades the glow, samples the out clip and finally goes
 * to None and flags release. Each frame the parts are placed from the chest bone, using the
 * FxSetup captured at enable time.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class FxShieldBoost : FxBase
{
    private const string PrefabLocation = "Various/Fx Props/Mesh/Boost_Shield";
    private const string GlowPrefabLocation = "Various/Fx Props/Mesh/Boost_ShieldGlow";
    private const string HitPrefabLocation = "Various/Fx Props/Mesh/Boost_ShieldHit";
    
    /// <summary>
    /// Both durations are measured in accumulated iDeltaTime, the same unit as liveTime.
    /// </summary>
    private const float AnimateInDuration = 0.6f;
    private const float AnimateOutDuration = 0.4f;

    public enum EndAnimationType
    {
        BoostTimeOut,
        Break,
    }
    
    public enum State
    {
        None,
        AnimateIn,
        Loop,
        AnimateOut
    }
    
    private readonly GameObject mFxRoot;
    
    /// <summary>
    /// Static curves shared by every instance; the first constructor loads them.
    /// </summary>
    private static AnimationCurve mGlowAnimation;
    private static AnimationCurve mHitAnimationCurve;
    
    private MeshRenderer mLeftRenderer;
    private MeshRenderer mRightRenderer;
    
    private GameObject mShieldRoot;
    
    private GameObject mShieldGlowLeft;
    private MeshRenderer mShieldGlowRendererLeft;
    
    private GameObject mShieldGlowRight;
    private MeshRenderer mShieldGlowRendererRight;
    
    private State mState;
    private float mStateTime;
    
    private Animation mAnimation;
    
    private GameObject mShieldHit;
    private MeshRenderer mShieldHitRenderer;
    private bool mHitEnabled;
    
    /// <summary>
    /// They start at -0.01 so the constructor's assignments of 0 differ from the cached value and
    /// really write the materials' alpha.
    /// </summary>
    private float mGlowValue = -0.01f;
    private float mHitAnimation = -0.01f;
    private bool mHidden;
    
    private GameObject mRoot;
    private FxSetup mLoadedFxSetup;
    
    public FxShieldBoost(GameObject iFxRoot)
    {
        if (mGlowAnimation == null)
        {
            mGlowAnimation = CurveConfig.LoadCurveConfig("Various/Fx Props/Animations/BoostShield_GlowAnimation");
        }
        
        if (mHitAnimationCurve == null)
        {
            mHitAnimationCurve = CurveConfig.LoadCurveConfig("Various/Fx Props/Animations/BoostShield_HitAnimation");
        }
        
        mFxRoot = iFxRoot;
        mRoot = new GameObject("Shield Fx Root");
        mRoot.transform.parent = iFxRoot.transform;
        
        mShieldRoot = LoadShield(mRoot, out mLeftRenderer, out mRightRenderer, out mAnimation);

        mShieldGlowLeft = LoadShieldGlow(mRoot, out mShieldGlowRendererLeft);
        mShieldGlowRight = LoadShieldGlow(mRoot, out mShieldGlowRendererRight);
        // A negative z scale mirrors the right glow so the two glows form opposite halves.
        mShieldGlowRight.transform.localScale = new Vector3(1, 1, -1);
        
        mShieldHit = LoadHit(mRoot, out mShieldHitRenderer);
        // The hit mesh starts inactive, matching mHitEnabled's initial false.
        mShieldHit.SetActive(false);
        
        glow = 0.0f;
        hitAnimation = 0.0f;
    }
    
    public override FxType type { get { return FxType.ShieldBoost; } }
    
    public bool hidden
    {
        get { return mHidden; }
        set
        {
            // Hiding only deactivates mRoot and leaves the state machine running.
            if (value == mHidden) return;
            
            mHidden = value;
            
            mRoot.SetActive(!value);
        }
    }

    private State state
    {
        get { return mState; }
        set
        {
            // Only a real change resets mStateTime, so calling EndAnimation again during
            // AnimateOut does not restart the out animation.
            if (mState == value) return;
            
            mState = value;
            mStateTime = 0.0f;

            // Entering AnimateIn clears glow and hit alpha, so a reused instance starts from a
            // blank look, and plays the activation sound.
            if (value == State.AnimateIn)
            {
                glow = 0.0f;
                hitAnimation = 0.0f;
                
                SoundSystem.PlayAudioClipGroup("Boost_Shield", 0.5f);
            }
        }
    }
    
    private Vector3 masterPosition
    {
        get { return mShieldRoot.transform.position; }
        set
        {
            // All four parts share one world position; their rotations are set separately in
            // UpdatePosition.
            mShieldRoot.transform.position = value;
            mShieldGlowLeft.transform.position = value;
            mShieldGlowRight.transform.position = value;
            mShieldHit.transform.position = value;
        }
    }
    
    private float glow
    {
        get { return mGlowValue; }
        set
        {
            if (mGlowValue == value) return;

            mGlowValue = value;
            
            mShieldGlowRendererLeft.material.SetFloat("_Alpha", value);
            mShieldGlowRendererRight.material.SetFloat("_Alpha", value);
        }
    }

    private float hitAnimation
    {
        get { return mHitAnimation; }
        set
        {
            if (mHitAnimation == value) return;
            
            mHitAnimation = value;
            // The hit object is shown only while its alpha is above 0.01, so it is not drawn when
            // fully faded.
            hitEnabled = value > 0.01f;
            mShieldHitRenderer.material.SetFloat("_Alpha", value);
        }
    }
    
    private bool hitEnabled
    {
        get { return mHitEnabled; }
        set
        {
            if (mHitEnabled == value) return;

            mHitEnabled = value;
            mShieldHit.SetActive(value);
        }
    }
    
    
    // ========================================================================
    public override void Update(float iDeltaTime, FxManager.FxWorkParameters iWorkParameters)
    {
        base.Update(iDeltaTime, iWorkParameters);
        
        mStateTime += iDeltaTime;
        // In None the timer still advances but nothing else runs, including the repositioning at
        // the end.
        if (state == State.None) return;
        
        if (state == State.AnimateIn)
        {
            // For example, a state time of 0.3 gives 0.3 / 0.6 = 0.5.
            float animationProgression = mStateTime / AnimateInDuration;

            UpdateAnimation(animationProgression);
            glow = 0.0f;
            hitAnimation = mHitAnimationCurve.Evaluate(animationProgression);
            
            // The check is strict, so the last AnimateIn frame samples a progress slightly above 1
            // before Loop begins.
            if (animationProgression > 1.0f)
            {
                state = State.Loop;
            }
        }
        else if (state == State.Loop)
        {
            // Moves the glow toward the curve at total liveTime plus 0.3, by at most 2 units per
            // second; at a delta of 0.016 one step is 0.032.
            glow = Mathf.MoveTowards(glow, mGlowAnimation.Evaluate(liveTime * 1.0f) + 0.3f, iDeltaTime * 2.0f);
            hitAnimation = 0.0f;
        }
        else if (state == State.AnimateOut)
        {
            // Fades the glow toward 0 at up to 5 units per second while the out clip plays.
            glow = Mathf.MoveTowards(glow, 0.0f, iDeltaTime * 5.0f);
            hitAnimation = 0.0f;
            UpdateAnimation(mStateTime / AnimateOutDuration);
            
            if (mStateTime / AnimateOutDuration > 1.0f)
            {
                // Going to None and flagging release lets the manager return the effect to its
                // pool in the same pass.
                state = State.None;
                isReadyForRelease = true;
            }
        }
        
        UpdatePosition(iDeltaTime, iWorkParameters);
    }

    public void EndAnimation(EndAnimationType iEndAnimation)
    {
        // Switches to AnimateOut from any state.
        state = State.AnimateOut;
    }
    
    
    // ========================================================================
    public override void OnEnable(FxManager.FxWorkParameters iWorkParameters)
    {
        base.OnEnable(iWorkParameters);
        
        mRoot.SetActive(true);
        // OnDisable deactivates mRoot without touching mHidden, so mRoot is activated directly
        // here and hidden is then cleared.
        hidden = false;

        state = State.AnimateIn;

        // FxSetup is captured once per activation, and later changes to the avatar's setup are not
        // seen until the next enable.
        mLoadedFxSetup = iWorkParameters.fxSetup;
    }

    public override void OnDisable()
    {
        base.OnDisable();
        
        mRoot.SetActive(false);
    }


    // ========================================================================
    private GameObject LoadShield(GameObject iFxRoot, out MeshRenderer outLeftPart, out MeshRenderer outRightPart, out Animation outAnimation)
    {
        GameObject prefab = Resources.Load(PrefabLocation) as GameObject;
        GameObject instance = Object.Instantiate(prefab);
        
        instance.transform.parent = iFxRoot.transform;
        
        MeshRenderer[] meshes = instance.GetComponentsInChildren<MeshRenderer>();
        
        // The first two MeshRenderers in child order become left and right, so the prefab needs at
        // least two.
        outLeftPart = meshes[0];
        outRightPart = meshes[1];
        
        outAnimation = instance.GetComponent<Animation>();
        
        return instance;
    }
    
    private GameObject LoadShieldGlow(GameObject iFxRoot, out MeshRenderer outGlowRenderer)
    {
        GameObject prefab = Resources.Load(GlowPrefabLocation) as GameObject;
        GameObject instance = Object.Instantiate(prefab);
        
        instance.transform.parent = iFxRoot.transform;
        
        outGlowRenderer = instance.GetComponent<MeshRenderer>();
        
        return instance;
    }
    
    private GameObject LoadHit(GameObject iFxRoot, out MeshRenderer outMeshRenderer)
    {
        GameObject prefab = Resources.Load(HitPrefabLocation) as GameObject;
        GameObject instance = Object.Instantiate(prefab);
        
        instance.transform.parent = iFxRoot.transform;
        
        outMeshRenderer = instance.GetComponent<MeshRenderer>();
        
        return instance;
    }
    
    private void UpdatePosition(float iDeltaTime, FxManager.FxWorkParameters iWorkParameters)
    {
        Transform avatarTransform = iWorkParameters.runnerController.avatar.chestBoneTransform;

        // A fixed chest-local offset, scaled by 1.2 and the setup's positionOffset, is converted
        // to world space by the bone transform.
        masterPosition = avatarTransform.TransformPoint(new Vector3(-0.029f, 0.064f, -0.001f) * 1.2f * mLoadedFxSetup.positionOffset);
        // The root is parented to the chest bone only so localEulerAngles applies relative to the
        // bone. Moving it back under mRoot keeps that world rotation, because setting
        // Transform.parent preserves the world transform.
        mShieldRoot.transform.parent = avatarTransform;
        mShieldRoot.transform.localEulerAngles = new Vector3(6.095458f, 179.5589f, 266.4731f) + mLoadedFxSetup.shieldRotationModifier;
        mShieldRoot.transform.parent = mRoot.transform;
        
        // Glows and hit copy the shield's world rotation; the right glow's mirroring comes from
        // its scale, not from this rotation.
        mShieldGlowLeft.transform.eulerAngles = mShieldRoot.transform.eulerAngles;
        mShieldGlowRight.transform.eulerAngles = mShieldRoot.transform.eulerAngles;
        mShieldHit.transform.eulerAngles = mShieldRoot.transform.eulerAngles;
    }

    private void UpdateAnimation(float iNormalizedTime)
    {
        string nextClipName = GetAnimationClipName(state);
        
        if (nextClipName == null)
        {
            return;
        }

        // The clip is enabled only for one Sample call, so the pose follows the given progress
        // instead of Animation playback.
        mAnimation[nextClipName].enabled = true;
        mAnimation[nextClipName].normalizedTime = iNormalizedTime;
        mAnimation[nextClipName].weight = 1.0f;
        mAnimation.Sample();
        mAnimation[nextClipName].enabled = false;
    }
    
    private string GetAnimationClipName(State iAnimationState)
    {
        switch (iAnimationState)
        {
            case State.AnimateIn:
                return "BoostShield_Animation";
            
            case State.Loop:
                // Loop, like None, has no clip, and UpdateAnimation returns without sampling.
                return null;
            
            case State.AnimateOut:
                return "BoostShield_AnimationOut";
        }
        return null;
    }
}
