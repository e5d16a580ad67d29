/*
 * Draws the countdown badge: a backplate, a pulse ring and a number under one root attached to the
 * given parent. Each time the whole-second value set through displayedTime changes, the number is
 * rewritten and a pulse restarts. Update then grows the pulse and fades it out over 0.85 s. The
 * owner's transparency is multiplied into the pulse's own fade, so the popup's fade-in and the
 * pulses combine.
 */
using System;
using UnityEngine;

public class ResurrectionTimerGui
{
	private const float			PulseAnimationLength	= 0.85f;
	
	private GameObject 			mRoot;
	private GameObject			mBackplate;
	private GameObject 			mPulse;
	private int 				mDisplayedTime;
	private bool 				mAnimatePulse;
	private float 				mPulseAnimationTime;
	private float				mTransparency			= 1.0f;
	private MeshRenderer		mPulseRenderer;
	private float				mPulseAlpha;
	private TextMesh 			mTimeText;
	private MeshRenderer		mBackplateRenderer;

	public ResurrectionTimerGui(GameObject iRoot)
	{
		mRoot 							= CreateRoot( iRoot );
		
		string wTextureName 			= "Gui/Prorotype/Resurrection Gui/Gui TimerBackplate";
		mBackplate						= ResourceUtils.AssemblePlaneGOFromTexture(wTextureName, ResourceUtils.MaterialType.GuiAlpha, "Timer Backplate");
		mBackplate.transform.parent 	= mRoot.transform;
		mBackplate.transform.localPosition = Vector3.zero;
		mBackplate.transform.localScale	*= 0.4087174f;
		// Layer 5 is the layer the resurrection camera renders.
		mBackplate.layer 				= 5;
		mBackplateRenderer				= mBackplate.GetComponent<MeshRenderer>();

		string wPulseTextureName		= "Gui/Prorotype/Resurrection Gui/Gui TimerPulse";
		mPulse							= ResourceUtils.AssemblePlaneGOFromTexture(wPulseTextureName, ResourceUtils.MaterialType.GuiAlpha, "Timer Pulse");
		mPulse.transform.parent			= mRoot.transform;
		mPulse.transform.localPosition	= new Vector3( -0.002f, 0.0f, 0.01f );
		mPulse.transform.localScale		*= 0.1635652f;
		mPulse.layer					= 5;
		mPulseRenderer					= mPulse.GetComponent<MeshRenderer>();
		
		mTimeText						= TextMeshCreator.Create("Gui/Font/GOTHICB HiRes");
		mTimeText.alignment				= TextAlignment.Center;
		mTimeText.anchor				= TextAnchor.MiddleCenter;
		mTimeText.transform.parent 		= mRoot.transform;
		mTimeText.transform.localScale 	*= 0.02f;
		mTimeText.transform.localPosition 	= new Vector3( 0.0f, 0.0f, -0.1f );
		mTimeText.gameObject.layer 		= 5;
	}
	
	public Vector3 localPosition
	{
		get
		{
			return mRoot.transform.localPosition;
		}
		
		set
		{
			mRoot.transform.localPosition = value;
		}
	}
	
	public float displayedTime
	{
		set
		{
			// The cast truncates toward zero, so 8.7 shows as 8. mDisplayedTime starts at 0, so a
			// first value below 1 changes nothing and starts no pulse.
			int wValuetoSet		= (int)value;
			
		    if ( mDisplayedTime == wValuetoSet )
		    {
		       	return;
		    }
			
			mDisplayedTime		= wValuetoSet;
			mTimeText.text		= wValuetoSet.ToString();
			OnTimeChange();
		}
	}
	
	public float transparency
	{
		get
		{
			return mTransparency;
		}
		
		set
		{
			// Unchanged values are skipped; the pulse material gets this value multiplied by the
			// current pulse fade.
			if ( mTransparency == value )
				return;
			
			mTransparency						= value;
			
			mBackplateRenderer.material.SetFloat("_Alpha", value);
			mPulseRenderer.material.SetFloat("_Alpha", value * mPulseAlpha);
			mTimeText.color						= new Color( mTimeText.color.r, mTimeText.color.g, mTimeText.color.b, value ); 
		}
	}
	
	private float pulseAlpha
	{
		set
		{
			// Changes smaller than 0.03 are dropped, so the pulse fade updates in steps.
			// mPulseAlpha starts at 0, so a transparency change before the first pulse writes an
			// alpha of 0 to the pulse.
			if ( Math.Abs(value - mPulseAlpha) < 0.03f )
				return;
			
			mPulseAlpha							= value;
			mPulseRenderer.material.SetFloat("_Alpha", value * mTransparency);
		}
	}

	public void Update(float iDeltaTime)
	{
		if ( mAnimatePulse )
		{
			mPulseAnimationTime 				+= iDeltaTime;
			
			// The scale grows linearly from 0.1353 to about 0.263 at 0.85 s while the alpha falls
			// from 1 to 0; the last step may run slightly past 0.85 s.
			mPulse.transform.localScale = Vector3.one * 0.1353407f + Vector3.one * mPulseAnimationTime * 0.15f;
			pulseAlpha = 1.0f - mPulseAnimationTime / PulseAnimationLength;
			
			if ( mPulseAnimationTime >= PulseAnimationLength )
			{
				mAnimatePulse 					= false;
			}
		}
	}

	private void OnTimeChange()
	{
		AnimatePulse();
	}

	private void AnimatePulse()
	{
		mPulseAnimationTime 					= 0.0f;
		mAnimatePulse 							= true;
	}
	
	private GameObject CreateRoot(GameObject iRoot)
	{
		GameObject wGOGuiTimeRoot 				= new GameObject("Gui Timer Root");
		wGOGuiTimeRoot.transform.parent 		= iRoot.transform;
		return wGOGuiTimeRoot;
	}
}
