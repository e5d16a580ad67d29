/*
 * Runs the main-menu 3D scene. Initialize loads the environment tile, sky dome, moon glow, castle
 * and table variants, two belts and the ball rig under one root. Update is called each frame: it
 * poses these props from the two character avatars' animation progress and steps a small state
 * machine. Enable picks a belt by the runner's belt size and one castle and one table by castle
 * level, then starts Warmup. Warmup moves to Awake after a count of updates, Awake ramps the
 * manual time scale along a curve into TimeSuspended, and StartRunSequence jumps to StartRun,
 * which ramps time back, fires its callback and ends in None. Disable hides everything and sets
 * None.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class MenuEnvironment
{
    /// <summary>
    /// These are the seconds over which the Awake and StartRun curves run: effectTime = elapsed
    /// state time / duration, so it reaches 1 at 1.3 s and 2 s.
    /// </summary>
    private const float StateDurationAwake = 1.3f;
    private const float StateDurationStartRun = 2f;
    /// <summary>
    /// Warmup is measured in Update calls, not seconds: 60 when Enable is given iWarmup true,
    /// otherwise 4.
    /// </summary>
    private const int SlowWarmupStateUpdates = 60;
    private const int FastWarmupStateUpdates = 4;

    private readonly Vector3 SkyDomePosition = new Vector3(0,0,0);
    private readonly Vector3 SkyDomeRotation = new Vector3(0, 0, 0);

    private AnimationCurve mTimeDilationIn;
    private AnimationCurve mTimeDilationOut;
    /// <summary>
    /// Evaluated on the catcher's normalized state time to blend the visible ball from the animated
    /// bone (0) into the catcher's hand (1).
    /// </summary>
    private AnimationCurve mIgorBallAnimationBland;

    private MenuSetData mMenuSetData;
    private MeshRenderer mEnvironmentTileRenderer;
    private GameObject mEnvironmentTileGo;
    private Tile mEnvironmentTile;
    private GameObject[]    mCastleSprites;
    private bool            mEnabled;
    private GameObject      mRoot;
    private GameObject      mSkyDome;
    private MeshRenderer    mSkyDomeRenderer;
    private GameObject      mMoonGlow;
    private MeshRenderer    mMoonGlowRenderer;
    private float           mMoonGlowAlpha;
    private AnimationState  mAnimationState;
    private float           mAnimationStateTime;
    private int             mWarmupUpdatesCount;
    private GameObject      mIgorBallAnimationGo;
    private Animation       mIgorBallAnimation;
    private GameObject      mIgorBallAnimationBone;
    private MeshRenderer    mIgorBallRenderer;
    private GameObject      mIgorBallGo;
    private GameObject      mBallGlow;
    private MeshRenderer    mBallGlowRenderer;
    private float           mBallGlowAlpha;
    private bool            mSlowWarmUp;
    private GameObject mBeltSmallGo;
    private SkinnedMeshRenderer mBeltSmallRenderer;
    private Animation mBeltSmallAnimation;
    private GameObject mBeltBigGo;
    private SkinnedMeshRenderer mBeltBigRenderer;
    private Animation mBeltBigAnimation;
    private Action mRunSequenceFinishCallback;
    private GameObject[] mZombieTables;

    /// <summary>
    /// The order matters because transitions use animationState += 1. Warmup goes to Awake, Awake
    /// to TimeSuspended, and StartRun to None, so inserting or reordering members changes those
    /// transitions.
    /// </summary>
    enum AnimationState
    {
        Warmup,
        Awake,
        TimeSuspended,
        StartRun,
        None
    }

    #region private properties
    /// <summary>
    /// The setter ignores assignments of the current value, so OnAnimationStateChange (and its
    /// timer reset) runs only on a real change. For example, calling Enable while already in Warmup
    /// does not reset the warmup counter.
    /// </summary>
    private AnimationState animationState
    {
        get { return mAnimationState; }
        set
        {
            if (value == mAnimationState) return;

            mAnimationState = value;
            OnAnimationStateChange(value);
        }
    }
    #endregion

    #region public properties
    public MenuSetData menuSetData
    {
        get { return mMenuSetData; }
    }

    public bool enabled
    {
        get { return mEnabled; }
        private set { mEnabled = value; }
    }

    public Tile environmentTile
    {
        get { return mEnvironmentTile; }
    }

    /// <summary>
    /// Set each frame in UpdateObjectsAnimations: it is true only while the catcher's sequence runs
    /// and the ball blend is below 0.85. OnRunStart reads it.
    /// </summary>
    public bool igorBallInTheAir { get; private set;}

    private bool tileRendererEnabled
    {
        get
        {
            return mEnvironmentTileRenderer.enabled;
        }
        set
        {
            mEnvironmentTileRenderer.enabled = value;
        }
    }

    private bool skyDomeRendererEnabled
    {
        get
        {
            return mSkyDomeRenderer.enabled;
        }
        set
        {
            mSkyDomeRenderer.enabled = value;
        }
    }

    private bool moonGlowRendererEnabled
    {
        get
        {
            return mMoonGlowRenderer.enabled;
        }
        set
        {
            mMoonGlowRenderer.enabled = value;
        }
    }

    private bool igorBallRendererEnabled
    {
        get
        {
            return mIgorBallRenderer.enabled;
        }
        set
        {
            mIgorBallRenderer.enabled = value;
        }
    }

    /// <summary>
    /// The value is clamped to 0..1, and the shader is updated only when the clamped value changes,
    /// so writing the same value every frame does not touch the material.
    /// </summary>
    private float moonGlowAlpha
    {
        get
        {
            return mMoonGlowAlpha;
        }
        set
        {
            float alpha = Mathf.Clamp01(value);

            if (mMoonGlowAlpha == alpha) return;

            mMoonGlowAlpha = alpha;
            mMoonGlowRenderer.material.SetFloat("_Alpha", alpha);
        }
    }

    private float ballGlowAlpha
    {
        get
        {
            return mBallGlowAlpha;
        }
        set
        {
            float alpha = Mathf.Clamp01(value);

            if (mBallGlowAlpha == alpha) return;

            mBallGlowAlpha = alpha;
            mBallGlowRenderer.material.SetFloat("_Alpha", alpha);
        }
    }

    /// <summary>
    /// These point at either the small or the big belt, chosen in Enable. They are null before the
    /// first Enable, which is why UpdateObjectsAnimations and Disable check for null.
    /// </summary>
    private SkinnedMeshRenderer activeBeltRenderer { get; set; }
    private Animation activeBeltAnimation { get; set; }
    private GameObject activeBeltGo { get; set; }

    #endregion

    #region public methods
    public void Initialize()
    {
        // Must run first: LoadEnvironmentTile fills mMenuSetData, which LoadIgorBallAnimationGo
        // and LoadBelt read for character locations and rotations.
        mEnvironmentTile = LoadEnvironmentTile(out mEnvironmentTileGo, out mEnvironmentTileRenderer);

        mRoot           = new GameObject("Menu Environment Root");
        mCastleSprites  = LoadCastleSprites(mRoot);
        mZombieTables   = LoadZombieTables(mRoot);
        mSkyDome        = LoadSkyDome(mRoot, out mSkyDomeRenderer);
        mMoonGlow       = LoadMoonGlow(mRoot, out mMoonGlowRenderer);
        mIgorBallAnimationGo = LoadIgorBallAnimationGo(mRoot, mMenuSetData, out mIgorBallAnimationBone, out mIgorBallAnimation);
        mIgorBallGo     = LoadIgorBallAsCoin(mRoot, out mIgorBallRenderer);

        mBeltSmallGo = LoadBelt(mRoot, mMenuSetData, "Various/Menu Props/Belt/Belt_Small_animation_01", out mBeltSmallRenderer, out mBeltSmallAnimation);
        mBeltBigGo = LoadBelt(mRoot, mMenuSetData, "Various/Menu Props/Belt/Belt_Big_animation_01", out mBeltBigRenderer, out mBeltBigAnimation);

        // A static event subscription; the handler returns at once while the environment is
        // disabled.
        CastleManager.castleNodeBuilt += OnCastleNodeBuilt;

        mTimeDilationIn = CurveConfig.LoadCurveConfig("Various/Menu Props/Animations/TimeDilationIn");
        mTimeDilationOut = CurveConfig.LoadCurveConfig("Various/Menu Props/Animations/TimeDilationOut");

        mIgorBallAnimationBland = CurveConfig.LoadCurveConfig("Various/Menu Props/Animations/IgorBallAnimationBland");
    }

    public void OnRunStart()
    {
        // A ball that is mid-flight when a run starts stays visible; otherwise it is hidden.
        if(!igorBallInTheAir)
        {
            igorBallRendererEnabled = false;
        }
    }

    private GameObject LoadBelt(GameObject iRoot, MenuSetData iSetData, string iPrefabLocation, out SkinnedMeshRenderer outBeltRenderer, out Animation outBeltAnimation)
    {
        GameObject beltPrefab = Resources.Load(iPrefabLocation) as GameObject;

        if (beltPrefab == null)
        {
            Debug.LogError("Menu Environment: Unable to load belt prefab at " + iPrefabLocation);
            outBeltRenderer = null;
            outBeltAnimation = null;
            return null;
        }

        // The same offset as the ball root in LoadIgorBallAnimationGo, applied here to the player
        // character's location.
        const float IgorBallRadius = 0.018f;

        GameObject belt = GameObject.Instantiate(beltPrefab);
        belt.transform.parent = iRoot.transform;

        belt.transform.position = iSetData.PlayerCharacterLocation + new Vector3(0.057f, 0.12f, IgorBallRadius);
        belt.transform.eulerAngles = new Vector3(0f, iSetData.PlayerCharacterRotation, 0f);

        outBeltRenderer = belt.GetComponentInChildren<SkinnedMeshRenderer>();
        // The belt starts hidden with its animation stopped. Enable shows the chosen belt, and
        // UpdateObjectsAnimations poses it by sampling the clip directly.
        outBeltRenderer.enabled = false;
        outBeltAnimation = belt.GetComponent<Animation>();
        outBeltAnimation.Stop();

        return belt;
    }

    public void Update(float iDeltaTime)
    {
        // Props are posed before the timer and state advance, so they see the state as it stood at
        // the start of this frame.
        UpdateObjectsAnimations(iDeltaTime);

        mAnimationStateTime += iDeltaTime;

        switch (animationState)
        {
            case AnimationState.Warmup:         UpdateWarmupState(iDeltaTime); break;
            case AnimationState.Awake:          UpdateAwakeState(iDeltaTime); break;
            case AnimationState.TimeSuspended:  UpdateTimeSuspendedState(iDeltaTime); break;
            case AnimationState.StartRun:       UpdateStartRunState(iDeltaTime); break;
            case AnimationState.None:
            default:
            break;
        }
    }
    private void UpdateObjectsAnimations(float iDeltaTime)
    {
        // Alpha = sin(unscaled time) × 0.2 + 0.6 swings between 0.4 and 0.8. Unscaled time keeps
        // the pulse steady while the time dilation below slows the scene.
        moonGlowAlpha = Mathf.Sin(Time.unscaledTime) * 0.2f + 0.6f;

        // Belt animation handling
        var runnerAvatar = CommonObjects.runnerController.avatar;
        // While the runner's animator state hash equals this value, the belt follows that state's
        // progress. Otherwise it is held at the clip start during Warmup and Awake, and at the
        // clip end in later states.
        bool animationSequenceRunning = runnerAvatar.stateNameHush == 0x55694079;
        float beltAnimationOffset;

        if(animationSequenceRunning)
        {
            beltAnimationOffset = runnerAvatar.stateNormalizedTime;
        }
        else
        {
            if(animationState == AnimationState.Warmup || animationState == AnimationState.Awake)
            {
                beltAnimationOffset = 0.0f;
            }
            else
            {
                beltAnimationOffset = 1.0f;
            }

        }

        {
            if(activeBeltAnimation != null)
            {
                // The component is switched off when the offset is at the start. Either way, the
                // clip state is set to full weight at the chosen normalized time and Sample
                // applies that pose immediately.
                activeBeltAnimation.enabled = beltAnimationOffset > 0.001f;
                const string CLIP_NAME = "Take 001";
                UnityEngine.AnimationState beltState = activeBeltAnimation[CLIP_NAME];
                beltState.enabled = true;
                beltState.weight = 1;
                beltState.normalizedTime = beltAnimationOffset;

                activeBeltAnimation.Sample();
            }
        }

        // Ball animation handling
        var catchRunnerAvatar = CommonObjects.catchRunner.avatar;

        bool ballAnimationSequenceRunning = catchRunnerAvatar.stateNameHush == 0x55694079;
        // A fixed point in the catcher's right-hand bone space, where the held ball sits.
        Vector3 ballBonePosition = catchRunnerAvatar.rightHandBone.TransformPoint(new Vector3(-0.0178f, 0.065f, 0f));

        // Hide the ball during the initial phases
        float ballAnimationOffset;
        if(ballAnimationSequenceRunning)
        {
            // Remaps the catcher's progress so the clip stays at 0 until 0.2 and reaches 1 near
            // 0.845. For example, progress 0.5 gives (0.5 − 0.2) × 1.55 = 0.465.
            ballAnimationOffset = Mathf.Clamp01((catchRunnerAvatar.stateNormalizedTime - 0.2f) * 1.55f);
        }
        else
        {
            if(animationState == AnimationState.Warmup || animationState == AnimationState.Awake)
            {
                ballAnimationOffset = 0.0f;
            }
            else
            {
                ballAnimationOffset = 1.0f;
            }
        }

        {
            const string CLIP_NAME = "Take 001";
            UnityEngine.AnimationState state = mIgorBallAnimation[CLIP_NAME];
            state.enabled = true;
            state.weight = 1;
            state.normalizedTime = ballAnimationOffset;
            mIgorBallAnimation.Sample();
        }

        if(ballAnimationSequenceRunning)
        {
            float normalizedTime = catchRunnerAvatar.stateNormalizedTime;

            Vector3 igorPosition = mMenuSetData.CatchCharacterLocation + new Vector3(0.057f, 0.105f, 0.06f);
            Vector3 coinPosition = mMenuSetData.CatchCharacterLocation + new Vector3(0.04f, 0.105f, 0.05f);
            // Slides the clip root from the start offset toward the coin offset, covering 90% of
            // the distance by the end of the state.
            mIgorBallAnimationGo.transform.position = Vector3.Lerp(igorPosition, coinPosition, normalizedTime * 0.9f);

            Vector3 animationBonePosition = mIgorBallAnimationBone.transform.position;

            float blend = mIgorBallAnimationBland.Evaluate(normalizedTime);

            // Blend 0 puts the ball on the animated bone and 1 in the catcher's hand; from 0.85
            // upward it no longer counts as in the air.
            mIgorBallGo.transform.position = Vector3.Lerp(animationBonePosition, ballBonePosition, blend);

            igorBallInTheAir = blend < 0.85;
        }
        else
        {
            mIgorBallGo.transform.position = ballBonePosition;
            // Outside the sequence the ball sits in the hand, and the clip root returns to the
            // rest offset that LoadIgorBallAnimationGo also uses.
            mIgorBallAnimationGo.transform.position = mMenuSetData.CatchCharacterLocation + new Vector3(0.057f, 0.12f, 0.018f);

            igorBallInTheAir = false;
        }
    }

    private void OnAnimationStateChange(AnimationState iValue)
    {
        // Every real transition restarts the state timer that Awake and StartRun divide by their
        // durations.
        mAnimationStateTime = 0;

        if(iValue == AnimationState.Warmup)
        {
            mWarmupUpdatesCount = 0;
        }
        else if(iValue == AnimationState.Awake)
        {
            // Entering Awake switches both avatars from the awake pose set in Enable to idle.
            CommonObjects.catchRunner.avatar.AnimateIdle();
            CommonObjects.runnerController.avatar.AnimateIdle();
        }
        else if(iValue == AnimationState.TimeSuspended)
        {
        }
    }

    void UpdateWarmupState(float iDeltaTime)
    {
        mWarmupUpdatesCount++;

        // Keeps time at normal speed while warming up.
        TimeScaleController.manualControlTimeScale = 1;

        float numberOfUpdatesNeededForAwake = mSlowWarmUp? SlowWarmupStateUpdates: FastWarmupStateUpdates;
                            
        // The counter is reset to 0 on entry and incremented first, so a slow warmup advances on
        // its 60th update and a fast one on its 4th.
        if(mWarmupUpdatesCount >= numberOfUpdatesNeededForAwake)
        {
            animationState += 1;
            return;
        }
    }

    void UpdateTimeSuspendedState(float iDeltaTime)
    {
    }

    void UpdateAwakeState(float iDeltaTime)
    {
        float effectTime = mAnimationStateTime / StateDurationAwake;
        // For example, 0.65 s into Awake gives effectTime 0.5 for the curve. At 1.3 s the state
        // moves to TimeSuspended, which sets no time scale, so the curve's last value stays in
        // force.
        TimeScaleController.manualControlTimeScale = mTimeDilationIn.Evaluate(effectTime);

        if(effectTime >= 1)
        {
            animationState += 1;
            return;
        }
    }

    void UpdateStartRunState(float iDeltaTime)
    {
        float effectTime = mAnimationStateTime / StateDurationStartRun;
        TimeScaleController.manualControlTimeScale = mTimeDilationOut.Evaluate(effectTime);

        // The callback fires once, in the update where the ramp completes, before the state drops
        // to None.
        if(effectTime >= 1)
        {
            if(mRunSequenceFinishCallback != null)
            {
                mRunSequenceFinishCallback();
            }

            animationState += 1;
            return;
        }
    }

    /// <summary>
    /// Called when the menu tile is released. It disables the scene without forcing the characters
    /// into the awake pose.
    /// </summary>
    public void EnvironmentReleaseHandler(Tile itile)
    {
        mEnvironmentTile.onRelease();

        if (enabled)
            Disable(false);
    }

    /// <summary>
    /// Works from any state. If already in StartRun, the setter does nothing, so the ramp keeps its
    /// timer and only the callback is replaced.
    /// </summary>
    public void StartRunSequence(Action iFinishCallback)
    {
        mRunSequenceFinishCallback = iFinishCallback;
        animationState = AnimationState.StartRun;
    }

    /// <summary>
    /// Requires Initialize to have loaded the tile, sky dome, moon glow and ball renderers, since
    /// the renderer properties use them directly.
    /// </summary>
    public void Disable(bool iCharactersPropAwakePose = false)
    {
        tileRendererEnabled     = false;
        skyDomeRendererEnabled  = false;
        moonGlowRendererEnabled = false;
        igorBallRendererEnabled = false;

        if(activeBeltRenderer != null)
        {
            activeBeltRenderer.enabled = false;
        }            

        if (mCastleSprites != null)
        {
            foreach (GameObject go in mCastleSprites)
                go.SetActive(false);
        }


        if (mZombieTables != null)
        {
            foreach (GameObject go in mZombieTables)
                go.SetActive(false);
        }

        // Only when asked are both avatars reset and posed awake; otherwise they keep their
        // current animation.
        if(iCharactersPropAwakePose)
        {
            CommonObjects.catchRunner.avatar.ResetAnimationStates();
            CommonObjects.catchRunner.avatar.SetAwakePose();
            CommonObjects.runnerController.avatar.ResetAnimationStates();
            CommonObjects.runnerController.avatar.SetAwakePose();
        }

        animationState = AnimationState.None;
        enabled = false;
    }

    public void Enable(bool iWarmup = false)
    {
        tileRendererEnabled     = true;
        skyDomeRendererEnabled  = true;
        moonGlowRendererEnabled = true;
        igorBallRendererEnabled = true;

        var runnerAvatar = CommonObjects.runnerController.avatar;
        CharacterData characterAvatarData = runnerAvatar.mData;

        // Any belt size other than Small uses the big belt.
        if (characterAvatarData.beltSize == CharacterData.BeltSize.Small)
        {
            activeBeltGo        = mBeltSmallGo;
            activeBeltAnimation = mBeltSmallAnimation;
            activeBeltRenderer  = mBeltSmallRenderer;
        } 
        else
        {
            activeBeltGo        = mBeltBigGo;
            activeBeltAnimation = mBeltBigAnimation;
            activeBeltRenderer  = mBeltBigRenderer;
        }

        activeBeltRenderer.enabled = true;

        // All variants are hidden first, so exactly one castle and one table are active after
        // selection.
        if (mCastleSprites != null)
        {
            foreach (GameObject go in mCastleSprites)
                go.SetActive(false);
        }

        if (mZombieTables != null)
        {
            foreach (GameObject go in mZombieTables)
                go.SetActive(false);
        }


        GameObject castleSpriteSelected = SelectCastleSprite(mCastleSprites);

        castleSpriteSelected.SetActive(true);

        GameObject zombieTableSelected = SelectZombieTable(mZombieTables);

        zombieTableSelected.SetActive(true);

        // Both avatars start from the awake pose; entering Awake later switches them to idle.
        CommonObjects.catchRunner.avatar.ResetAnimationStates();
        CommonObjects.catchRunner.avatar.SetAwakePose();
        CommonObjects.runnerController.avatar.ResetAnimationStates();
        CommonObjects.runnerController.avatar.SetAwakePose();

        // Chosen before entering Warmup, which reads it on every update to decide when to advance.
        mSlowWarmUp = iWarmup;
        animationState = AnimationState.Warmup;
        enabled = true;
    }

    #endregion 

    #region private methods
    private void OnCastleNodeBuilt(CastleManager.Node iNode)
    {
        if(!mEnabled) return;
    }


    /// <summary>
    /// Levels past the end clamp to the last variant: with three sprites, level 5 selects index 2.
    /// </summary>
    private GameObject SelectCastleSprite(GameObject[] iCastleSprites)
    {
        int castleSpriteLevel = CastleManager.castleEffects.menuCastleSpriteLevel;

        if (castleSpriteLevel >= iCastleSprites.Length)
        {
            return iCastleSprites[iCastleSprites.Length - 1];
        }        

        return iCastleSprites[castleSpriteLevel];
    }

    /// <summary>
    /// Uses the same castle level as SelectCastleSprite, so the castle and table variants stay
    /// paired by index.
    /// </summary>
    private GameObject SelectZombieTable(GameObject[] iZombieTables)
    {
        int castleSpriteLevel = CastleManager.castleEffects.menuCastleSpriteLevel;

        if (castleSpriteLevel >= iZombieTables.Length)
        {
            return iZombieTables[iZombieTables.Length - 1];
        }

        return iZombieTables[castleSpriteLevel];
    }

    private GameObject LoadBallGlow(GameObject iRoot, out MeshRenderer outBallGlowRenderer)
    {
        GameObject glowPlane = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Popup Gui/RewardGlow_1", ResourceUtils.MaterialType.GuiColorAlpha, "Reward Glow");
        glowPlane.transform.parent = iRoot.transform;

        glowPlane.transform.position = new Vector3(0.03f, -0.02f, 0f);
        glowPlane.transform.localScale = Vector3.one * 0.2f;

        outBallGlowRenderer = glowPlane.GetComponent<MeshRenderer>();

        // Set color
        outBallGlowRenderer.material.SetColor("_Color", new Color32(174, 238, 255, 255));

        return glowPlane;
    }

    /// <summary>
    /// Takes the first tile whose set matches the set name, and that set's data cast to
    /// MenuSetData. First throws if no tile matches. A missing set leaves mMenuSetData as it was.
    /// </summary>
    private Tile LoadEnvironmentTile(out GameObject outGameObject, out MeshRenderer outMeshRenderer)
    {
        int setEnvironmentTileId = Database.Tiles.mTiles.First(_tile => _tile.Value.Set == "Menu Enviroment").Key;
        KeyValuePair<string, TileCatalog.SetCollection> tileSetCollection = Database.Tiles.catalog.sets.FirstOrDefault(_tileSet => _tileSet.Value.data.setName.Equals("Menu Enviroment"));

        if (tileSetCollection.Value != null)
        {
            mMenuSetData = tileSetCollection.Value.data as MenuSetData;
        }

        Tile tile = TilePool.GetTile(setEnvironmentTileId);

        if (tile == null)
        {
            Debug.LogError("MenuEnvironment: Unable to get Tile Component of environment object in Menu Environment set.");
            outGameObject = null;
            outMeshRenderer = null;

            return null;
        }

        tile.isMenuEnviroment = true;
        tile.InitializeTile();
        // Prepared like a path tile placed at position 0, with rendering switched on.
        tile.onPathPlacement(0);
        tile.renderingEnabled = true;

        outGameObject = tile.gameObject;
        outMeshRenderer = tile.gameObject.GetComponent<MeshRenderer>();

        return tile;
    }

    private GameObject[] LoadCastleSprites(GameObject iRoot)
    {
        // Array order defines which castle level each variant stands for in SelectCastleSprite.
        GameObject[] castleSpritesPrefabs = new[]
        {
            Resources.Load("Environment/Tile Sets/Menu Enviroment/Tiles Prefabs/main_menu_castle_v01") as GameObject,
            Resources.Load("Environment/Tile Sets/Menu Enviroment/Tiles Prefabs/main_menu_castle_v02") as GameObject,
            Resources.Load("Environment/Tile Sets/Menu Enviroment/Tiles Prefabs/main_menu_castle_v03") as GameObject
        };

        GameObject[] castleSprites = new GameObject[castleSpritesPrefabs.Length];

        for (int i = 0; i < castleSpritesPrefabs.Length; ++i)
        {
            castleSprites[i] = GameObject.Instantiate(castleSpritesPrefabs[i]);
            // Instantiated hidden; Enable activates exactly one.
            castleSprites[i].SetActive(false);
            castleSprites[i].transform.parent = iRoot.transform;
        }

        return castleSprites;
    }

    private GameObject[] LoadZombieTables(GameObject iRoot)
    {
        // Array order matches the castle variants, since SelectZombieTable indexes both by the
        // same level.
        GameObject[] zombieTablesPrefabs = new[]
        {
            Resources.Load("Environment/Tile Sets/Menu Enviroment/Tiles Prefabs/main_menu_table_v01") as GameObject,
            Resources.Load("Environment/Tile Sets/Menu Enviroment/Tiles Prefabs/main_menu_table_v02") as GameObject,
            Resources.Load("Environment/Tile Sets/Menu Enviroment/Tiles Prefabs/main_menu_table_v03") as GameObject
        };

        GameObject[] zombieTables = new GameObject[zombieTablesPrefabs.Length];

        for (int i = 0; i < zombieTablesPrefabs.Length; ++i)
        {
            zombieTables[i] = GameObject.Instantiate(zombieTablesPrefabs[i]);
            zombieTables[i].SetActive(false);
            zombieTables[i].transform.parent = iRoot.transform;
        }

        return zombieTables;
    }

    private GameObject LoadMoonGlow(GameObject iRoot, out MeshRenderer outMoonGlowRenderer)
    {
        GameObject moonGlowPlane = ResourceUtils.AssemblePlaneGOFromTexture("Environment/FX/Textures/MoonGlow", ResourceUtils.MaterialType.GuiAlpha, "Reward Glow");
        moonGlowPlane.transform.parent = iRoot.transform;

        // These fixed transform values place the glow in the sky; UpdateObjectsAnimations pulses
        // its alpha every frame.
        moonGlowPlane.transform.localScale = Vector3.one * 8.179114f;
        moonGlowPlane.transform.localPosition = new Vector3(-18.94f, 16.35f, 21.53f);
        moonGlowPlane.transform.localEulerAngles = new Vector3(73.97777f, 315.3438f, 180f);

        outMoonGlowRenderer = moonGlowPlane.GetComponent<MeshRenderer>();

        return moonGlowPlane;
    }

    private GameObject LoadIgorBallAnimationGo(GameObject iRoot, MenuSetData iSetData, out GameObject outAnimationBone, out Animation outIgorBallAnimation)
    {
        GameObject igorBallPrefab = Resources.Load("Various/Menu Props/IgorBall/IgorBall Prefab") as GameObject;

        if (igorBallPrefab == null)
        {
            Debug.LogError("Menu Environment: Unable to load IgorBall prefab at Various/Menu Props/IgorBall/IgorBall Prefab");
            outAnimationBone = null;
            outIgorBallAnimation = null;
            return null;
        }

        const float IgorBallRadius = 0.018f;

        // An extra root carries the position and yaw so the clip animates the ball inside it.
        // UpdateObjectsAnimations moves this root, and the visible ball follows the animated
        // instance's world position.
        GameObject root = new GameObject("IgorBall Root");
        root.transform.parent = iRoot.transform;

        GameObject igorBall = GameObject.Instantiate(igorBallPrefab);
        igorBall.transform.parent = root.transform;

        root.transform.position = iSetData.CatchCharacterLocation + new Vector3(0.057f, 0.12f, IgorBallRadius);
        root.transform.eulerAngles = new Vector3(0f, iSetData.CatchCharacterRotation, 0f);

        MeshRenderer renderer = igorBall.GetComponentInChildren<MeshRenderer>();
        // The animated mesh stays hidden; the visible ball is the coin from LoadIgorBallAsCoin,
        // which tracks the animated instance.
        renderer.enabled = false;
        outAnimationBone = igorBall;
        outIgorBallAnimation = igorBall.GetComponent<Animation>();

        return root;
    }

    private GameObject LoadSkyDome(GameObject iRoot, out MeshRenderer outSkyDomeRenderer)
    {
        GameObject skyDomePrefab = Resources.Load("Various/Menu Props/Skydome/SkyDome Prefab") as GameObject;

        if (skyDomePrefab == null)
        {
            Debug.LogError("Menu Environment: Unable to load skydome prefab at Various/Menu Props/Skydome/SkyDome Prefab");
            outSkyDomeRenderer = null;
            return null;
        }

        GameObject skyDome = GameObject.Instantiate(skyDomePrefab);
        skyDome.transform.parent = iRoot.transform;

        skyDome.transform.position = SkyDomePosition;
        skyDome.transform.eulerAngles = SkyDomeRotation;

        outSkyDomeRenderer = skyDome.GetComponent<MeshRenderer>();

        return skyDome;
    }

    private GameObject LoadIgorBallAsCoin(GameObject iRoot, out MeshRenderer outIgorBallRenderer)
    {
        // A coin from Coin.Create is the visible ball. Its material gets a wind vector and low
        // shininess, and it is scaled to 30%.
        var igorBallCoin = Coin.Create(iRoot);

        outIgorBallRenderer = igorBallCoin.GetComponent<MeshRenderer>();

        // Set wind
        outIgorBallRenderer.material.SetVector("_Wind", new Vector4(0.25f, -0.05f, 0f, 1f));
        outIgorBallRenderer.material.SetFloat("_Shininess", 0.0011f);

        igorBallCoin.gameObject.transform.localScale = Vector3.one * 0.3f;

        return igorBallCoin.gameObject;
    }
    #endregion
}
