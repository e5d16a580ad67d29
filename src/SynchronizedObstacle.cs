/*
 * Drives an animated trap whose pose follows the runner instead of running on its own clock. The
 * looping clip is never played, only sampled at a fraction of its length computed from syncTime
 * and the runner's sideways offset. Awake ensures a box collider, Start loads the prefab and
 * caches its renderer, Animation and clip, and each ObsticleUpdate then samples the new pose. In
 * the editor outside play, Update previews the pose at syncTime, and a breaking hit plays a sound
 * and disables the trap.
 */
using UnityEngine;

public class SynchronizedObstacle : Obstacle
{
    private bool enabled_ = true;

    public Obstacle.ImpactType impactOverride;
    private Animation mAnimator;
    private string mActiveAnimationName;
    private float mActiveAnimationTime;
    /// <summary>
    /// Difference between the previous sample and the latest one, reused while the runner is
    /// knocked out so the trap keeps moving at the same pace.
    /// </summary>
    private float mLastAnimationStep;
    public GameObject            mObstacleGO;
    private SkinnedMeshRenderer  mRenderer;
    public ObstacleType          mType;
    public float                 syncTime;
    public float                 oscillationMulty;
    public bool                  axeSwingDirection;
    /// <summary>
    /// Fraction of the clip last passed to SampleAnimation.
    /// </summary>
    private float                mLastSampleValue;

    public override bool enabled
    {
        get { return enabled_; }
        set
        {
            if (enabled_ == value)
            {
                return;
            }
            // The loaded instance and the collider must both exist; the instance is created in
            // Start, after Awake.
            mObstacleGO.SetActive(value);
            mCollider.enabled = value;
            enabled_          = value;
        }
    }

    public override Obstacle.ObstacleType genericType { get { return Obstacle.ObstacleType.Synchronized; } }

    public override ImpactType impact
    {
        get { return impactOverride; }
    }

    public override Mesh mesh
    {
        get
        {
            return null;
        }
    }

    public override Renderer obstacleRenderer
    {
        get
        {
            return mRenderer;
        }
    }

    public enum ObstacleType
    {
        SwingAxe,
        SwingLog,
        SatansWheel,

        TypeCount
    };

    public ObstacleType type
    {
        get { return mType; }
        set
        {
            if (value == mType)
            {
                return;
            }
            mType = value;
            if (mObstacleGO != null)
            {
                if (Application.isPlaying)
                {
                    Debug.Log("Changing active obstacle types while in play. This should not happen.");
                    Destroy(mObstacleGO);
                }
                else
                {
                    DestroyImmediate(mObstacleGO);
                }
            }
            mObstacleGO = LoadObstacle(value);
        }
    }

    public            void Awake()
    {
        if (mCollider == null)
        {
            mCollider = GetComponent<BoxCollider>();
            if (mCollider == null)
            {
                mCollider = gameObject.AddComponent<BoxCollider>();
            }
        }
    }

    public void Start()
    {
        // The prefab loads in Start rather than Awake, so sampling and enabled changes rely on
        // Start having run.
        if (mObstacleGO == null)
        {
            mObstacleGO = LoadObstacle(type);
        }
        if (mRenderer == null)
        {
            mRenderer = mObstacleGO.GetComponentInChildren<SkinnedMeshRenderer>();
        }
        if (mAnimator == null)
        {
            // The Animation must sit on the instance's root, and automatic play is turned off so
            // only SampleAnimation moves it. Without a clip the name stays empty and every sample
            // is skipped.
            mAnimator = mObstacleGO.GetComponent<Animation>();
            mAnimator.playAutomatically = false;
            if (mAnimator.clip != null)
            {
                mActiveAnimationName = mAnimator.clip.name;
                mActiveAnimationTime = mAnimator.clip.length;
                mAnimator.clip.wrapMode = WrapMode.Loop;
            }
            else
            {
                Debug.LogError("SynchronizedObstacle: Animator lacking AnimationClip!");
            }
        }
        ObsticleUpdate(0);
    }

    public void Update()
    {
        // Returns in builds and during play mode, leaving only edit-mode previews.
        if (!Application.isEditor || Application.isPlaying)
        {
            return;
        }
        SampleAnimation(syncTime);
    }

    public override void ObsticleUpdate(float iDeltaTime)
    {
        RoadRunner runnerController = CommonObjects.runnerController;
        if (runnerController == null)
        {
            return;
        }

        // The same step is subtracted on each call, so the motion carries on: with a last sample
        // of 0.30 and a step of 0.05, the trap samples 0.25, then 0.20.
        if (runnerController.knockedOut)
        {
            SampleAnimation(mLastSampleValue - mLastAnimationStep);
            return;
        }

        // With syncTime 0.5, oscillationMulty 0.1 and a runner at local x -2, xOffSet is 0.2 and
        // the sampled fraction is 0.3.
        float xOffSet = -transform.InverseTransformPoint(runnerController.railPosition).x*oscillationMulty;
        float time = syncTime - xOffSet;
        // Stored before sampling, since SampleAnimation overwrites mLastSampleValue.
        mLastAnimationStep = mLastSampleValue - time;
        SampleAnimation(time);
    }

    public override void OnCollidedByRunner(CollisionRespounce iResponse, Collision iCollision)
    {
        if (iResponse == CollisionRespounce.DestroyedCollider)
        {
            ProcessObstacleBreaking(iCollision);
        }
    }

    private void ProcessObstacleBreaking(Collision iCollision)
    {
        SoundSystem.PlayAudioClipGroup("Enviroment_ObstacleBreak", 1f);
        // Breaking hides the trap and its collider; onPathPlacement turns both back on.
        enabled = false;
    }

    public override void onPathPlacement()
    {
        enabled = true;
    }

    public override void onRelease()
    {
        enabled = false;
    }

    private GameObject LoadObstacle(ObstacleType iType)
    {
        string obstaclePath;
        switch (iType)
        {
            case ObstacleType.SwingAxe:
                obstaclePath = "Environment/Obstacles/Animated/Obstacles_AnimatedTrap_SwingAxe";
                break;
            case ObstacleType.SwingLog:
                obstaclePath = "Environment/Obstacles/Animated/Obstacles_AnimatedTrap_SwingLog";
                break;
            case ObstacleType.SatansWheel:
                obstaclePath = "Environment/Obstacles/Animated/Obstacles_AnimatedTrap_SatansWheel";
                break;
            default:
                throw new System.ArgumentOutOfRangeException("iType", iType, null);
        }

        GameObject prefab   = Resources.Load(obstaclePath) as GameObject;
        GameObject obstacle = Instantiate(prefab);

        obstacle.transform.parent        = transform;
        obstacle.transform.localPosition = Vector3.zero;

        return obstacle;
    }

    private void SampleAnimation(float iValue)
    {
        if (string.IsNullOrEmpty(mActiveAnimationName))
        {
            return;
        }
        
        mLastSampleValue = iValue;

        // iValue is a fraction of the clip's length, so 0.5 samples its midpoint.
        mAnimator[mActiveAnimationName].time = mActiveAnimationTime * iValue;

        // The state is enabled with full weight only for Sample and then disabled again, so the
        // Animation component does not advance it between calls.
        mAnimator[mActiveAnimationName].enabled = true;
        mAnimator[mActiveAnimationName].weight  = 1.0f;
        mAnimator.Sample();
        mAnimator[mActiveAnimationName].enabled = false;
    }
}
