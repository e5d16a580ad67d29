/*
 * Shows one boost indicator as a textured plane under a given parent object. The constructor
 * builds a root object with a backplate child, gives the backplate's material an empty texture
 * plus a full one, and then hides the whole display. Callers drive the fill through mask, which
 * sends the inverted value to the shader and derives alpha from a curve shared by all instances.
 * Disabling deactivates the root and resets alpha to zero, while position, scale and bounds go
 * straight to the root transform or the icon renderer.
 */
using System;
using UnityEngine;

public class BoostDisplay
{
	public enum Boost
	{
		Shield,
		Magnet,
		Enchanter,
		Multiplier,
	}

	/// <summary>
	/// Loaded by the first instance constructed and then shared by every instance; it maps a mask
	/// value to the shader alpha.
	/// </summary>
	private static AnimationCurve mAlphaAnimation;

	private GameObject mRoot;
	private GameObject mIconBackplate;
	private MeshRenderer mIconRenderer;

	private bool mEnable = true;

	private float mMask = 0.01f; // Masks is applied on shader. Non zero to avoid flickering on first rendered frame
	private float mAlpha = 0.01f; // Alpha is applied on shader. Non zero to avoid flickering on first rendered frame

	private const float AnimateAlphaOffset = 0.05f;
	private const float Scale = 0.15f;

	public BoostDisplay(GameObject iRoot, Boost iBoost)
	{
		// Only the first constructor call loads the curve; later instances reuse the static field.
		if (mAlphaAnimation == null)
		{
			mAlphaAnimation = CurveConfig.LoadCurveConfig("Gui/Prorotype/Run Gui/Animations/BoostIndicator_AlphaAnimation");
		}

		mRoot = CreateRoot(iRoot);
		mIconBackplate = LoadIcon(mRoot, iBoost, Scale, out mIconRenderer);

		// mEnable starts as true, so this assignment gets past the equality guard and really
		// deactivates the root and sets alpha to 0.
		enable = false;
	}

	public bool enable
	{
		get { return mEnable; }
		set
		{
			// The guard means SetActive and the alpha reset run only when the value actually
			// changes.
			if (mEnable == value)
				return;

			mEnable = value;
			mRoot.SetActive(value);

			// Hiding also sets alpha to zero, so a re-enabled indicator stays invisible until mask
			// is next set to a different value.
			if (!value)
				alpha = 0;
		}
	}

	public Bounds bounds
	{
		get { return mIconRenderer.bounds; }
	}

	public Vector3 position
	{
		get { return mRoot.transform.position; }
		set { mRoot.transform.position = value; }
	}

	public Vector3 localPosition
	{
		get { return mRoot.transform.localPosition; }
		set { mRoot.transform.localPosition = value; }
	}

	public Vector3 scale
	{
		get{return mRoot.transform.localScale;}
		set{mRoot.transform.localScale = value;}
	}

	public float mask
	{
		get { return mMask; }
		set
		{
			if (mMask == value)
				return;

			mMask = value;

			// The shader receives the inverse of the mask: mask 0.25 writes 0.75 to _Mask, and
			// mask 1 writes 0.
			mIconRenderer.material.SetFloat("_Mask", 1 - value);

			// Alpha is sampled from the shared curve at the new mask, so it follows the fill
			// rather than being set on its own.
			alpha = mAlphaAnimation.Evaluate(value);
		}
	}

	private float alpha
	{
		get { return mAlpha; }
		set
		{
			if (mAlpha == value)
				return;

			mAlpha = value;

			mIconRenderer.material.SetFloat("_Alpha", value);
		}
	}
	
	public void Destroy()
	{
		GameObject.Destroy(mRoot);
	}

	private GameObject CreateRoot(GameObject iRoot)
	{
		// The root goes on layer 5 as a child of the given object, and the backplate is parented
		// under it, so Destroy removes both together.
		GameObject lRoot = new GameObject("Gui Boost Display")
		{
			layer = 5,
			transform = { parent = iRoot.transform },
		};

		return lRoot;
	}

	private GameObject LoadIcon(GameObject iRoot, Boost iBoost, float iScale, out MeshRenderer outMeshRenderer)
	{
		string lEmptyTexture;
		string lFullTexture;
		// The empty texture becomes the plane's main texture, and the full one is set as _SubTex
		// on the same material.
		GetIconTextures(iBoost, out lEmptyTexture, out lFullTexture);

		Texture2D iconTexture = Resources.Load(lFullTexture) as Texture2D;
		Texture2D maskTexture = Resources.Load(lEmptyTexture) as Texture2D;

		GameObject lGo = ResourceUtils.AssemblePlaneGOFromTexture(maskTexture, ResourceUtils.MaterialType.GuiBoostBlend, "Gui Boost Display Backpalte");
		lGo.layer = 5;
		lGo.transform.parent = iRoot.transform;
		lGo.transform.localPosition = Vector3.zero;
		// This multiplies whatever scale the plane was built with by Scale, which is 0.15.
		lGo.transform.localScale *= iScale;

		outMeshRenderer = lGo.GetComponent<MeshRenderer>();

		outMeshRenderer.material.SetTexture("_SubTex", iconTexture);

		return lGo;
	}

	private void GetIconTextures(Boost iBoost, out string outEmptyTexture, out string outFullTexture)
	{
		switch (iBoost)
		{
			case Boost.Shield:
				outEmptyTexture = "Gui/Prorotype/Run Gui/StatusIndicators/StatusIndicator_Shield_Empty";
				outFullTexture = "Gui/Prorotype/Run Gui/StatusIndicators/StatusIndicator_Shield_Full";
				break;
			case Boost.Magnet:
				outEmptyTexture = "Gui/Prorotype/Run Gui/StatusIndicators/StatusIndicator_Magnet_Empty";
				outFullTexture = "Gui/Prorotype/Run Gui/StatusIndicators/StatusIndicator_Magnet_Full";
				break;
			case Boost.Enchanter:
				outEmptyTexture = "Gui/Prorotype/Run Gui/StatusIndicators/StatusIndicator_Lightning_Empty";
				outFullTexture = "Gui/Prorotype/Run Gui/StatusIndicators/StatusIndicator_Lightning_Full";
				break;
			case Boost.Multiplier:
				outEmptyTexture = "Gui/Prorotype/Run Gui/StatusIndicators/StatusIndicator_Multiplier_Empty";
				outFullTexture = "Gui/Prorotype/Run Gui/StatusIndicators/StatusIndicator_Multiplier_Full";
				break;
			default:
				// Any value outside the four named boosts throws here.
				throw new ArgumentOutOfRangeException("iBoost", iBoost, null);
		}
	}
}
