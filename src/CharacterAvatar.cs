using UnityEngine;

/// <summary>
/// A character in the scene: its model, material and Animator (playing the character's override
/// controller), with the bones effects and props attach to. Each Animate call plays one state of
/// the controller; the run state plays at the runner's speed.
/// </summary>
public class CharacterAvatar
{
    /// <summary>
    /// How a knocked-out runner goes down; None plays nothing.
    /// </summary>
    public enum DeadAnimationType
    {
        None,
        Fall,
        TripFallFront,
        FallBack,
        HitHead
    }

    private const string RightHandBoneName = "Bip001 R Hand";
    private const string HeadBoneName = "Bip001 Head";
    private const string ChestBoneName = "Bip001 Spine2";
    private const string TorsoBoneName = "Bip001 Spine";
    private const string ShadowProperty = "_Shadow";
    private const string RunState = "Run";

    public readonly CharacterData mData;

    protected readonly Material mMaterial;
    private readonly GameObject mGameObject;
    private readonly Animator mAnimator;
    private readonly Renderer[] mRenderers;
    private readonly Transform mRightHandBone;
    private readonly Transform mHeadBone;
    private readonly Transform mChestBone;
    private readonly Transform mTorsoBone;

    private float mScale = 1;
    private bool mEnable = true;
    private bool mRenderingEnable = true;
    private float mRunAnimationSpeed = 1;
    private bool mRunStatePlaying;

    /// <summary>
    /// iGameObject carries an Animator with the character's controller. A bone missing from the
    /// model is replaced by the model's root.
    /// </summary>
    public CharacterAvatar(CharacterData iData, GameObject iGameObject, Material iMaterial)
    {
        mData = iData;
        mGameObject = iGameObject;
        mMaterial = iMaterial;
        mAnimator = iGameObject.GetComponent<Animator>();
        mRenderers = iGameObject.GetComponentsInChildren<Renderer>(true);

        mRightHandBone = FindBone(iGameObject.transform, RightHandBoneName);
        mHeadBone = FindBone(iGameObject.transform, HeadBoneName);
        mChestBone = FindBone(iGameObject.transform, ChestBoneName);
        mTorsoBone = FindBone(iGameObject.transform, TorsoBoneName);
    }

    public Transform transform
    {
        get { return mGameObject.transform; }
    }

    public int layer
    {
        get { return mGameObject.layer; }
        set { mGameObject.layer = value; }
    }

    public Animator animator
    {
        get { return mAnimator; }
    }

    public float scale
    {
        get { return mScale; }
        set
        {
            mScale = value;
            mGameObject.transform.localScale = Vector3.one * value;
        }
    }

    /// <summary>
    /// The avatar in use: active and shown, or put away.
    /// </summary>
    public bool enable
    {
        get { return mEnable; }
        set
        {
            mEnable = value;
            mGameObject.SetActive(value);
            renderingEnable = value;
        }
    }

    public bool renderingEnable
    {
        get { return mRenderingEnable; }
        set
        {
            mRenderingEnable = value;
            foreach (Renderer renderer in mRenderers)
            {
                renderer.enabled = value;
            }
        }
    }

    /// <summary>
    /// Full path hash of the state playing.
    /// </summary>
    public int stateNameHush
    {
        get { return mAnimator.GetCurrentAnimatorStateInfo(0).fullPathHash; }
    }

    public float stateNormalizedTime
    {
        get { return mAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime; }
    }

    public Transform rightHandBone
    {
        get { return mRightHandBone; }
    }

    public Transform headBoneTransform
    {
        get { return mHeadBone; }
    }

    public Transform chestBoneTransform
    {
        get { return mChestBone; }
    }

    public Vector3 torsoBonePosition
    {
        get { return mTorsoBone.position; }
    }

    public void Destroy()
    {
        Object.Destroy(mGameObject);
    }

    /// <summary>
    /// Back to the controller's default state, from its start.
    /// </summary>
    public void ResetAnimationStates()
    {
        mAnimator.runtimeAnimatorController = mAnimator.runtimeAnimatorController;
        mRunStatePlaying = false;
        mAnimator.speed = 1;
    }

    public void SetAwakePose()
    {
        Play("AwakePose", true);
    }

    public void AnimateIdle()
    {
        Play("Idle", true);
    }

    public void AnimateStartRun()
    {
        Play("Run_Start", true);
    }

    /// <summary>
    /// iImmediate restarts the run cycle; otherwise a run already playing goes on.
    /// </summary>
    public void AnimateRun(bool iImmediate)
    {
        Play(RunState, iImmediate);
    }

    public void AnimateJump()
    {
        Play("Jump_Lifting", true);
    }

    public void AnimateSlide()
    {
        Play("Slide", true);
    }

    public void AnimateSlip()
    {
        Play("Stumble", true);
    }

    public void AnimateBounce()
    {
        Play("DeadBounce_03", true);
    }

    public void AnimateMonsterPunch()
    {
        Play("Punch", true);
    }

    public void AnimateMocking()
    {
        Play("Mocking", false);
    }

    public void AnimateDead(DeadAnimationType iType)
    {
        switch (iType)
        {
            case DeadAnimationType.Fall:
                Play("Dead_Falling", true);
                break;
            case DeadAnimationType.TripFallFront:
                Play("Dead_03", true);
                break;
            case DeadAnimationType.FallBack:
                Play("Dead_01", true);
                break;
            case DeadAnimationType.HitHead:
                Play("Dead_02", true);
                break;
        }
    }

    /// <summary>
    /// The run cycle plays at 1 at the runner's initial speed, faster or slower in proportion.
    /// </summary>
    public void SetRunSpeed(float iSpeed)
    {
        mRunAnimationSpeed = iSpeed / RoadRunner.InitialSpeed;
        if (mRunStatePlaying)
        {
            mAnimator.speed = mRunAnimationSpeed;
        }
    }

    /// <summary>
    /// How far the avatar stands in a tile's shadow, 0 to 1.
    /// </summary>
    public void ApplyShadow(float iValue)
    {
        if (mMaterial != null)
        {
            mMaterial.SetFloat(ShadowProperty, iValue);
        }
    }

    private void Play(string iState, bool iRestart)
    {
        mRunStatePlaying = iState == RunState;
        mAnimator.speed = mRunStatePlaying ? mRunAnimationSpeed : 1;
        if (iRestart)
        {
            mAnimator.Play(iState, -1, 0f);
        }
        else
        {
            mAnimator.Play(iState);
        }
    }

    private static Transform FindBone(Transform iRoot, string iName)
    {
        Transform bone = FindChild(iRoot, iName);
        return bone != null ? bone : iRoot;
    }

    private static Transform FindChild(Transform iParent, string iName)
    {
        foreach (Transform child in iParent)
        {
            if (child.name == iName)
            {
                return child;
            }
            Transform found = FindChild(child, iName);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }
}
