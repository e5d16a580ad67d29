/*
 * Flashes a rays overlay in the four screen corners each time the runner's monster component
 * raises its tap event. The tap handler sets a target alpha of 1. Update eases the shown alpha
 * toward that target while the target decays, which gives a short flash that fades out. The alpha
 * setter writes the material and deactivates the overlay objects once alpha drops to 0.03 or
 * below. One sprite mesh is mirrored into the corners by negative scales.
 */
using UnityEngine;
using System;

public class MonsterTapFxGui
{
	private const string SpriteLocation = "Gui/Prorotype/MonsterTapScreenOverlay/RaysOverlay";
	
	private const int Layer = 5;
	
	private readonly float mScale = 1.0f;
	private readonly Camera mGuiCamera;
	
	private GameObject mRaysOverlayUL;
	private GameObject mRaysOverlayUR;
	private GameObject mRaysOverlayLL;
    private GameObject mRaysOverlayLR;
	private Material mOverlayMaterial;
	private GameObject mRoot;
	/// <summary>
	/// Raised to 1 by each tap and lowered by Update at 6 per second, clamped to 0..1.
	/// </summary>
	private float mTargetAlpha;
	
	private float mAlpha = 1.0f;
	/// <summary>
	/// Last alpha written to the material; the setter compares against this, not against mAlpha.
	/// </summary>
	private float mMaterialAlpha = 1.0f;
	
	private bool mEnabled = true;
	
	/// <summary>
	/// Full alpha 1 maps to a shader _Alpha of 0.7.
	/// </summary>
	private const float MaxAlpha = 0.7f;
	
	private float alpha
	{
		get
		{
			return mAlpha;
		}
		
		set
		{
			// Changes smaller than 0.01 from the alpha last written leave the material as it is,
			// so a fade that is nearly finished stops updating it; the alpha itself takes every
			// step, so a fade in small steps (a high frame rate) still gets below 0.03.
			mAlpha = value;
			if (Math.Abs(mMaterialAlpha - value) >= 0.01f)
			{
				mMaterialAlpha = value;
				mOverlayMaterial.SetFloat("_Alpha", value * MaxAlpha);
				
				enabled = value > 0.03f;
			}
		}
	}
	
	private bool enabled
	{
		get
		{
			return mEnabled;
		}
		
		// Toggles all four corner objects together, only when the state changes.
		set
		{
			if (mEnabled == value)
			{
				return;
			}
			
			mEnabled = value;
			
			mRaysOverlayUL.SetActive(value);
			mRaysOverlayUR.SetActive(value);
			mRaysOverlayLL.SetActive(value);
			mRaysOverlayLR.SetActive(value);
		}
	}
	
	public MonsterTapFxGui(Camera iGuiCamera)
	{
		mGuiCamera = iGuiCamera;
		mRoot = CreateRoot(mGuiCamera);
		
		Mesh lOverlayMesh = ResourceUtils.ExtractMeshFromSprite(SpriteLocation);
		Texture2D lOverlayTexture = ResourceUtils.LoadTexture(SpriteLocation);
		
		AssambleOverlayGameObjects(lOverlayMesh, lOverlayTexture, mRoot, out mOverlayMaterial);
		UpdateGuiPositions();
		
		// mMaterialAlpha starts at 1, so setting 0 passes the 0.01 check. It writes 0 to the
		// material and deactivates the overlays.
		alpha = 0.0f;
		CommonObjects.runnerController.mMonsterComponent.OnMonsterTap += new MonsterComponent.MonsterTapHandler(OnMonsterTap);
	}
	
	public void Update(float iDeltaTime)
	{
		// Fades in 1.5 times faster than it fades out.
		float lFactor = mTargetAlpha > alpha ? 1.5f : 1.0f;
		
		alpha = Mathf.Lerp(alpha, mTargetAlpha, iDeltaTime * 20f * lFactor);
		
		// The target falls from 1 to 0 in about 1/6 s, so a single tap gives only a brief peak.
		mTargetAlpha = Mathf.Clamp01(mTargetAlpha - iDeltaTime * 6f);
	}
	
