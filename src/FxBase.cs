/*
 * Common base for visual effects, with a factory that maps each FxType to its concrete class,
 * built under a given root object. The base Update accumulates liveTime, and OnEnable resets both
 * the lifetime and the release flag, so one instance can be enabled again after its owner has seen
 * isReadyForRelease.
 */
using System;
using UnityEngine;

public abstract class FxBase
{
    public enum FxType
    {
        IgorBag = 0,
        TransformationWave,
        ShieldBoost,
        MagnetBoost,

        /// <summary>
        /// TypeCount counts the real types and has no case in Create, so passing it throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        TypeCount
    }

    public abstract FxType type { get; }
    public bool isReadyForRelease { get; protected set; }

    public float liveTime => mLiveTime;

    private float mLiveTime;

    public System.Action endCallback { get; set; }

    /// <summary>
    /// Overrides must call this base method, or liveTime stays at zero.
    /// </summary>
    public virtual void Update(float iDeltaTime, FxManager.FxWorkParameters iWorkParameters)
    {
        mLiveTime += iDeltaTime;
    }

    public virtual void OnDisable()
    {
    }

    public virtual void OnEnable(FxManager.FxWorkParameters iWorkParameters)
    {
        mLiveTime = 0;
        isReadyForRelease = false;
    }

    public static FxBase Create(GameObject iFxRoot, FxType iType)
    {
        switch (iType)
        {
            case FxType.IgorBag:
                return new IgorBag(iFxRoot);
            case FxType.TransformationWave:
                return new FxMonsterTransformationWave(iFxRoot);
            case FxType.ShieldBoost:
                return new FxShieldBoost(iFxRoot);
            case FxType.MagnetBoost:
                return new FxMagnetBoost(iFxRoot);

            default:
                throw new ArgumentOutOfRangeException(nameof(iType), iType, null);
        }
    }
}
