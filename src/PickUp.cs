using System;
using UnityEngine;

/// <summary>
/// A pooled pickup on the track. Spawned at its place (or flying there from a start point), it
/// waits until the runner comes in range, then flies into the runner and reports its consumption.
/// Release hides it until the next spawn.
/// </summary>
public abstract class PickUp : MonoBehaviour
{
    /// <summary>
    /// Length (also named TypeCount) must stay last: pools are indexed by type.
    /// </summary>
    public enum Type
    {
        Coin,
        SuperCoin,
        Gem,
        CoinEnchanter,
        Magnet,
        Shield,
        ScoreBoost,

        Length,
        TypeCount = Length
    }

    public enum State
    {
        None,
        AnimateInSpawnPosition,
        Spawned,
        Consumed
    }

    protected const float SpawnAnimationDuration = 0.4f;
    private const float SpawnAnimationHeight = 0.5f;
    private const float ConsumeAnimationDuration = 0.1f;
    private const float MagnetConsumeAnimationDuration = 0.25f;
    /// <summary>
    /// Pickups fly to the runner's middle, the height PickUpManager measures its range from.
    /// </summary>
    private static readonly Vector3 ConsumeTargetOffset = new Vector3(0, 0.3f, 0);

    protected MeshRenderer mRenderer;
    protected Transform mCameraTransform;

    private Vector3 mInitialPosition;
    private Vector3 mSpawnPosition;
    private float mStateTime;
    private float mSpinAngle;
    private RoadRunner mConsumer;
    private Action<PickUp> mConsumeCallback;
    private float mConsumeDuration;
    private Vector3 mConsumeStartPosition;

    public abstract Type type { get; }

    public float liveTime { get; private set; }

    public State state { get; private set; }

    public bool isSpawning
    {
        get { return state == State.AnimateInSpawnPosition; }
    }

    public Vector3 position
    {
        get { return transform.position; }
        set { transform.position = value; }
    }

    /// <summary>
    /// Turn about the vertical axis, in degrees.
    /// </summary>
    public float spinAngle
    {
        get { return mSpinAngle; }
        set
        {
            mSpinAngle = value;
            transform.eulerAngles = new Vector3(0, value, 0);
        }
    }

    /// <summary>
    /// The spin angle given at spawn.
    /// </summary>
    public float originalSpinAngle { get; private set; }

    /// <summary>
    /// Gem, CoinEnchanter and Magnet are plain boosts of their own prefab.
    /// </summary>
    public static PickUp Create(GameObject iRoot, Type iType)
    {
        PickUp pickUp;
        switch (iType)
        {
            case Type.Coin:
                pickUp = Coin.Create(iRoot);
                break;
            case Type.SuperCoin:
                pickUp = SuperCoin.Create(iRoot);
                break;
            case Type.Shield:
                pickUp = ShieldBoost.Create(iRoot);
                break;
            case Type.ScoreBoost:
                pickUp = ScoreBoost.Create(iRoot);
                break;
            case Type.Gem:
            case Type.CoinEnchanter:
            case Type.Magnet:
                pickUp = PlainBoost.Create(iRoot, iType);
                break;
            default:
                throw new ArgumentOutOfRangeException("iType", iType, null);
        }

        GameObject camera = GameObject.Find("Run Camera");
        if (pickUp != null && camera != null)
        {
            pickUp.mCameraTransform = camera.transform;
        }
        return pickUp;
    }

    /// <summary>
    /// With iAnimateToTargetPosition the pickup flies in an arc from iInitialPosition to
    /// iSpawnPosition first. Only coins can animate as vapor.
    /// </summary>
    public virtual void OnSpawn(Vector3 iInitialPosition, Vector3 iSpawnPosition, float iSpinAngle,
                                bool iAnimateToTargetPosition = false, bool iTryAnimateAsVapor = false)
    {
        mInitialPosition = iInitialPosition;
        mSpawnPosition = iSpawnPosition;
        mStateTime = 0;
        mConsumer = null;
        mConsumeCallback = null;
        liveTime = 0;

        originalSpinAngle = iSpinAngle;
        spinAngle = iSpinAngle;
        transform.localScale = Vector3.one * GetPickUpScale();

        state = iAnimateToTargetPosition ? State.AnimateInSpawnPosition : State.Spawned;
        position = iAnimateToTargetPosition ? iInitialPosition : iSpawnPosition;

        if (mRenderer != null)
        {
            mRenderer.enabled = true;
        }
    }

