/*
 * A reward bag that flies from the catcher to a point in front of the camera and then into the
 * runner. OnEnable stores the catcher's position in camera space and enters Spawned. Each Update
 * advances the state timer, places the bag and its glow along curves between camera-relative
 * points, samples the state's clip, and steps Spawned to Consumed to None as each state completes.
 * Entering None flags the bag for release. A glow plane follows the bag and faces the camera, with
 * its alpha and size driven by rewardGlow.
 */
using System;
using UnityEngine;

public class IgorBag : FxBase
{
    private const string PrefabLocation = "Various/IgorBag/Igor Bag Root";
    /// <summary>
    /// Durations of the Spawned and Consumed states, in the same unit as iDeltaTime.
    /// </summary>
    private const float SpawnedStateDuration = 1.5f;
    private const float ConsumedStateDuration = 0.35f;
    private const float GlowMaxAlpha = 0.4f;
    
    /// <summary>
    /// The order matters: Update advances with +1, and StateCount marks the end of the sequence.
    /// </summary>
    private enum AnimationState
    {
        None,
        Spawned,
        Consumed,
        StateCount
    }

    private readonly GameObject mBagRoot;
    private readonly MeshRenderer mRenderer;
    private readonly Animation mAnimation;

    /// <summary>
    /// Loaded per instance in the constructor, not shared statically.
    /// </summary>
    private readonly AnimationCurve mPositionAnimationIn;
    private readonly AnimationCurve mPositionAnimationOut;
    
    private AnimationState mAnimationState;
    private float mStateTime;
    private Vector3 mBagDropPoint;

    private GameObject mRewardGlow;
    private MeshRenderer mRewardGlowRenderer;
    private float mRewardGlowTransparency;

    private float rewardGlow
    {
        get { return mRewardGlowTransparency; }
        set
        {
            // Clamped to 0..1; alpha reaches at most 0.4 and scale runs from 0.3 to 0.53, so 0.5
            // gives an alpha of 0.2 and a scale of 0.415.
            float transparency = Mathf.Clamp01(value);
            if (mRewardGlowTransparency == transparency) return;

            mRewardGlowTransparency = transparency;
            
            mRewardGlowRenderer.material.SetFloat("_Alpha", transparency * GlowMaxAlpha);
            mRewardGlow.transform.localScale = Vector3.one * (Mathf.Lerp(0.3f, 0.53f, transparency));
        }
    }

    private AnimationState animationState
    {
        get { return mAnimationState; }
        set
        {
            if (mAnimationState == value) return;
            
            // Entering None flags release and any other state clears the flag, so a pooled bag is
            // cleared again when OnEnable sets Spawned.
            isReadyForRelease = value == AnimationState.None;
            mAnimationState = value;
            // The timer restarts only on a real state change.
            mStateTime = 0;
        }
    }
    
    private bool mEnabled = true;
    
    public IgorBag(GameObject iRoot)
    {
        mPositionAnimationIn = CurveConfig.LoadCurveConfig("Various/IgorBag/BagPositionAnimationIn");
        mPositionAnimationOut = CurveConfig.LoadCurveConfig("Various/IgorBag/BagPositionAnimationOut");
        
        mBagRoot = LoadBag(iRoot, out mRenderer, out mAnimation);

        mRewardGlow = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Popup Gui/RewardGlow_1", ResourceUtils.MaterialType.GuiColorAlpha, "Reward Glow");
        mRewardGlow.transform.parent = iRoot.transform;
        mRewardGlowRenderer = mRewardGlow.GetComponent<MeshRenderer>();
        // Tints the glow material; its alpha is driven separately through rewardGlow.
        mRewardGlowRenderer.material.SetColor("_Color", new Color32(174, 238, 255, 255));
        rewardGlow = 0.0f;
        
        // Starts with bag and glow inactive until OnEnable.
        OnDisable();
    }
    
