/*
 * Runs an animated trap obstacle. On Start it loads a prefab for the chosen ObstacleType from
 * Resources, caches its Animation and SkinnedMeshRenderer, and poses the clip at its first frame.
 * Each ObsticleUpdate may fire the trap, either when the runner avatar comes within range in
 * Distance mode or when the catch runner lines up with it if mTriggeredByCatch is set; a runner
 * collision also fires it. Firing plays the clip from its start, and mTriggered blocks repeats
 * until Reset, which onPathPlacement and onRelease call. The enabled property switches the
 * collider and the loaded prefab on or off together.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]

public class TriggeredObstacle : Obstacle
{
    public enum ObstacleType
    {
        SRTrap,
        Press,
        Thorns,
        Thorns2,
        Door,
        TypeCount
    }

    public enum TriggerType
    {
        OnCollision,
        Distance,
        TypeCount
    }

    /// <summary>
    /// Returned as-is by impact, so each instance sets its own impact in the inspector.
    /// </summary>
    public ImpactType impactOverride;

    public GameObject mObstacleGO;

    public ObstacleType mType;

    public TriggerType mTriggerType;
    public float triggerDistance;
    public bool mTriggeredByCatch;

    /// <summary>
    /// Guards against firing twice; cleared only by Reset.
    /// </summary>
    private bool mTriggered;
    private bool mEnabled = true;

    private Animation mAnimator;
    private SkinnedMeshRenderer mRenderer;

    public override bool enabled
    {
        get { return mEnabled; }
        set
        {
            // Leaving early when nothing changes skips redundant SetActive calls.
            if (mEnabled == value)
            {
                return;
            }

            mCollider.enabled = value;
            mObstacleGO.SetActive(value);
            mEnabled = value;
        }
    }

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

            // Destroy is only allowed while playing, so edit mode uses DestroyImmediate to drop
            // the old prefab before the new one loads.
            if (mObstacleGO != null)
            {
                if (UnityEngine.Application.isPlaying)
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

    public void Awake()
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
        if (mObstacleGO == null)
        {
            // Loading must come first, because the renderer and animator lookups below search the
            // loaded prefab.
            mObstacleGO = LoadObstacle(type);
        }

        if (mRenderer == null)
        {
            mRenderer = mObstacleGO.GetComponentInChildren<SkinnedMeshRenderer>();
        }

        if (mAnimator == null)
        {
            mAnimator = mObstacleGO.GetComponent<Animation>();
            // Turned off so the trap stays still until OnTrigger plays it.
            mAnimator.playAutomatically = false;
        }

        // LoadObstacle only zeroes the local position, so this copies the world position and
        // rotation explicitly.
        UpdateObsticlePosition();

        Reset();

        if (Application.isPlaying)
        {
            // This runs one check at spawn, after the reset, so a trap that is already in range
            // fires without waiting for the next update.
            ObsticleUpdate(0);
        }
    }

    public override Obstacle.ObstacleType genericType
    {
        get { return Obstacle.ObstacleType.TriggeredObstacle; }
    }

    public override ImpactType impact
    {
        get { return impactOverride; }
    }

    public override Mesh mesh
    {
        get { return null; }
    }

    public override Renderer obstacleRenderer
    {
        get { return mRenderer; }
    }
    
    public override void ObsticleUpdate(float iDeltaTime)
    {
        if (mTriggerType == TriggerType.Distance && !mTriggered && CommonObjects.runnerController != null)
        {
            float sqrMagnitude = (CommonObjects.runnerController.avatarPosition - transform.position).sqrMagnitude;
            // The squared distance is compared with triggerDistance as it stands: a value of 4
            // fires within 2 units.
            if (sqrMagnitude <= triggerDistance)
            {
                OnTrigger();
            }
        }
        // Skipped if the distance check just fired, since OnTrigger has already set mTriggered.
        if (mTriggeredByCatch && !mTriggered)
        {
            if (CheckIgorCollision())
            {
                OnTrigger();
                return;
            }
        }
    }
    
    public override void OnCollidedByRunner(CollisionRespounce iResponse, Collision iCollision)
    {
        // A collision fires the trap only if nothing fired it before, but the response below is
        // still applied.
        if (!mTriggered)
        {
            OnTrigger();
        }

        if (iResponse == CollisionRespounce.DisableCollisions)
        {
            mCollider.enabled = false;
        }

        // A destroyed collider turns off the whole obstacle, not just the collider.
        if (iResponse == CollisionRespounce.DestroyedCollider)
        {
            ProcessObstacleBreaking(iCollision);
        }
    }

    private void ProcessObstacleBreaking(Collision iCollision)
    {
        SoundSystem.PlayAudioClipGroup("Enviroment_ObstacleBreak", 1f);
        enabled = false;
    }

    /// <summary>
    /// Switching on and rewinding lets the trap fire again at its new place.
    /// </summary>
    public override void onPathPlacement()
    {
        enabled = true;
        Reset();
    }

    public override void onRelease()
    {
        enabled = false;
        Reset();
    }

    private void UpdateObsticlePosition()
    { 
        if (mObstacleGO == null)
        {
            return;
        }

        mObstacleGO.transform.position = transform.position;
        mObstacleGO.transform.eulerAngles = transform.eulerAngles;
    }

    private GameObject LoadObstacle(ObstacleType iType)
    {
        string path;
        switch (iType)
        {
            case ObstacleType.SRTrap:
                path = "Environment/Obstacles/Animated/Obstacles_AnimatedTrap_SRTest";
                break;
            case ObstacleType.Press:
                path = "Environment/Obstacles/Animated/Obstacles_AnimatedTrap_Press";
                break;
            case ObstacleType.Thorns:
                path = "Environment/Obstacles/Animated/Obstacles_AnimatedTrap_Thorns";
                break;
            case ObstacleType.Thorns2:
                path = "Environment/Obstacles/Animated/Obstacles_AnimatedTrap_thorns_02";
                break;
            case ObstacleType.Door:
                path = "Environment/Obstacles/Animated/Obstacles_AnimatedTrap_Door";
                break;
            default:
                // TypeCount and any unlisted value end up here.
                throw new ArgumentOutOfRangeException("iType", iType, null);
        }

        var prefab = Resources.Load(path) as GameObject;
        var obstacle = Instantiate(prefab);
        // Parenting keeps the trap moving with this object, and the zero local position puts it at
        // this object's origin.
        obstacle.transform.parent = transform;
        obstacle.transform.localPosition = Vector3.zero;
        return obstacle;
    }

    private void OnTrigger()
    {
        mTriggered = true;

        // Rewind makes a retrigger restart the clip from its start.
        mAnimator.Rewind();
        mAnimator.Play();
    }

    private void Reset()
    {
        mTriggered = false;
        // Skipped when Start hasn't cached the animator yet.
        if (mAnimator != null)
        {
            mAnimator.Stop();
            string clipName = mAnimator.clip.name;
            mAnimator[clipName].time = 0f;
            mAnimator[clipName].enabled = true;
            mAnimator[clipName].weight = 1f;
            // Sampling with the clip enabled at time 0 and weight 1 applies the first-frame pose;
            // disabling it afterwards stops it playing on.
            mAnimator.Sample();
            mAnimator[clipName].enabled = false;
        }
  
    }
    
    private bool CheckIgorCollision()
    {
        CatchRunner lCatchRunner = CommonObjects.catchRunner;
        // The catch runner's rail position in this obstacle's local space; only the sideways x
        // offset is tested.
        float lIgorRelativePosition = transform.InverseTransformPoint(lCatchRunner.railPosition).x;
        bool leftFromIgor = lIgorRelativePosition > -0.4f;
        bool rightIgor = lIgorRelativePosition < 0.3f;
        // True only for x strictly between -0.4 and 0.3: for example x = 0 fires, while x = 0.3 or
        // -0.5 doesn't.
        if (rightIgor && leftFromIgor)
        {
            return true;
        }

        return false;
    }

}
