/*
 * Drives the run camera. A root object holds the camera, a transform point that follows the
 * runner, and an animated bone that carries the menu view. The constructor builds these, applies
 * the first loaded preset or a default setup, and loads the menu-to-run fog curve. Each Update
 * animates fog, then field of view, then picks a pose by state, writes it to the camera and adds
 * shake. UpdateRunnerPosition supplies the runner pose the run view follows, and SubscribeToEvents
 * links monster taps to a wider view and capture to shake.
 */
using UnityEngine;
using System;
using System.Linq;
using Random = UnityEngine.Random;

public partial class SceneCamera
{
    public enum State
    {
        None,
        Menu,
        MenuRunBlending,
        Run,
        KnockedOut
    }

    /// <summary>
    /// Degrees that UpdateFov adds to the field of view while the menu modifier is at full power.
    /// </summary>
    private const float MainMenuAdditionalFog = 2.0f;
    /// <summary>
    /// Degrees added when the smoothed monster modifier is at 1.
    /// </summary>
    private const float MonsterFovMaxModification = 10.0f;
    /// <summary>
    /// Largest shake offset, in camera-local units, at full shake power.
    /// </summary>
    private const float CameraShakeFxMax = 0.07f;
    /// <summary>
    /// Seconds at the end of the transition clip during which the camera blends from the bone pose
    /// to the runner view.
    /// </summary>
    private const float CameraMenuRunTransitionTimeOffset = 3.0f;
    private const string CameraPresetsLocation = "Temp/CameraPresets/";
    private const bool EnableGifRecorder = false;
    private readonly Camera mCamera;
    private readonly GameObject mCameraRootGO;
    private float mDiveInBlendSpeed;
    private float mDiveOutBlendSpeed;
    private AnimationCurve mDiveAnimationCurve;
    private AnimationCurve mKnockOutAnimationCurve;
    private AnimationCurve MenuRunFogBlendAnimation;
    private Vector3 mDivePosition;
    private Vector3 mDiveRotation;
    private Vector3 mRunnerPosition;
    private Vector3 mRunnerRotation;
    private Vector3 mPresetPosition;
    private Vector3 mPresetRotation;
    private Vector3 mKnockOutPosition;
    private Vector3 mKnockOutRotation;
    private Transform mRunnerPointTransformer;
    private float mPresetFieldOfView;
    /// <summary>
    /// Dive progress from 0 (preset view) to 1 (dive view), before the dive curve reshapes it.
    /// </summary>
    private float mDiveBlend;
    private State mState;
    private Animation mMenuTransitionBoneAnimation;
    private float mTransitionAnimationDuration;
    /// <summary>
    /// Seconds played of the transition clip. It resets on entering Menu or MenuRunBlending and
    /// advances in any other state.
    /// </summary>
    private float mMenuTransitionAnimationTime;
    private bool mAnimateFogChange;
    private float mFogChangeAnimationTime;
    private Color mTargetFogColor;
    private float mTargetFogStart;
    private float mTargetFogEnd;
    public CameraPreset[] mCameraPresets;
    public string mPresetName;
    private bool mCameraDive;
    private float mFieldOfView;
    /// <summary>
    /// Raw monster tap level in 0..1. Taps raise it, it decays back toward 0, and
    /// mSmoothedMonsterFovModificator trails it.
    /// </summary>
    private float mMonsterFovModificator;
    private float mSmoothedMonsterFovModificator = 0.0f;
    /// <summary>
    /// Ranges 0 to 1; AnimateCameraShake sets it to 1 and each frame decays it.
    /// </summary>
    private float mCameraShakePower = 0.0f;
    private float mKnockOutStateTime;
    private bool mEnableKnockedOutState;
    private float mMenuFovModifierPower;

    public SceneCamera()
    {
        mCameraRootGO = CreateRoot();
        mCamera = CreateCamera(mCameraRootGO);
        mCameraPresets = LoadPresets();
        mRunnerPointTransformer = LoadTransformPoint(mCameraRootGO);

        // With no presets, the default setup gives the run its camera place, field of view and
        // dive curve; the dive and knock-out settings stay at their defaults.
        if (mCameraPresets == null || mCameraPresets.Length == 0)
        {
            LoadDefaultCameraSetup();
        }
        else
        {
            ApplyPreset(mCameraPresets[0]);
        }

        LoadTranstionBone(mCameraRootGO, out mMenuTransitionBoneAnimation, out mTransitionAnimationDuration);

        MenuRunFogBlendAnimation = CurveConfig.LoadCurveConfig ("Various/Menu Props/Animations/CameraMenuRunFogBlend");
    }