    /// <summary>
    /// Live time restarts, so a pickup released during its update is not released again by the
    /// manager's age check in the same frame.
    /// </summary>
    public virtual void OnRelease()
    {
        state = State.None;
        liveTime = 0;
        mConsumer = null;
        mConsumeCallback = null;

        if (mRenderer != null)
        {
            mRenderer.enabled = false;
        }
    }

    /// <summary>
    /// Puts the pickup where its state has it this frame; subclasses add their own motion on top.
    /// A consumed pickup reports itself once it reaches the runner.
    /// </summary>
    public virtual void UpdatePickUp(float iDeltaTime)
    {
        liveTime += iDeltaTime;
        mStateTime += iDeltaTime;

        switch (state)
        {
            case State.AnimateInSpawnPosition:
            {
                float progress = Mathf.Clamp01(mStateTime / SpawnAnimationDuration);
                position = Vector3.Lerp(mInitialPosition, mSpawnPosition, progress)
                           + new Vector3(0, Mathf.Sin(progress * Mathf.PI) * SpawnAnimationHeight, 0);
                if (progress >= 1)
                {
                    state = State.Spawned;
                }
                break;
            }
            case State.Spawned:
            {
                position = mSpawnPosition;
                break;
            }
            case State.Consumed:
            {
                float progress = Mathf.Clamp01(mStateTime / mConsumeDuration);
                position = Vector3.Lerp(mConsumeStartPosition, mConsumer.avatarPosition + ConsumeTargetOffset, progress);
                if (progress >= 1)
                {
                    Action<PickUp> callback = mConsumeCallback;
                    mConsumeCallback = null;
                    callback(this);
                }
                break;
            }
        }
    }

    /// <summary>
    /// Run for a few pickups per frame: hides a pickup beyond the fog's end, where it cannot be
    /// seen.
    /// </summary>
    public void PartialUpdate()
    {
        if (state == State.None || mRenderer == null || mCameraTransform == null)
        {
            return;
        }

        float fogEnd = RenderSettings.fogEndDistance;
        mRenderer.enabled = (position - mCameraTransform.position).sqrMagnitude <= fogEnd * fogEnd;
    }

    /// <summary>
    /// Starts the flight into the runner; called every frame the pickup is in range, only the first
    /// call counts. The magnet's longer range gets a longer flight.
    /// </summary>
    public void AnimateConsume(RoadRunner iRunner, Action<PickUp> iConsumeCallback, bool iMagnetBoost)
    {
        if (state == State.None || state == State.Consumed)
        {
            return;
        }

        mConsumer = iRunner;
        mConsumeCallback = iConsumeCallback;
        mConsumeDuration = iMagnetBoost ? MagnetConsumeAnimationDuration : ConsumeAnimationDuration;
        mConsumeStartPosition = position;
        mStateTime = 0;
        state = State.Consumed;
    }

    protected virtual float GetPickUpScale()
    {
        return 1f;
    }

    /// <summary>
    /// A boost with nothing of its own but its prefab and glow colour.
    /// </summary>
    private class PlainBoost : Boost
    {
        private const string PrefabLocation = "Coins/Boost PickUps/PickUp_";

        private Type mType;

        public override Type type { get { return mType; } }

        public static PlainBoost Create(GameObject iRoot, Type iType)
        {
            var prefab = Resources.Load(PrefabLocation + iType) as GameObject;
            if (prefab == null)
            {
                Debug.Log("PickUp: Unable to load prefab at " + PrefabLocation + iType);
                return null;
            }
            var gameObject = Instantiate(prefab);
            gameObject.transform.parent = iRoot.transform;
            var pickUp = gameObject.AddComponent<PlainBoost>();
            pickUp.mType = iType;
            pickUp.mRenderer = gameObject.GetComponent<MeshRenderer>();
            pickUp.InitializeGlowObject(GetGlowColor(iType));
            return pickUp;
        }

        public override void UpdatePickUp(float iDeltaTime)
        {
            base.UpdatePickUp(iDeltaTime);

            if (mCameraTransform != null)
            {
                mRewardGlow.transform.LookAt(mCameraTransform);
                mRewardGlow.transform.eulerAngles -= new Vector3(90, 0, 0);
            }
            spinAngle += iDeltaTime * 100f;

            if (state == State.AnimateInSpawnPosition || state == State.Spawned)
            {
                rewardGlow += iDeltaTime;
            }
            else
            {
                rewardGlow -= iDeltaTime;
            }
        }

        private static Color GetGlowColor(Type iType)
        {
            switch (iType)
            {
                case Type.Gem:
                    return new Color32(255, 80, 220, 255);
                case Type.CoinEnchanter:
                    return new Color32(120, 255, 60, 255);
                default:
                    return new Color32(255, 70, 40, 255);
            }
        }
    }
}
