/*
 * Draws the monster-mode bar and button on the GUI camera. The backplate is stretched to the
 * screen width, and the frontplate's width follows charge progress while Ready or the remaining
 * effect while Active. A separator marks the bar's end, and the button sits at the bottom-right
 * corner. UpdateGuiPositions must run before Update can show a bar, since it caches the left
 * anchor and full bar length that Update scales from. Update also fades the button, slides the
 * whole panel between its shown and hidden offsets, and reruns the layout while the panel is
 * moving. Input methods take rays from the GUI camera and call back into the monster component to
 * add charge.
 */
using UnityEngine;
using System;

public class MonsterModeIndicator
{
	/// <summary>
	/// Displayed aims the panel shift at 0 and Hidden at HiddenPanelOffset; Update eases toward the
	/// target rather than jumping.
	/// </summary>
	public enum PanelState
	{
		Hidden,
		Displayed
	}
	
	/// <summary>
	/// Every object here goes on this layer so the GUI camera, which NewRunGui limits to 1 &lt;&lt;
	/// 5, renders it.
	/// </summary>
	private const int Layer = 5;
	
	/// <summary>
	/// Called on a tap that hits the button; may be null, which OnInputTap checks.
	/// </summary>
	private readonly Action  ActivateMonster;
	
	private readonly float mScale = 1.0f;

	private readonly Camera                 mGuiCamera;
	private readonly MonsterComponent       mMonsterComponent;
	private readonly GameObject             mRoot;
	private readonly MeshFilter             mBackplateMeshFilter;
    /// <summary>
    /// Maps the end-of-effect blend factor (0..1) to a multiplier for the button's blink frequency.
    /// </summary>
    private          AnimationCurve         mEffectEndNotificationCurve;
	
	private GameObject mBackplate;
	private GameObject mFrontplate;
	private GameObject mFrontplateSeparator;
	private MonsterButton mMonsterBtn;
	
	/// <summary>
	/// Full screen width in world units, set by UpdateGuiPositions; it stays zero until that runs,
	/// so the bar has no width.
	/// </summary>
	private float mFrontplateMaxSize;
	private bool  mSeparatorEnabled = true;
	
	private Action transformInToMonster;
	
	private PanelState mPanelState = PanelState.Displayed;
	
    /// <summary>
    /// World-space bottom-left viewport corner, cached so Update can place the separator without
    /// recomputing it.
    /// </summary>
    private Vector3 mLeftAnchore;
    /// <summary>
    /// Becomes true only when a press begins on the button; cleared by any tap or by the hold ray
    /// leaving the button.
    /// </summary>
    private bool    mMonsterBtnHoldBegun = false;
	
	/// <summary>
	/// Vertical offset added to every element; Update keeps it between 0 and HiddenPanelOffset.
	/// </summary>
	private float mPanelShift = 0f;
	
	private const float  HiddenPanelOffset = -0.4f;
	
	private const float NotifyMonsterEffectEndingAfter = 7.0f;
	
	public PanelState panelState
	{
		get
		{
			return mPanelState;
		}
		
		// Only records the target; the panel moves toward it over the following Update calls.
		set
		{
			if (mPanelState == value)
			{
				return;
			}
			
			mPanelState = value;
		}
	}
	
	private bool enableSeparator
	{
		// The equality check avoids calling SetActive every frame, since Update assigns this each
		// time.
		set
		{
			if (mSeparatorEnabled == value)
			{
				return;
			}
			
			mSeparatorEnabled = value;
			mFrontplateSeparator.SetActive(value);
		}
	}
	
	/// <summary>
	/// Children are created under the root, and the button must exist before OnEnable. Layout is
	/// not done here, so the owner must call UpdateGuiPositions before the bar shows.
	/// </summary>
	public MonsterModeIndicator(Camera iGuiCamera, MonsterComponent iMonsterComponent, Action iActivateMonster)
	{
        ActivateMonster = iActivateMonster;
		
		mGuiCamera = iGuiCamera;
		mMonsterComponent = iMonsterComponent;
		mRoot = CreateRoot(iGuiCamera);
		
		mBackplate = CreateBackplate(mRoot, out mBackplateMeshFilter);
		mFrontplate = CreateFrontplate(mRoot);
		mFrontplateSeparator = CreateFrontplateSeparator(mRoot);
		
		mMonsterBtn = new MonsterButton(mRoot, Layer, mScale);
        mEffectEndNotificationCurve = CurveConfig.LoadCurveConfig("Gui/Prorotype/Run Gui/Animations/MonsterIndicator_NotificationBlendAnimation");
		
		OnEnable();
	}
	