    public State state
    {
        get
        {
            return mState;
        }
        // OnStateChange runs only on a real change, so setting the same state again does not reset
        // the transition or knock-out timers.
        set
        {
            if (mState == value)
            {
                return;
            }
            mState = value;
            OnStateChange(value);
        }
    }

    /// <summary>
    /// Read on the runner path: UpdateRunnerTransformPoint blends toward the dive view while this
    /// is true and back while it is false.
    /// </summary>
    public bool enableCameraDive
    {
        get
        {
            return mCameraDive;
        }

        set
        {
            if (mCameraDive == value)
            {
                return;
            }

            mCameraDive = value;
        }
    }

    /// <summary>
    /// The runner-following transform point, given a new pose on each runner-path update.
    /// </summary>
    public Transform cameraSpaceTransform
    {
        get
        {
            return mRunnerPointTransformer;
        }
    }

    public Transform cameraTransform
    {
        get
        {
            return mCamera.transform;
        }
    }

    private float fieldOfView
    {
        set
        {
            // Changes under 0.03 degrees are dropped without touching the camera.
            if (Math.Abs(mFieldOfView - value) < 0.03f)
            {
                return;
            }
            mFieldOfView = value;
            mCamera.fieldOfView = value;
        }
        get
        {
            return mFieldOfView;
        }
    }

    /// <summary>
    /// Copies a preset's offsets, dive and knock-out settings into the fields the update paths
    /// read. Preset and dive offsets are applied in the runner point's local space. The field of
    /// view is written straight to the camera and its backing field, bypassing the 0.03 threshold.
    /// </summary>
    public void ApplyPreset(CameraPreset iCameraPreset)
    {
        mPresetPosition = iCameraPreset.Position;
        mPresetRotation = iCameraPreset.Rotation;

        mDivePosition = iCameraPreset.DivePosition;
        mDiveRotation = iCameraPreset.DiveRotation;

        mKnockOutPosition = iCameraPreset.KnockOutPosition;
        mKnockOutRotation = iCameraPreset.KnockOutRotation;

        mDiveInBlendSpeed = iCameraPreset.DiveInBlendSpeed;
        mDiveOutBlendSpeed = iCameraPreset.DiveOutBlendSpeed;
        mDiveAnimationCurve = iCameraPreset.DiveAnimationCurve;
        mKnockOutAnimationCurve = iCameraPreset.KnockOutAnimationCurve;
        mEnableKnockedOutState = iCameraPreset.EnableKnockedOutState;

        mPresetFieldOfView = iCameraPreset.FieldOfView;

        mPresetName = iCameraPreset.name;

        mCamera.fieldOfView = mPresetFieldOfView;
        mFieldOfView = mPresetFieldOfView;
    }

    /// <summary>
    /// Needs CommonObjects.runnerController and catchRunner to exist already. Each call adds
    /// another subscription.
    /// </summary>
    public void SubscribeToEvents()
    {
        CommonObjects.runnerController.mMonsterComponent.OnMonsterTap += AnimateMonsterTap;

        CommonObjects.catchRunner.OnCapturedByMonsterEvent += AnimateCameraShake;
    }