    public override FxType type { get { return FxType.IgorBag; } }
    public override void Update(float iDeltaTime, FxManager.FxWorkParameters iWorkParameters)
    {
        base.Update(iDeltaTime, iWorkParameters);
        
        mStateTime += iDeltaTime;

        float animationStateDuration;
        switch (animationState)
        {
        case AnimationState.Spawned:
            animationStateDuration = SpawnedStateDuration;
            break;
        
        case AnimationState.Consumed:
            animationStateDuration = ConsumedStateDuration;
            break;
        
        default:
            // A fallback of 1 keeps the progress division defined for None.
            animationStateDuration = 1.0f;
            break;
        }
        
        // For example, 0.75 seconds into Spawned gives 0.75 / 1.5 = 0.5.
        float animationStateProgression = mStateTime / animationStateDuration;
        
        Transform cameraTransform = iWorkParameters.sceneCamera.cameraSpaceTransform;
        
        // A fixed point in camera space, recomputed each frame so it moves with the camera.
        Vector3 attentionPoint = cameraTransform.TransformPoint(new Vector3(0.3f, 1.44f, 0));

        Vector3 bagPosition;
            
        if (animationState == AnimationState.Spawned)
        {
            // The drop point is stored in camera space and converted back each frame, so the start
            // moves with the camera.
            Vector3 startingPosition = cameraTransform.TransformPoint(mBagDropPoint);
            // LerpUnclamped lets curve values outside 0..1 overshoot past either endpoint.
            bagPosition = Vector3.LerpUnclamped(startingPosition, attentionPoint, mPositionAnimationIn.Evaluate(animationStateProgression));
        }
        else if (animationState == AnimationState.Consumed)
        {
            Vector3 avatarOffset = new Vector3(0, 0.5f, 0);
            // Targets half a unit above the runner's current position, so the bag follows a moving
            // runner.
            bagPosition = Vector3.LerpUnclamped(attentionPoint, iWorkParameters.runnerController.avatarPosition + avatarOffset, mPositionAnimationOut.Evaluate(animationStateProgression));
        }
        else
        {
            bagPosition = attentionPoint;
        }
        
        mBagRoot.transform.position = bagPosition;
        
        mRewardGlow.transform.position = bagPosition;
        
        
        if (animationState == AnimationState.Spawned)
        {
            // Mathf.Lerp clamps t, so the glow reaches 1 once Spawned is half done; at progress
            // 0.25 it moves halfway from its current value.
            rewardGlow = Mathf.Lerp(rewardGlow, 1.0f, animationStateProgression * 2.0f);
        }
        else
        {
            // Eases the glow toward 0.5, reaching it when the state's progress hits 1.
            rewardGlow = Mathf.Lerp(rewardGlow, 0.5f, animationStateProgression * 1.0f);
        }
        
        // The bag copies the camera's rotation, so it keeps the same view-aligned orientation.
        mBagRoot.transform.eulerAngles = cameraTransform.eulerAngles;
        
        // LookAt aims the plane at the camera, and the extra 90 degrees about x tilts it into
        // place.
        mRewardGlow.transform.LookAt(iWorkParameters.sceneCamera.cameraTransform);
        mRewardGlow.transform.eulerAngles += new Vector3(90, 0, 0);
        
        // Sampled before any state change, so the last frame of a state shows its own clip at a
        // progress of 1 or more.
        UpdateAnimation(animationStateProgression);
        
        if (animationStateProgression >= 1.0f)
        {
            // Spawned advances to Consumed; from Consumed the next value is StateCount, so the
            // state becomes None instead, which flags release.
            if (animationState + 1 != AnimationState.StateCount)
            {
                animationState = animationState + 1;
            }
            else
            {
                animationState = AnimationState.None;
            }
        }
    }

    private void UpdateAnimation(float iStateProgression)
    {
        string nextClipName = GetAnimationClipName(animationState);
        
        if (nextClipName == null)
        {
            return;
        }

        mAnimation[nextClipName].enabled = true;
        mAnimation[nextClipName].normalizedTime = iStateProgression;
        mAnimation[nextClipName].weight = 1.0f;
        mAnimation.Sample();
        mAnimation[nextClipName].enabled = false;
    }
    
    public override void OnEnable(FxManager.FxWorkParameters iWorkParameters)
    {
        base.OnEnable(iWorkParameters);

        Transform cameraTransform = iWorkParameters.sceneCamera.cameraSpaceTransform;
        // The catcher's world position becomes camera-local, and Spawned starts from it.
        mBagDropPoint = cameraTransform.InverseTransformPoint(iWorkParameters.catchRunner.avatarPosition);
        animationState = AnimationState.Spawned;
        mBagRoot.SetActive(true);
        mRewardGlow.SetActive(true);
    }

    public override void OnDisable()
    {
        base.OnDisable();
        
        mBagRoot.SetActive(false);
        mRewardGlow.SetActive(false);
        rewardGlow = 0.0f;
        animationState = AnimationState.None;
    }
    // ========================================================================

    private GameObject LoadBag(GameObject iRoot, out MeshRenderer outMeshRenderer, out Animation outAnimation)
    {
        GameObject prefab = Resources.Load(PrefabLocation) as GameObject;

        // A missing prefab logs an error and leaves the bag, renderer and animation null.
        if (prefab == null)
        {
            Debug.LogError("IgorBag: Unable to load prefab at " + PrefabLocation);
            outMeshRenderer = null;
            outAnimation = null;
            return null;
        }
        GameObject instance = GameObject.Instantiate(prefab);
        
        instance.transform.parent = iRoot.transform;
        
        // Takes the first MeshRenderer and Animation found in the instance's children.
        outMeshRenderer = instance.transform.GetComponentInChildren<MeshRenderer>();
        outAnimation = instance.transform.GetComponentInChildren<Animation>();
        return instance;
    }

    private string GetAnimationClipName(AnimationState iAnimationState)
    {
        switch (iAnimationState)
        {
            case AnimationState.None:
                // None has no clip, so UpdateAnimation skips sampling.
                return null;
            
            case AnimationState.Spawned:
                return "Spawned";
            
            case AnimationState.Consumed:
                return "Consumed";
            
            default:
                // StateCount and any other value outside the three states throw.
                throw new ArgumentOutOfRangeException("iAnimationState", iAnimationState, null);
        }
    }
}