	public void UpdateGuiPositions()
	{
		// Bottom-left and bottom-right viewport corners at depth 0; their x distance is the bar
		// length.
		Vector3 lLeftAnchore = mGuiCamera.ViewportToWorldPoint(new Vector3(0.0f, 0.0f, 0.0f));
		Vector3 lRightAnchore = mGuiCamera.ViewportToWorldPoint(new Vector3(1.0f, 0.0f, 0.0f));

        mLeftAnchore = lLeftAnchore;

		float lLength = Mathf.Abs(lLeftAnchore.x - lRightAnchore.x);
		
		// The backplate mesh is rebuilt to the full screen width each call, so its length follows
		// the current aspect ratio; the mesh it replaces is destroyed.
		mBackplate.transform.position = lLeftAnchore + new Vector3(0.0f, mPanelShift, 0.0f);
		UnityEngine.Object.Destroy(mBackplateMeshFilter.sharedMesh);
		mBackplateMeshFilter.mesh = GenerateBackplateMesh(lLength);

        float lFrontplateSeparatorSizeY = 0.0f;
		
		// Frontplate and separator are placed 0.1 and 0.2 further along -z than the backplate so
		// the three layers stack.
		mFrontplate.transform.position = lLeftAnchore + new Vector3(0.0f, mPanelShift, -0.1f);
		mFrontplateMaxSize = lLength;
		mFrontplateSeparator.transform.position = lLeftAnchore + new Vector3(0.0f, mPanelShift, -0.2f);
        mFrontplateSeparator.transform.localScale = Vector3.one * mScale;
        lFrontplateSeparatorSizeY = mFrontplateSeparator.GetComponent<MeshRenderer>().bounds.size.y;
		
        Vector2 lBtnPadding = new Vector2(0.01f, 0.005f) * mScale;
        Bounds lBounds = mMonsterBtn.bounds;
		// Puts the button's right edge lBtnPadding.x inside the right anchor. Its bottom sits
		// above the separator's height plus lBtnPadding.y, raised or lowered by the panel shift; z
		// is 0.1 beyond the anchor.
		mMonsterBtn.position = lRightAnchore - new Vector3(lBounds.extents.x + lBtnPadding.x, -lBounds.extents.y - lFrontplateSeparatorSizeY - lBtnPadding.y - mPanelShift, -0.1f);
	}
	