    public void Update(float iDeltaTime)
    {
        // During the menu-to-run blend, fog follows the transition clip; otherwise only an
        // animation started by SwitchFog moves it.
        if (state != State.MenuRunBlending)
        {
            UpdateFogAnimation(iDeltaTime);
        }
        else
        {
            UpdateMenuRunFogAnimation(iDeltaTime);
        }

        UpdateFov(iDeltaTime);

        Vector3 resultPosition = Vector3.zero;
        Vector3 resultRotation = Vector3.zero;

        switch (state)
        {
            // In None no pose is written, so the camera keeps its last pose and gets no shake.
            case State.None:
                return;
            case State.Menu:
                UpdateMenuState(iDeltaTime, out resultPosition, out resultRotation);
                break;
            case State.MenuRunBlending:
                UpdateMenuRunBlendingState(iDeltaTime, out resultPosition, out resultRotation);
                break;
            case State.Run:
                UpdateRunState(iDeltaTime, out resultPosition, out resultRotation);
                break;
            case State.KnockedOut:
                UpdateKnockedOutState(iDeltaTime, out resultPosition, out resultRotation);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        mCamera.transform.position = resultPosition;
        mCamera.transform.eulerAngles = resultRotation;

        // Translate works in the camera's own axes, so shake moves it sideways and up relative to
        // the view.
        mCamera.transform.Translate(UpdateCameraShake(iDeltaTime));
    }

    private void UpdateMenuRunFogAnimation(float iDeltaTime)
    {
        SetData catalogSetMenu = Database.Tiles.catalog.sets[PathDesigner.MenuSetName].data;
        SetData catalogSetRun = Database.Tiles.catalog.sets[CommonObjects.pathController.activeTileset].data;

        // The fraction of the clip played goes through the blend curve to mix the menu fog into
        // the active tileset's fog. The background colour follows, so the cleared sky matches the
        // fog.
        float time = mMenuTransitionAnimationTime / mTransitionAnimationDuration;
        float mod = MenuRunFogBlendAnimation.Evaluate (time);
        mCamera.backgroundColor = Color.Lerp(catalogSetMenu.fogColor, catalogSetRun.fogColor, mod);
        RenderSettings.fogColor = Color.Lerp(catalogSetMenu.fogColor, catalogSetRun.fogColor, mod);
        RenderSettings.fogStartDistance = Mathf.Lerp(catalogSetMenu.fogStart, catalogSetRun.fogStart, mod);
        RenderSettings.fogEndDistance = Mathf.Lerp(catalogSetMenu.fogEnd, catalogSetRun.fogEnd, mod);
    }

    private void UpdateMenuState(float iDeltaTime, out Vector3 outPosition, out Vector3 outRotation)
    {
        UpdateMenuTransformPoint(iDeltaTime, out outPosition, out outRotation);
    }

    private void UpdateMenuRunBlendingState(float iDeltaTime, out Vector3 outPosition, out Vector3 outRotation)
    {
        // Clamped to 0.2 s so one long frame cannot skip most of the transition.
        iDeltaTime = Mathf.Clamp(iDeltaTime, 0.0f, 0.2f);

        float runCameraBlend;

        // Example: with a 5 s clip, blendStart is 2 s. At 3.5 s runCameraBlend is 1.5 / 3 = 0.5;
        // past 5 s it is 1 and the state becomes Run.
        float blendStart = mTransitionAnimationDuration - CameraMenuRunTransitionTimeOffset;

        if (mMenuTransitionAnimationTime > mTransitionAnimationDuration)
        {
            runCameraBlend = 1.0f;
            state = State.Run;
        }
        else if (mMenuTransitionAnimationTime > blendStart)
        {
            runCameraBlend = (mMenuTransitionAnimationTime - blendStart) / CameraMenuRunTransitionTimeOffset;
        }
        else
        {
            runCameraBlend = 0.0f;
        }

        runCameraBlend = Mathf.Clamp01(runCameraBlend);

        Vector3 menuPointPosition;
        Vector3 menuPointRotation;
        // Both views are computed on every blend frame, so the bone clip keeps advancing and the
        // dive blend keeps updating underneath.
        UpdateMenuTransformPoint(iDeltaTime, out menuPointPosition, out menuPointRotation);
        Vector3 runnerPointPosition;
        Vector3 runnerPointRotation;
        UpdateRunnerTransformPoint(iDeltaTime, out runnerPointPosition, out runnerPointRotation);

        Vector3 resultPosition = Vector3.Lerp(menuPointPosition, runnerPointPosition, runCameraBlend);
        // LerpAngle works per axis and takes the short way round, so 350° to 10° passes through 0°
        // rather than 180°.
        Vector3 resultRotation = new Vector3(
            Mathf.LerpAngle(menuPointRotation.x, runnerPointRotation.x, runCameraBlend),
            Mathf.LerpAngle(menuPointRotation.y, runnerPointRotation.y, runCameraBlend),
            Mathf.LerpAngle(menuPointRotation.z, runnerPointRotation.z, runCameraBlend));

        outPosition = resultPosition;
        outRotation = resultRotation;
    }

    private void UpdateRunState(float iDeltaTime, out Vector3 outPosition, out Vector3 outRotation)
    {
        UpdateRunnerTransformPoint(iDeltaTime, out outPosition, out outRotation);
    }

    

    public void AnimateCameraShake()
    {
        AnimateCameraShake(1.0f);
    }

    /// <summary>
    /// Every call sets full shake power, which UpdateCameraShake then decays.
    /// </summary>
    public void AnimateCameraShake(float iPower = 1.0f)
    {
        mCameraShakePower = 1.0f;
    }

    private Vector3 UpdateCameraShake(float iDeltaTime)
    {
        if (mCameraShakePower < 0.001f)
        {
            return Vector3.zero;
        }

        // Decay is exponential: at 60 fps the step is 0.1, so power goes 1, 0.9, 0.81 and so on.
        // Below 0.001 the shake stops and no random offset is drawn.
        mCameraShakePower = Mathf.Lerp(mCameraShakePower, 0.0f, iDeltaTime * 6.0f);

        // The vertical range is half the horizontal, so at full power the offset is at most 0.07
        // sideways and 0.035 up or down.
        Vector3 offset = new Vector3(Random.Range(-1.0f, 1.0f), Random.Range(-0.5f, 0.5f), 0.0f);

        return offset * mCameraShakePower * CameraShakeFxMax;
    }

    private void UpdateFov(float iDeltaTime)
    {
        // The menu boost eases in at rate 6 while in Menu and out at rate 8 elsewhere, adding up
        // to 2 degrees.
        if (state == State.Menu)
        {
            mMenuFovModifierPower = Mathf.Lerp(mMenuFovModifierPower, 1.0f, iDeltaTime * 6.0f);
        }
        else
        {
            mMenuFovModifierPower = Mathf.Lerp(mMenuFovModifierPower, 0.0f, iDeltaTime * 8.0f);
        }

        float menuFovModifier = Mathf.Lerp(0.0f, MainMenuAdditionalFog, mMenuFovModifierPower);

        // Taps raise the raw level, which decays at rate 1, while the smoothed level chases it at
        // rate 8. A tap therefore widens the view quickly and lets it return slowly. Example: four
        // quick taps give a raw level of 0.2, worth up to 2 extra degrees.
        mSmoothedMonsterFovModificator = Mathf.Lerp(mSmoothedMonsterFovModificator, mMonsterFovModificator, iDeltaTime * 8.0f);
        mMonsterFovModificator = Mathf.Lerp(mMonsterFovModificator, 0.0f, iDeltaTime * 1.0f);
        fieldOfView = mPresetFieldOfView + mSmoothedMonsterFovModificator * MonsterFovMaxModification + menuFovModifier;
    }

    private void UpdateFogAnimation(float iDeltaTime)
    {
        if (!mAnimateFogChange)
        {
            return;
        }

        // At rate 0.2 the fraction reaches 1 after 5 s. Each frame lerps from the current value,
        // so the fog closes in faster than linear and lands on the target when the fraction
        // reaches 1.
        mFogChangeAnimationTime += iDeltaTime * 0.2f;

        if (mFogChangeAnimationTime > 1.0f)
        {
            mFogChangeAnimationTime = 1.0f;
            mAnimateFogChange = false;
        }

        mCamera.backgroundColor = Color.Lerp(mCamera.backgroundColor, mTargetFogColor, mFogChangeAnimationTime);
        RenderSettings.fogColor = Color.Lerp(mCamera.backgroundColor, mTargetFogColor, mFogChangeAnimationTime); ;
        RenderSettings.fogStartDistance = Mathf.Lerp(RenderSettings.fogStartDistance, mTargetFogStart, mFogChangeAnimationTime);
        RenderSettings.fogEndDistance = Mathf.Lerp(RenderSettings.fogEndDistance, mTargetFogEnd, mFogChangeAnimationTime);
    }

    /// <summary>
    /// Null or empty names are ignored, and unknown names are logged. With iAnimate the values
    /// become targets for UpdateFogAnimation; otherwise they apply at once and any running fog
    /// animation stops. Fog end is clamped to 6..100, so 150 becomes 100, while fog start is not
    /// clamped.
    /// </summary>
    public void SwitchFog(string iTileSetName, bool iAnimate = false)
    {
        if (string.IsNullOrEmpty(iTileSetName))
        {
            return;
        }

        TileCatalog catalog = Database.Tiles.catalog;

        if (!catalog.sets.ContainsKey(iTileSetName))
        {
            Debug.LogError("SceneCamera Unable to get SetData for " + iTileSetName + " : key is missing from dictionary.");
            return;
        }
        
        SetData setData = catalog.sets[iTileSetName].data;
        
        if (!catalog.sets.ContainsKey(iTileSetName))
        {
            Debug.LogError("SceneCamera Unable to get SetData for " + iTileSetName + " : SetData is missing from Catalog.");
            return;
        }

        if (iAnimate)
        {
            mAnimateFogChange = true;
            mFogChangeAnimationTime = 0.0f;
            mTargetFogColor = setData.fogColor;
            mTargetFogStart = setData.fogStart;
            mTargetFogEnd = Mathf.Clamp(setData.fogEnd,6.0f,100.0f);
        }
        else
        {
            mAnimateFogChange = false;
            mCamera.backgroundColor = setData.fogColor;
            RenderSettings.fogColor = setData.fogColor;
            RenderSettings.fogStartDistance = setData.fogStart;
            RenderSettings.fogEndDistance = Mathf.Clamp(setData.fogEnd,6.0f,100.0f);
        }
    }

    private void UpdateRunnerTransformPoint(float iDeltaTime, out Vector3 outPointPosition, out Vector3 outPointRotation)
    {
        if (enableCameraDive)
        {
            // Example: a dive-in speed of 2 reaches full dive in 0.5 s. The clamp keeps progress
            // in 0..1 before the curve is applied.
            mDiveBlend += iDeltaTime * mDiveInBlendSpeed;
        }
        else
        {
            mDiveBlend -= iDeltaTime * mDiveOutBlendSpeed;
        }

        mDiveBlend = Mathf.Clamp01(mDiveBlend);

        float diveBlend = mDiveAnimationCurve.Evaluate(mDiveBlend);

        // The point takes the runner's position and yaw, so TransformPoint turns the blended
        // preset/dive offset from runner space into world space.
        mRunnerPointTransformer.transform.position = mRunnerPosition;
        mRunnerPointTransformer.transform.eulerAngles = mRunnerRotation;

        outPointPosition = mRunnerPointTransformer.TransformPoint(Vector3.Lerp(mPresetPosition, mDivePosition, diveBlend));

        var presetQuaternion = Quaternion.Euler(mPresetRotation);
        var diveQuaternion = Quaternion.Euler(mDiveRotation);
        // The rotations blend as quaternions, and then the runner's yaw is applied on top.
        var blendedQuaternion = Quaternion.Lerp(presetQuaternion, diveQuaternion, diveBlend);

        outPointRotation = (mRunnerPointTransformer.rotation * blendedQuaternion).eulerAngles;
    }

    private void UpdateMenuTransformPoint(float iDeltaTime, out Vector3 outMenuPointPosition, out Vector3 outMenuPointRotation)
    {
        float sampleTime;
        // In Menu the bone is held at its first pose; in any other state its clip time advances by
        // the frame time.
        if (state == State.Menu)
        {
            sampleTime = 0.0f;
        }
        else
        {
            mMenuTransitionAnimationTime += iDeltaTime * 1.0f;
            sampleTime = mMenuTransitionAnimationTime;
        }

        SampleTransitionBone(sampleTime, out outMenuPointPosition, out outMenuPointRotation);
    }



    private CameraPreset[] LoadPresets()
    {
        UnityEngine.Object[] loadedObj = Resources.LoadAll(CameraPresetsLocation, typeof(CameraPreset));
        // Casts each loaded object. With none found the array is empty, and the constructor falls
        // back to the default setup.
        return Array.ConvertAll(loadedObj, item =>
            {
                return (CameraPreset)item;
            });
    }

    private GameObject CreateRoot()
    {
        return new GameObject("Run Camera Root");
    }

    private void LoadDefaultCameraSetup()
    {
        // Local to the root, which is created at the origin with no rotation.
        mCamera.transform.localPosition = new Vector3(-2.3555f, 2.0f, 0.0f);
        mCamera.transform.localEulerAngles = new Vector3(22.00001f, 90.0f, 0.0f);
        mCamera.fieldOfView = 46;

        // The run places the camera from these, as from a preset's.
        mPresetPosition = mCamera.transform.localPosition;
        mPresetRotation = mCamera.transform.localEulerAngles;
        mPresetFieldOfView = mCamera.fieldOfView;
        mDiveAnimationCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));

