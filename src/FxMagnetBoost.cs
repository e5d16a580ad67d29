/*
 * Renders a magnet boost effect at the runner's head: five wave meshes that shrink and rotate
 * through a repeating one-second cycle, plus a yellow glow plane. Everything hangs off one root
 * object, which Update moves to the head bone each frame and turns toward the camera. A small
 * state machine drives the fades. OnEnable enters AnimateIn, which fades the waves in and grows
 * the glow over 0.7 s before moving to Loop. EndAnimation enters AnimateOut, which fades over 0.5
 * s and then sets isReadyForRelease. OnDisable returns to None and hides the root.
 */
using UnityEngine;

internal class FxMagnetBoost : FxBase
{
    public enum State
    {
        None,
        AnimateIn,
        Loop,
        AnimateOut,
    }

    /// <summary>
    /// With a 0.2 s offset per wave and a 1 s cycle, the five waves are spread evenly through the
    /// cycle.
    /// </summary>
    private const int BrainWaves = 5;

    private const float BrainWavesAnimationDuration = 1f;
    private const float BrainWavesMaxAlpha = 1f;

    private const float AnimateInDuration = 0.7f;
    private const float AnimateOutDuration = 0.5f;

    private const float AnimationOffset = 0.2f;
    private const float WaveScaleFrom = 3.6f;
    private const float WaveScaleTo = 0.6f;
    private const float YAxisCompensation = 0.031f;
    private const float GlowScale = 0.16f;
    private const float SoundVolume = 0.5f;

    private const string WavePrefabLocation = "Various/Fx Props/Mesh/Boost_MagnetBrainWave";
    private const string WaveInversePrefabLocation = "Various/Fx Props/Mesh/Boost_MagnetBrainInverseWave";

    /// <summary>
    /// Wraps one instantiated wave. Both the alpha and animation setters recompute the material's
    /// _Alpha as curve(animation) * max * alpha, so a change to either one updates the opacity.
    /// </summary>
    private class WaveWrap
    {
        public WaveWrap(GameObject iRoot, bool iInverseRotation)
        {
            // The curve is static, loaded by the first wave constructed and shared by all waves.
            if (mAlphaAnimation == null)
            {
                mAlphaAnimation = CurveConfig.LoadCurveConfig("Various/Fx Props/Animations/BoostMagnet_WaveAlphaAnimation");
            }

            mWaveGo = LoadWave(iRoot, iInverseRotation, out mWaveRenderer);

            mRotationFrom = Quaternion.Euler(new Vector3(330, 270, 270));
            mRotationTo = Quaternion.Euler(new Vector3(30, 90, 90));
            // Inverse mode swaps the rotation endpoints and, in LoadWave, picks the inverse
            // prefab. The only caller here passes false.
            if (iInverseRotation)
            {
                var tmp = mRotationFrom;
                mRotationFrom = mRotationTo;
                mRotationTo = tmp;
            }
        }

        private static AnimationCurve mAlphaAnimation;

        private GameObject mWaveGo;
        private MeshRenderer mWaveRenderer;

        public float alpha
        {
            get { return mAlpha; }
            set
            {
                // Clamping happens before the comparison, so 1.4 followed by 2 both become 1 and
                // the second skips the material write. Renderer.material gives each wave its own
                // material instance, so waves fade independently.
                float cAlpha = Mathf.Clamp01(value);
                if (mAlpha == cAlpha)
                {
                    return;
                }

                mAlpha = cAlpha;

                mWaveRenderer.material.SetFloat("_Alpha", mAlphaAnimation.Evaluate(mAnimation) * BrainWavesMaxAlpha * mAlpha);
            }
        }
        public float animation
        {
            get { return mAnimation; }
            set
            {
                float cAnimation = Mathf.Clamp01(value);
                if (mAnimation == cAnimation)
                {
                    return;
                }

                mAnimation = cAnimation;

                mWaveRenderer.material.SetFloat("_Alpha", mAlphaAnimation.Evaluate(mAnimation) * BrainWavesMaxAlpha * mAlpha);
                // Scale shrinks from 3.6 to 0.6 over the cycle; for example, at 0.5 it is 2.1.
                mWaveGo.transform.localScale = Vector3.one * Mathf.Lerp(WaveScaleFrom, WaveScaleTo, cAnimation);
                mWaveGo.transform.localRotation = Quaternion.Lerp(mRotationFrom, mRotationTo, cAnimation);
            }
        }