	public void Update(float iDeltaTime)
	{
        bool lReady = false;
        bool lSeparatorEnabled = false;

        float lFrontplateScaleX = 0;
		
        // Ready: the bar fills with charge, e.g. length 3.5 and progress 0.5 give scale 1.75. The
        // separator is hidden below 1% so no marker shows on an empty bar.
        if (mMonsterComponent.state == MonsterComponent.State.Ready)
		{
			lFrontplateScaleX = mFrontplateMaxSize * mMonsterComponent.chargeProgress;

			lReady = true;
			lSeparatorEnabled = mMonsterComponent.chargeProgress > 0.01f;

            // Eases alpha toward 1 at a rate of 8 per second; at a delta of 0.016 this closes
            // about 13% of the gap each frame.
            mMonsterBtn.alpha = Mathf.Lerp(mMonsterBtn.alpha, 1.0f, iDeltaTime * 8.0f);
        }
		else if (mMonsterComponent.state == MonsterComponent.State.Active)
        {
			// Active: the bar drains as effectProgress rises from 0 to 1.
			lFrontplateScaleX = mFrontplateMaxSize * (1.0f - mMonsterComponent.effectProgress);

            lSeparatorEnabled = true;

            // In the last 7 seconds the button blinks. With 3.5 s left the blend is 0.5 and the
            // frequency is curve(0.5)*70. Alpha swings 0.4 around 0.85, from 0.45 to 1.25.
            if (NotifyMonsterEffectEndingAfter > mMonsterComponent.effectTimeLeft)
            {
                float lBlendFactor = (NotifyMonsterEffectEndingAfter - mMonsterComponent.effectTimeLeft) / NotifyMonsterEffectEndingAfter;
                float lOscilationFrequancy = mEffectEndNotificationCurve.Evaluate(lBlendFactor) * 70.0f;
                mMonsterBtn.alpha = 0.85f + Mathf.Sin(lBlendFactor * lOscilationFrequancy) * 0.4f;
            }
            else
		    {
				mMonsterBtn.alpha = Mathf.Lerp(mMonsterBtn.alpha, 1.0f, iDeltaTime * 8.0f);
		    }
        }
        else
        {
            mMonsterBtn.alpha = Mathf.Lerp(mMonsterBtn.alpha, 1.0f, iDeltaTime * 8.0f);
        }
		
        // The X scale is used as the bar length in world units, which is also the offset the
        // separator is placed at below.
        mFrontplate.transform.localScale = new Vector3(lFrontplateScaleX, mScale, 1.0f);
		
		enableSeparator = lSeparatorEnabled;
		
		if (lSeparatorEnabled == true)
		{
			// Puts the separator at the right edge of the frontplate, shifted with the panel from
			// the anchor cached by UpdateGuiPositions.
			mFrontplateSeparator.transform.position = mLeftAnchore + new Vector3(lFrontplateScaleX, mPanelShift, -0.2f);
		}
		
		mMonsterBtn.ready = lReady;
		mMonsterBtn.charges = mMonsterComponent.charges;

        float lTargetPanelShift = 0;

        if (panelState == PanelState.Displayed)
        {
            lTargetPanelShift = 0;
        }
        else
        {
            lTargetPanelShift = HiddenPanelOffset;
        }

        // Eases toward the target at a rate of 4 per second; layout is rerun only while the value
        // still changes.
        float lUpdatedPanelShift = Mathf.Lerp(mPanelShift, lTargetPanelShift, iDeltaTime * 4.0f);

        if (lUpdatedPanelShift != mPanelShift)
        {
            mPanelShift = lUpdatedPanelShift;
            UpdateGuiPositions();
        }
	}
	
	/// <summary>
	/// Any tap clears the hold flag, hit or not. A hit both invokes the activation callback and
	/// adds a tap charge.
	/// </summary>
	public void OnInputTap(Ray iRay)
	{
		if (mMonsterBtn.Raycast(iRay))
		{
			if (ActivateMonster != null)
			{
				ActivateMonster();
			}
			
			mMonsterComponent.IncrementCharge(MonsterComponent.ChargeIncrementType.Tap);
		}
        mMonsterBtnHoldBegun = false;
	}
	
	public void OnInputBegan(Ray iRay)
	{
		if (mMonsterBtn.Raycast(iRay))
		{
			mMonsterBtnHoldBegun = true;
		}
	}
	
	/// <summary>
	/// Adds hold charge on every call while the ray stays on the button. After the ray leaves once,
	/// holding counts nothing until a new press begins on the button.
	/// </summary>
	public void OnInputHold(Ray iRay)
	{
		if (mMonsterBtnHoldBegun)
		{
			if (mMonsterBtn.Raycast(iRay))
			{
				mMonsterComponent.IncrementCharge(MonsterComponent.ChargeIncrementType.Hold);
			}
			else
			{
				mMonsterBtnHoldBegun = false;
                    Debug.Log("Ended Herer!!!!!");
			}
        }
    }

    /// <summary>
    /// Snaps straight to the hidden offset without sliding. Update keeps the panel hidden until
    /// panelState is set back to Displayed.
    /// </summary>
    public void ResetDisplay()
    {
        panelState = PanelState.Hidden;

        mPanelShift = HiddenPanelOffset;
        UpdateGuiPositions();
    }

    private GameObject CreateRoot(Camera iGuiCamera)
	{
		return new GameObject("Gui Monster Indicator")
		{
			transform = { parent = iGuiCamera.transform }
		};
	}
	