        mPresetName = "Default";
    }

    /// <summary>
    /// Only yaw is kept, and the stored pose is used on the next runner-path update.
    /// </summary>
    public void UpdateRunnerPosition(Vector3 iPosition, float iAngle)
    {
        mRunnerPosition = iPosition;
        mRunnerRotation = new Vector3(0.0f, iAngle, 0.0f);
    }

    private Camera CreateCamera(GameObject iRoot)
    {
        GameObject go = new GameObject { name = "Run Camera" };
        Camera c = go.AddComponent<Camera>();
        go.transform.parent = iRoot.transform;
        // Solid-colour clearing draws backgroundColor, which the fog code keeps in step with the
        // fog colour.
        c.clearFlags = CameraClearFlags.SolidColor;
        c.backgroundColor = new Color32(174, 211, 255, 0);
        c.orthographic = false;
        c.cullingMask = 257;
        c.fieldOfView = 46;
        c.farClipPlane = 1000.0f;
        c.nearClipPlane = 0.3f;
        c.depth = 0;
        return c;
    }



    private void LoadTranstionBone(GameObject iRoot, out Animation outAnimation, out float outAnimationLength)
    {
        GameObject loadedCameraBlendBone =
            UnityEngine.Object.Instantiate(Resources.Load("Various/CameraMenuRunBlendBone/CameraMenuRunBlendBone") as GameObject);

        loadedCameraBlendBone.transform.parent = iRoot.transform;

        outAnimation = loadedCameraBlendBone.GetComponent<Animation>();
        // The clip length sets how long the menu-to-run transition lasts.
        outAnimationLength = outAnimation["Take 001"].length;
    }

    private void SampleTransitionBone(float iTime, out Vector3 outPosition, out Vector3 outRotation)
    {
        // The state is enabled only while sampling and disabled afterwards, so the bone shows
        // exactly the requested time and the clip does not play on by itself.
        mMenuTransitionBoneAnimation["Take 001"].time = iTime;
        mMenuTransitionBoneAnimation["Take 001"].enabled = true;
        mMenuTransitionBoneAnimation["Take 001"].weight = 1.0f;
        mMenuTransitionBoneAnimation.Sample();
        mMenuTransitionBoneAnimation["Take 001"].enabled = false;

        // The camera pose comes from the bone's first child, in world space.
        var childTransform = mMenuTransitionBoneAnimation.transform.GetChild(0).transform;

        outPosition = childTransform.position;
        outRotation = childTransform.eulerAngles;
    }

    private void OnStateChange(State iState)
    {
        // Entering Menu or the blend restarts the transition clip from 0.
        if (iState == State.Menu || iState == State.MenuRunBlending)
        {
            mMenuTransitionAnimationTime = 0.0f;
        }

        if (iState == State.KnockedOut)
        {
            // When the preset disables knock-out, the setter reroutes the state to Run.
            if (!mEnableKnockedOutState)
            {
                state = State.Run;
            }

            mKnockOutStateTime = 0.0f;
        }
    }

    private Transform LoadTransformPoint(GameObject iRoot)
    {
        GameObject go = new GameObject("Camera Transform Point");
        go.transform.parent = iRoot.transform;
        return go.transform;
    }

    private void AnimateMonsterTap()
    {
        // Each tap adds 0.05 and the level is capped at 1, so at most 20 taps build up before
        // decay.
        mMonsterFovModificator = Mathf.Clamp01(mMonsterFovModificator + 0.05f);
    }
}