	private GameObject CreateRoot(Camera iGuiCamera)
	{
		return new GameObject("SwiftFx Overlay")
		{
			transform = { parent = iGuiCamera.transform }
		};
	}
	
	private void AssambleOverlayGameObjects(Mesh iMesh, Texture2D iTexture, GameObject iRoot, out Material outMaterial)
	{
		GameObject lOverlay = new GameObject("SwiftFxOverlay UL");
		lOverlay.transform.parent = iRoot.transform;
		lOverlay.layer = Layer;
		lOverlay.transform.localEulerAngles = new Vector3(270f, 0.0f, 0.0f);
		
		MeshFilter lMeshFilter = lOverlay.AddComponent<MeshFilter>();
		MeshRenderer lRenderer = lOverlay.AddComponent<MeshRenderer>();
		
		lMeshFilter.mesh = iMesh;
		Material lOverlayMaterial = ResourceUtils.LoadMaterial(ResourceUtils.MaterialType.GuiAlpha);
		lOverlayMaterial.SetTexture("_MainTex", iTexture);
		lRenderer.material = lOverlayMaterial;
		outMaterial = lOverlayMaterial;
		
		// The sprite is shrunk to 0.09 of its size, multiplied by mScale.
		const float  lScaleMult = 0.09f;
		float lScaleMultApplied = mScale * lScaleMult;
		
		mRaysOverlayUL = lOverlay;
		// Sign flips on x and z mirror the one sprite so each copy points into its own corner.
		mRaysOverlayUL.transform.localScale = new Vector3(-1f, 1f, 1f) * lScaleMultApplied;
		
		mRaysOverlayUR = UnityEngine.Object.Instantiate(lOverlay);
		mRaysOverlayUR.name = "SwiftFxOverlay UR";
		mRaysOverlayUR.transform.parent = iRoot.transform;
		mRaysOverlayUR.transform.localScale = new Vector3(1f, 1f, 1f) * lScaleMultApplied;
		
		mRaysOverlayLL = UnityEngine.Object.Instantiate(lOverlay);
		mRaysOverlayLL.name = "SwiftFxOverlay LL";
		mRaysOverlayLL.transform.parent = iRoot.transform;
		mRaysOverlayLL.transform.localScale = new Vector3(-1f, 1f, -1f) * lScaleMultApplied;
		
		mRaysOverlayLR = UnityEngine.Object.Instantiate(lOverlay);
		mRaysOverlayLR.name = "SwiftFxOverlay LR";
		mRaysOverlayLR.transform.parent = iRoot.transform;
		mRaysOverlayLR.transform.localScale = new Vector3(1f, 1f, -1f) * lScaleMultApplied;
	}
	
	public void UpdateGuiPositions()
	{
        // Top-left viewport corner at depth 0.3. Negating x and y gives the other corners only
        // because the view is centred on the world origin, as with the camera NewRunGui creates.
        Vector3 lTopAnchore = mGuiCamera.ViewportToWorldPoint(new Vector3(0.0f, 1.0f, 0.3f));
		
		mRaysOverlayUL.transform.position = new Vector3(lTopAnchore.x, lTopAnchore.y, lTopAnchore.z);
		mRaysOverlayUR.transform.position = new Vector3(-lTopAnchore.x, lTopAnchore.y, lTopAnchore.z);
		mRaysOverlayLL.transform.position = new Vector3(lTopAnchore.x, -lTopAnchore.y, lTopAnchore.z);
        mRaysOverlayLR.transform.position = new Vector3(-lTopAnchore.x, -lTopAnchore.y, lTopAnchore.z);
	}
	
	private void OnMonsterTap()
	{
		mTargetAlpha = 1.0f;
	}
}
