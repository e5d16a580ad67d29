/*
 * Shows a key icon that flies from a start point to a target point over one second along a curved
 * path, turning and changing size as it goes. The path bends through a randomly offset middle
 * point. All instances share one scale curve, which is loaded once. The owner must call Update
 * every frame with the elapsed time, then call Destroy once readyForDestruction turns true,
 * because the object never removes itself.
 */
using System;
using UnityEngine;

public class GuiFlyingKey
{
	public GuiFlyingKey(GameObject iRoot, Vector3 iOriginalPosition, Vector3 iTargetPosition)
	{
		// The curve is static, so it is loaded only when the first key is built and every later
		// key reuses it.
		if(mScaleAnimation == null)
		{
			mScaleAnimation = CurveConfig.LoadCurveConfig("Gui/Prorotype/Challange Display/Flying Key ScaleAnimation");
		}
		
		mOriginalPosition = iOriginalPosition;
		mTargetPosition = iTargetPosition;
		// The control point is the midpoint plus a random offset (x in [-0.35, 0.5], y in [-0.45,
		// 0.45]), so each key bends differently; start (0,0,0) and target (1,1,0) give a midpoint
		// of (0.5,0.5,0) before the offset.
		mCurvePointPosition = (iOriginalPosition + iTargetPosition) * 0.5f + new Vector3(UnityEngine.Random.Range(-0.35f, 0.5f), UnityEngine.Random.Range(-0.45f, 0.45f), 0);
		mKeyGo = ResourceUtils.AssemblePlaneGOFromTexture(TextureLocation, ResourceUtils.MaterialType.GuiAlpha, "Gui Flying Key");
		mKeyGo.layer = (int)Layers.GUI;
		mKeyGo.transform.parent = iRoot.transform;
		mKeyGo.transform.localScale *= 0.11f;
		// This shrunken scale is the base that the scale curve multiplies in Update.
		mOriginalScale = mKeyGo.transform.localScale;
		mKeyRenderer = mKeyGo.GetComponent<MeshRenderer>();
		// mTransparency starts at 0, so setting 1 passes the equality check and writes the alpha
		// to the material.
		iconTransparency = 1f;
		// A zero-time update puts the key at its start pose right away, before the first real
		// frame.
		Update(0);
	}
	
	public float iconTransparency
	{
		get
		{
			return mTransparency;
		}
		set
		{
			float wValue = Mathf.Clamp01(value);
			if(mTransparency == wValue)
			{
				return;
			}
			
			mTransparency = wValue;
			mKeyRenderer.material.SetFloat("_Alpha", wValue);			
		}
	}
	
	public bool readyForDestruction
	{
		get;
		private set;
	}
	
	public void Update(float iDeltaTime)
	{
		mActivityTime += iDeltaTime;
		float wAnimTimeFactor = mActivityTime / AnimationTime;
		// LerpAngle takes the shorter way round, so X goes from 90 down by 94 degrees to 356
		// instead of up by 266.
		float wXAngle = Mathf.LerpAngle(90, 356 , wAnimTimeFactor);
		float wYAngle = Mathf.LerpAngle(180, 270 , wAnimTimeFactor);
		float wZAngle = Mathf.LerpAngle(0, 90 , wAnimTimeFactor);
		
		mKeyGo.transform.localEulerAngles = new Vector3(wXAngle, wYAngle, wZAngle);
		mKeyGo.transform.localScale = mOriginalScale * mScaleAnimation.Evaluate(wAnimTimeFactor);
		mKeyGo.transform.position = CalculateBezierPoint(wAnimTimeFactor, mOriginalPosition, mCurvePointPosition, mTargetPosition)
									+ new Vector3(0, 0, -0.1f);
		
		// The flag is set only once the time is strictly past AnimationTime.
		if(mActivityTime > AnimationTime)
		{
			readyForDestruction = true;
		}
	}
	
	// B(t) = (1 - t) * (1 - t) * P0 + 2 * (1 - t) * t * P1 + t * t * P2
	private Vector3 CalculateBezierPoint(float iT, Vector3 iP0, Vector3 iP1, Vector3 iP2)
	{
		// These are the Bernstein weights; at t = 0.5 they are 0.25, 0.5 and 0.25.
		float iT2 = iT * iT;
		float iT1_t = (1 - iT);
		float iT2_t = 2f * iT * iT1_t;
		float iT1_t2 = iT1_t * iT1_t;

		float wX = iT1_t2 * iP0.x + iT2_t * iP1.x + iT2 * iP2.x;
		float wY = iT1_t2 * iP0.y + iT2_t * iP1.y + iT2 * iP2.y;
		float wZ = iT1_t2 * iP0.z + iT2_t * iP1.z + iT2 * iP2.z;
		
		return new Vector3(wX, wY, wZ);  
	}

	public void Destroy()
	{
		GameObject.Destroy(mKeyGo);
	}
	
	private const float AnimationTime = 1f;
	private const string TextureLocation = "Gui/Prorotype/Challange Display/Icon Key";

	private static AnimationCurve mScaleAnimation;

    private readonly Vector3 mOriginalPosition;

    private readonly Vector3 mTargetPosition;

    private readonly Vector3 mCurvePointPosition;

    private readonly GameObject mRoot;

	private readonly Vector3 mOriginalScale;

    private GameObject mKeyGo;

    private MeshRenderer mKeyRenderer;

    private float mActivityTime;

    private float mTransparency;
}
