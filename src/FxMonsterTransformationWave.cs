/*
 * A one-shot wave effect: a sphere, with a backface sphere parented under it, sits just above the
 * runner avatar and grows and fades over AnimationDuration. Each Update turns liveTime into
 * progress and feeds it to the scale and alpha setters. Those setters sample two curves that all
 * instances share and that are loaded once, then write to the transform and materials. When
 * progress reaches 1 the effect flags itself for release. OnEnable and OnDisable toggle only the
 * main sphere, and the backface child follows it.
 */
using UnityEngine;

public class FxMonsterTransformationWave : FxBase
{
    private const string PrefabLocation = "Various/Fx Props/Mesh/MonsterTrnsformSphere";
    private const string PrefabBackfaceLocation = "Various/Fx Props/Mesh/MonsterTrnsformSphereBackface";
    public const float AnimationDuration = 0.4f;

    /// <summary>
    /// Static, so every instance shares one curve pair; the first constructor to run loads them.
    /// </summary>
    private static AnimationCurve mTransformSphereAlphaAnimation;
    private static AnimationCurve mTransformSphereYAnimation;

    private readonly GameObject mRoot;
    private readonly GameObject mSphere;
    private readonly MeshRenderer mSphereRenderer;
    private readonly GameObject mBackfaceSphere;
    private readonly MeshRenderer mBackfaceSphereRenderer; 
    
    private float mScaleAnimation;
    private float mAlphaAnimation;
    private float scaleAnimation
    {
        get { return mScaleAnimation; }
        set
        {
            // Progress is clamped to 0..1. A repeated value returns early, so frames past the end
            // do not rewrite the transform.
            float realValue = Mathf.Clamp01(value);
            if (mScaleAnimation == realValue) return;
            
            mScaleAnimation = realValue;

            float sphereMaxSize = 1.75f;
            float sphereMinSize = 0.01f;

            // Width and depth grow linearly, for example 0.5 gives 0.01 + 0.5 × 1.74 = 0.88, while
            // the height is also multiplied by the Y curve's value at that progress.
            float size = Mathf.Lerp(sphereMinSize, sphereMaxSize, realValue);
            float ySize = mTransformSphereYAnimation.Evaluate(realValue);
            mSphere.transform.localScale = new Vector3(1.0f, 1.0f * ySize, 1.0f) * size;
        }
    }

    private float alphaAnimation
    {
        get { return mAlphaAnimation; }
        set
        {
            float realValue = Mathf.Clamp01(value);
            if (mAlphaAnimation == realValue) return;

            mAlphaAnimation = realValue;
            
            // Alpha peaks at 0.9 of the curve and the backface gets half, so a curve value of 1
            // gives 0.9 in front and 0.45 behind.
            float alpha = mTransformSphereAlphaAnimation.Evaluate(realValue) * 0.9f;
            // Renderer.material gives this renderer its own material instance, so the alpha change
            // does not reach other objects sharing the asset.
            mSphereRenderer.material.SetFloat("_Alpha", alpha);
            
            mBackfaceSphereRenderer.material.SetFloat("_Alpha", alpha * 0.5f);
            
        }
    }

    public FxMonsterTransformationWave(GameObject iFxRoot)
    {
        if (mTransformSphereAlphaAnimation == null) 
        {
            mTransformSphereAlphaAnimation = CurveConfig.LoadCurveConfig("Various/Fx Props/Animations/TransformSphereAlpha");
        }
        
        if (mTransformSphereYAnimation == null)
        {
            mTransformSphereYAnimation = CurveConfig.LoadCurveConfig("Various/Fx Props/Animations/TransformSphereYAnimation");
        }
        
        mRoot = iFxRoot;
        mSphere = LoadSphere(mRoot, PrefabLocation, out mSphereRenderer);
        mBackfaceSphere = LoadSphere(mRoot, PrefabBackfaceLocation, out mBackfaceSphereRenderer);
        // With the backface parented to the sphere at unit local scale, it inherits the sphere's
        // position and animated scale.
        mBackfaceSphere.transform.parent = mSphere.transform;
        mBackfaceSphere.transform.localScale = Vector3.one;
    }
    
    private GameObject LoadSphere(GameObject iRoot, string iPrefabLocation, out MeshRenderer outMeshRenderer)
    {
        GameObject prefab = Resources.Load(iPrefabLocation) as GameObject;
        GameObject instance = GameObject.Instantiate(prefab);
        
        instance.transform.parent = iRoot.transform;
        outMeshRenderer = instance.GetComponent<MeshRenderer>();
        
        return instance;
    }
    
    // ========================================================================
    public override void Update(float iDeltaTime, FxManager.FxWorkParameters iWorkParameters)
    {
        base.Update(iDeltaTime, iWorkParameters);
        
        // Re-centred on the avatar each frame, 0.3 units up, so the wave follows the runner.
        mSphere.transform.position = iWorkParameters.runnerController.avatarPosition + new Vector3(0, 0.3f, 0);
        
        // For example, a liveTime of 0.2 gives 0.2 / 0.4 = 0.5, halfway through the animation.
        float progressionNormalized = liveTime / AnimationDuration;
        scaleAnimation = progressionNormalized;
        alphaAnimation = progressionNormalized;
        
        if (progressionNormalized >= 1.0f)
        {
            // The manager releases the effect in the same Update pass, right after this call
            // returns.
            isReadyForRelease = true;
        }
    }
    
    
    // ========================================================================
    public override FxType type { get { return FxType.TransformationWave;} }
    
    public override void OnEnable(FxManager.FxWorkParameters iWorkParameters)
    {
        base.OnEnable(iWorkParameters);
        
        // Activating the main sphere also shows the backface, which is its child.
        mSphere.SetActive(true);
    }

    public override void OnDisable()
    {
        base.OnDisable();
        
        mSphere.SetActive(false);
    }
    
}
