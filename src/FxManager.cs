/*
 * Pools and drives visual effects, each an FxBase subclass chosen by FxType. The constructor
 * builds one pool list per type and preloads one disabled instance of each under a shared "Fx
 * Root" object. Spawn takes an instance from its type's pool (or creates one), enables it with the
 * shared work parameters, stores an optional finish callback and ticks it once with zero time.
 * Update refreshes the work parameters, then ticks each active effect and sends those flagged
 * ready back to their pool, running their callbacks. Clean releases every active effect at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FxManager
{
    private readonly SceneCamera mSceneCamera;
    private readonly RoadRunner mRunnerController;
    private readonly CatchRunner mCatchRunner;
    
    private GameObject mRoot;
    /// <summary>
    /// Effects currently enabled and ticked by Update; Release removes entries from it.
    /// </summary>
    private List<FxBase> mActiveFx = new List<FxBase>();
    private FxWorkParameters mWorkingData;
    /// <summary>
    /// Indexed by (int)FxType, and each list holds disabled instances of that type that are waiting
    /// for reuse.
    /// </summary>
    private List<FxBase>[] mPooledFxTypes;
    
    public FxManager(SceneCamera iSceneCamera, RoadRunner iRunnerController, CatchRunner iCatchRunner)
    {
        mSceneCamera = iSceneCamera;
        mRunnerController = iRunnerController;
        mCatchRunner = iCatchRunner;
        
        mRoot = new GameObject("Fx Root");
        mWorkingData = new FxWorkParameters(iSceneCamera, iRunnerController, iCatchRunner);

        // The array is sized by TypeCount, so every enum value below TypeCount has a slot.
        mPooledFxTypes = new List<FxBase>[(int) FxBase.FxType.TypeCount];
        
        for (int i = 0; i < mPooledFxTypes.Length; ++i)
        {
            mPooledFxTypes[i] = new List<FxBase>();
        }
        
        // Must run after the pool lists exist, because PreLoadFx adds into them.
        PreLoadFx();
    }

    private void PreLoadFx()
    {
        for (int i = 0; i < (int) FxBase.FxType.TypeCount; ++i)
        {
            int preLoadCount = 1;
            for (int j = 0; j < preLoadCount; j++)
            {
                FxBase fx = FxBase.Create(mRoot, (FxBase.FxType) i);
                // Instances are disabled before they enter the pool, so they stay inactive until
                // Spawn enables them.
                fx.OnDisable();
                
                mPooledFxTypes[i].Add(fx);
            }
        }
    }
    
    public void Update(float iDeltaTime)
    {
        // Refreshed before the effects tick so each one reads this frame's fxSetup.
        mWorkingData.Update();
        
        // Iterates backwards because Release removes the current entry from mActiveFx; going
        // forwards would skip the element after each removal.
        for (int i = mActiveFx.Count - 1; i >= 0; --i)
        {
            FxBase fx = mActiveFx[i];
            
            fx.Update(iDeltaTime, mWorkingData);
            
            if (fx.isReadyForRelease)
            {
                Release(fx);
            }
        }
    }

    private void Release(FxBase iFx)
    {
        mActiveFx.Remove(iFx);
        iFx.OnDisable();
        
        // The callback runs after the effect is disabled and removed from the active list, then is
        // cleared so a reused instance cannot fire it again.
        if (iFx.endCallback != null)
        {
            iFx.endCallback();
            iFx.endCallback = null;
        }
        
        // Returns the instance to the pool for its own type property.
        mPooledFxTypes[(int) iFx.type].Add(iFx);
    }

    public FxBase Spawn(FxBase.FxType iType, Action iCallBackOnFinish = null)
    {
        FxBase fx = GetPooled(iType);
        mActiveFx.Add(fx);
        
        // OnEnable receives mWorkingData, whose fxSetup is only assigned in Update, so before the
        // first Update it still holds its default.
        fx.OnEnable(mWorkingData);
        fx.endCallback = iCallBackOnFinish;
        // A zero-time tick applies the effect's state from the current parameters right away
        // instead of waiting for the next Update.
        fx.Update(0.0f, mWorkingData);
        
        return fx;
    }

    public void Clean()
    {
        // Each Release fires that effect's finish callback, so Clean also notifies every callback
        // owner.
        for (int i = mActiveFx.Count - 1; i >= 0; --i)
        {
            Release(mActiveFx[i]);
        }
        
        mActiveFx.Clear();
    }
    
    private FxBase GetPooled(FxBase.FxType iType)
    {
        FxBase fxBase;
        List<FxBase> poolType = mPooledFxTypes[(int) iType];
        
        if (poolType.Count > 0)
        {
            // Takes the first pooled instance; RemoveAt(0) shifts the rest of the list down.
            fxBase = poolType[0];
            poolType.RemoveAt(0);
        }
        else
        {
            // An empty pool creates a new instance, which joins the pool on release, so a pool
            // grows to the largest number of that type active at once.
            fxBase = FxBase.Create(mRoot, iType);
        }
        
        return fxBase;
    }

    // ========================================================================
    public class FxWorkParameters
    {
        public readonly SceneCamera sceneCamera;
        public readonly RoadRunner runnerController;
        public readonly CatchRunner catchRunner;

        /// <summary>
        /// Copied from the runner avatar's data on every Update, and read by effects such as the
        /// shield when they are enabled.
        /// </summary>
        public FxSetup fxSetup;
        
        public FxWorkParameters(SceneCamera iSceneCamera, RoadRunner iRunnerController, CatchRunner iCatchRunner)
        {
            sceneCamera = iSceneCamera;
            runnerController = iRunnerController;
            catchRunner = iCatchRunner;
        }
        
        public void Update()
        {
            // Requires runnerController.avatar and its mData to be set whenever the manager
            // updates.
            fxSetup = runnerController.avatar.mData.fxSetup;
        }
    }
}