	/// <summary>
	/// The mesh filter is returned so UpdateGuiPositions can swap in width-fitted meshes; the
	/// backplate has no mesh until then. The texture is applied only if both material and texture
	/// load.
	/// </summary>
	private GameObject CreateBackplate(GameObject iRoot, out MeshFilter outMeshFilter)
	{
		GameObject lBackplate = new GameObject("Gui MonsterIndicator Backplate");
		lBackplate.transform.parent = iRoot.transform;
		lBackplate.layer = Layer;
		
		outMeshFilter = lBackplate.AddComponent<MeshFilter>();
		MeshRenderer lRenderer = lBackplate.AddComponent<MeshRenderer>();
		
		Material lMaterial = ResourceUtils.LoadMaterial(ResourceUtils.GetMaterialLocation(ResourceUtils.MaterialType.Gui));
		
		if (lMaterial != null)
		{
			lRenderer.material = lMaterial;
			
			Texture2D lDiffuse = ResourceUtils.LoadTexture("Gui/Prorotype/Run Gui/RunScore_MonsterCooldownBackplate");
			if (lDiffuse != null)
			{
				lRenderer.material.SetTexture("_MainTex", lDiffuse);
			}
		}
		
		return lBackplate;
	}
	
	private GameObject CreateFrontplate(GameObject iRoot)
	{
		GameObject lFrontplate = ResourceUtils.AssableGameObject("Gui/Prorotype/Run Gui/RunScore_MonsterCooldownFrontplate", "Gui/Prorotype/Run Gui/Mesh/MonsterBarFrontplate", ResourceUtils.MaterialType.Gui);
		lFrontplate.name = "Gui MonsterIndicator Frontplate";
		lFrontplate.layer = Layer;
		lFrontplate.transform.parent = iRoot.transform;
		
		return lFrontplate;
	}
	
	private GameObject CreateFrontplateSeparator(GameObject iRoot)
	{
		GameObject lSeparator = ResourceUtils.AssableGameObject("Gui/Prorotype/Run Gui/RunScore_MonsterCooldownFrontplateSeparator", "Gui/Prorotype/Run Gui/Mesh/MonsterBarFrontplateSeparator", ResourceUtils.MaterialType.Gui);
		lSeparator.name = "Gui MonsterIndicator Frontplate Separator";
		lSeparator.layer = Layer;
		lSeparator.transform.parent = iRoot.transform;
		
		return lSeparator;
	}
	
	/// <summary>
	/// Copies the template and scales it by mScale. Vertices whose vertex colour red exceeds 0.99
	/// are moved right by iLength, which stretches the middle and keeps the ends' shape; e.g.
	/// length 3.5 moves each marked vertex 3.5 units. Returns null if the template is missing.
	/// </summary>
	private Mesh GenerateBackplateMesh(float iLength)
	{
		Mesh lTemplateMesh = ResourceUtils.LoadMesh("Gui/Prorotype/Run Gui/Mesh/MonsterBarBackplate");

		if (lTemplateMesh == null)
		{
			Debug.LogError("Gui Monster Indicator: Unable to load Mesh at Gui/Prorotype/Run Gui/Mesh/MonsterBarBackplate");
			return null;
		}
		
		Vector3[] lVertices = lTemplateMesh.vertices;
		Color[] lColors = lTemplateMesh.colors;
		
		for (int i = 0; i < lVertices.Length; ++i)
		{
            lVertices[i] *= mScale;
			if (lColors[i].r > 0.99f)
			{
				lVertices[i] += new Vector3(iLength, 0.0f, 0.0f);
			}
		}
		
		Mesh lResult = new Mesh()
		{
			name = "Generated MonsterIndicator Backpalte Mesh",
			vertices = lVertices,
			triangles = lTemplateMesh.triangles,
			uv = lTemplateMesh.uv
		};
		
		return lResult;
	}

    /// <summary>
    /// Public so the owner can recheck the tutorial gate when the GUI is re-enabled or reset.
    /// </summary>
    public void OnEnable()
    {
        // The button is usable only once the tutorial is completed or has reached the Monster
        // stage.
        if (ProfileManager.profile.tutorialState == TutorialController.TutorialState.Completed || ProfileManager.profile.tutorialState >= TutorialController.TutorialState.Monster )
        {
            mMonsterBtn.enable = true;
        }
        else
        {
            mMonsterBtn.enable = false;
        }
    }
}