        private float mAnimation;

        private Quaternion mRotationFrom;
        private Quaternion mRotationTo;

        private float mAlpha;

        private GameObject LoadWave(GameObject iRoot, bool iInverse, out MeshRenderer outRenderer)
        {
            string waveLocation;
            if (!iInverse)
            {
                waveLocation = WavePrefabLocation;
            }
            else
            {
                waveLocation = WaveInversePrefabLocation;
            }

            var waveGoPrefab = Resources.Load(waveLocation) as GameObject;
            var waveGo = GameObject.Instantiate(waveGoPrefab);
            waveGo.transform.parent = iRoot.transform;

            // This starting rotation is replaced by the animation setter's localRotation on the
            // first change of animation.
            waveGo.transform.localEulerAngles = new Vector3(270, 180, 0);
            waveGo.transform.localPosition = new Vector3(0, YAxisCompensation, 0);

            outRenderer = waveGo.GetComponent<MeshRenderer>();
            return waveGo;
        }
    }

    /// <summary>
    /// Shared by all instances and loaded by the first constructor.
    /// </summary>
    private static AnimationCurve mGlowScaleAnimation;

    private GameObject mRoot;
    private WaveWrap[] mWaves;

    private GameObject mGlow;
    private MeshRenderer mGlowRenderer;


    private State mState;
    private float mStateTime;

    private float mGlowScale;

    /// <summary>
    /// The timer is reset only on a real state change, and only entering AnimateIn plays the sound.
    /// </summary>
    private State state
    {
        get { return mState; }
        set
        {
            if (mState == value)
            {
                return;
            }

            mState = value;
            mStateTime = 0f;

            if (value == State.AnimateIn)
            {
                SoundSystem.PlayAudioClipGroup("Boost_Magnet", SoundVolume);
            }
        }
    }

    /// <summary>
    /// Sends the same value to every wave; each wave clamps it to 0 to 1.
    /// </summary>
    private float wavesAlpha
    {
        set
        {
            foreach (var waveWrap in mWaves)
            {
                waveWrap.alpha = value;
            }
        }
    }

    /// <summary>
    /// The value is not clamped here. On the last AnimateIn frame it can be about 1.07 (0.75 /
    /// 0.7), and in AnimateOut it can go below 0, so the curve is evaluated outside 0 to 1.
    /// </summary>
    private float glowScale
    {
        set
        {
            if (mGlowScale == value)
            {
                return;
            }
            mGlowScale = value;

            mGlow.transform.localScale = Vector3.one * mGlowScaleAnimation.Evaluate(value) * GlowScale;
        }
    }


    public override FxType type { get { return FxType.MagnetBoost; } }

    public FxMagnetBoost(GameObject iFxRoot)
    {
        if (mGlowScaleAnimation == null)
        {
            mGlowScaleAnimation = CurveConfig.LoadCurveConfig("Various/Fx Props/Animations/BoostMagnet_GlowScaleAnimation");
        }

        mRoot = new GameObject("Magnet Fx Root");
        mRoot.transform.parent = iFxRoot.transform;


        mWaves = new WaveWrap[BrainWaves];
        for (int i = 0; i < BrainWaves; i++)
        {
            mWaves[i] = new WaveWrap(mRoot, false);
        }
        mGlow = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Popup Gui/ChestGlow_2", ResourceUtils.MaterialType.GuiColorAlpha, "Head Glow");
        // The glow starts at zero scale and stays invisible until glowScale is first set to a
        // nonzero value.
        mGlow.transform.localScale *= 0;
        mGlow.transform.localEulerAngles = new Vector3(90, 0, 0);
        // Assigning transform.parent keeps the world pose, so the rotation and zero scale set
        // above are converted into mRoot's space, while the position below is set directly in
        // local space.
        mGlow.transform.parent = mRoot.transform;
        mGlow.transform.localPosition = new Vector3(0, YAxisCompensation, 0);
        mGlowRenderer = mGlow.GetComponent<MeshRenderer>();
        mGlowRenderer.material.SetFloat("_Alpha", 1f);
        mGlowRenderer.material.SetColor("_Color", new Color(1f, 1f, 0f));

    }

