/*
 * Shows an orange warning on a GUI camera whenever the loaded path designer options are not in
 * Release mode, with the text depending on whether the sequence generator is on. The constructor
 * picks the state once; in None it creates nothing. Otherwise two text meshes are parented to the
 * camera, and the second is a half-transparent black copy placed slightly offset as a shadow.
 * UpdateGuiPositions anchors both at the viewport origin and can be called again to re-anchor
 * them.
 */
using System;
using UnityEngine;

public class DebugWarningGui
{
	private const int Layer = 5;

	private Camera mGuiCamera;

	private WarningState mState;
	private TextMesh mWarningTM;
	private TextMesh mWarningTMShadow;

	private readonly Vector3 PauseButtonAnchore = new Vector3(0f, 0f);

	private enum WarningState
	{
		None,
		Dubug,
		Debug_PredefinedSequenceGeneration,
	}

	public DebugWarningGui(Camera iGuiCamera)
	{
		mGuiCamera = iGuiCamera;

		PathDesignerOptions lPathDesignerOptions = PathDesignerOptions.Load();

		// Release mode takes priority over the sequence-generator flag, which is checked only
		// outside Release.
		if (lPathDesignerOptions.mMode == PathDesigner.DesignerMode.Release)
		{
			mState = WarningState.None;
		}
		else if (lPathDesignerOptions.mEnableSequenceGenerator)
		{
			mState = WarningState.Debug_PredefinedSequenceGeneration;
		}
		else
		{
			mState = WarningState.Dubug;
		}

		// In None the text meshes stay null, which is why UpdateGuiPositions checks the state
		// before using them.
		if (mState == WarningState.None)
			return;

		mWarningTM = InitializeWarningDisplay(iGuiCamera);
		// Both meshes are created identically; only the shadow then gets the name suffix and the
		// dark colour.
		mWarningTMShadow = InitializeWarningDisplay(iGuiCamera);
		mWarningTM.text = GetWarningText(mState);
		mWarningTMShadow.text = mWarningTM.text;
		mWarningTMShadow.name += " Shadow";
		mWarningTMShadow.color = new Color(0, 0, 0, 0.5f);

		UpdateGuiPositions();
	}

	public void UpdateGuiPositions()
	{
		if (mState == WarningState.None)
			return;

		// Viewport point (0,0) is the camera's bottom-left corner, and with the LowerLeft anchor
		// the text extends up and right from there.
		Vector3 lPosition = mGuiCamera.ViewportToWorldPoint(PauseButtonAnchore);
		mWarningTM.transform.position = lPosition + new Vector3(0.010f, 0.030f);
		// The shadow is 0.002 further left and lower than the text, and 0.01 further along z.
		mWarningTMShadow.transform.position = lPosition + new Vector3(0.008f, 0.028f, 0.01f);
	}

	private TextMesh InitializeWarningDisplay(Camera iCamera)
	{
		TextMesh lWarningTM = TextMeshCreator.Create(null);
		lWarningTM.gameObject.layer = Layer;
		lWarningTM.name = "Debug Warning Gui";
		lWarningTM.transform.parent = iCamera.transform;
		lWarningTM.anchor = TextAnchor.LowerLeft;
		lWarningTM.alignment = TextAlignment.Left;
		lWarningTM.transform.localScale = new Vector3(0.0122976f, 0.01229759f, 0.01229759f);
		lWarningTM.color = new Color32(255, 153, 0, 255);
		return lWarningTM;
	}

	private string GetWarningText(WarningState iState)
	{
		switch (iState)
		{
			case WarningState.None:
				return string.Empty;
			case WarningState.Dubug:
				return "Warning:\nPath designer in Debug Mode.";
			case WarningState.Debug_PredefinedSequenceGeneration:
				return "Warning:\nPath designer running predefined sequence.";
			default:
				throw new ArgumentOutOfRangeException("iState", iState, null);
		}
	}
}