    public override void Update(float iDeltaTime, FxManager.FxWorkParameters iWorkParameters)
    {
        base.Update(iDeltaTime, iWorkParameters);

        mStateTime += iDeltaTime;
        UpdatePosition(iDeltaTime, iWorkParameters);

        for (int i = 0; i < mWaves.Length; i++)
        {
            // Wave timing uses time since level load, not mStateTime, so the waves keep cycling in
            // every state. Example: at 2.35 s, wave 3 gives 2.35 - 0.6 = 1.75, so 0.75. Early on,
            // C# % keeps the sign: at 0.1 s, wave 2 gives -0.3, which the setter clamps to 0.
            float animationTime = Time.timeSinceLevelLoad - AnimationOffset * i;
            float animationLoop = animationTime % BrainWavesAnimationDuration;
            float animationNormalized = animationLoop / BrainWavesAnimationDuration;

            mWaves[i].animation = animationNormalized;
        }

        // In None, and likewise in Loop, the fades are left as they were last set.
        if (state == State.None)
        {
            return;
        }

        if (state == State.AnimateIn)
        {
            // At 0.35 s the value is 0.5. Once it reaches 1 the state becomes Loop, which leaves
            // alpha and glow at their last values.
            float value = mStateTime / AnimateInDuration;
            wavesAlpha = value;
            glowScale = value;

            if (value >= 1)
            {
                state = State.Loop;
            }
        }
        else if (state == State.AnimateOut)
        {
            float value = mStateTime / AnimateOutDuration;
            // The fade-out always starts from full value, whatever the fade-in had reached.
            wavesAlpha = 1 - value;
            glowScale = 1 - value;

            // Becomes true after 0.5 s and stays true until the owner disables the effect.
            isReadyForRelease = value >= 1;
        }
    }

    private void UpdatePosition(float iDeltaTime, FxManager.FxWorkParameters iWorkParameters)
    {
        // Requires the work parameters to carry the runner's avatar head bone and the scene
        // camera.
        mRoot.transform.position = iWorkParameters.runnerController.avatar.headBoneTransform.position;

        // LookAt turns the root's forward axis toward the camera, so the waves and glow face it.
        mRoot.transform.LookAt(iWorkParameters.sceneCamera.cameraTransform.position);
    }

    private GameObject LoadWave(GameObject iFxRoot, out MeshRenderer outRenderer)
    {
        var go = Resources.Load(WavePrefabLocation) as GameObject;
        var waveGo = GameObject.Instantiate(go);
        waveGo.transform.parent = iFxRoot.transform;

        waveGo.transform.localEulerAngles = new Vector3(270, 180, 0);
        waveGo.transform.localPosition = new Vector3(0, YAxisCompensation, 0);

        outRenderer = waveGo.GetComponent<MeshRenderer>();
        return waveGo;
    }

    public void EndAnimation()
    {
        // Switches to the fade-out at once, even in the middle of AnimateIn.
        state = State.AnimateOut;
    }

    public override void OnEnable(FxManager.FxWorkParameters iWorkParameters)
    {
        base.OnEnable(iWorkParameters);
        // Entering AnimateIn resets the state timer and plays the magnet sound; OnDisable leaves
        // the state at None, so an effect released while fading in starts afresh.
        state = State.AnimateIn;
        mRoot.SetActive(true);
    }

    public override void OnDisable()
    {
        base.OnDisable();
        state = State.None;
        mRoot.SetActive(false);
    }
}
