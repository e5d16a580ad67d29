/*
 * Shows a time readout on a framed plate. A root under the given parent holds a scaled frame
 * backplate, a main text for hours, minutes and seconds, and an optional smaller supplementary
 * line. Setting displayedTimeSpan rewrites the main text, while setting supplementaryText rewrites
 * the second line and lays out both texts again through UpdateGuiPosition. Moving the root or
 * changing its active state applies to everything at once.
 */
using System;
using UnityEngine;

/// <summary>
/// 负责显示平板时间的Gui
/// </summary>
public class GuiTimer
{
	/// <summary>
	/// 背板图片
	/// </summary>
	private const string FrameTextureLocation = "Gui/Prorotype/Buttons/Time_Frame";

	/// <summary>
	/// 背板
	/// </summary>
	private readonly GameObject mFrameBackplate;


	/// <summary>
	/// 背板的MeshRenderer，用于定位
	/// </summary>
	private readonly MeshRenderer mFrameRenderer;

	/// <summary>
	/// Gui的Root
	/// </summary>
	private readonly GameObject mRoot;

	/// <summary>
	/// 主text
	/// </summary>
	private readonly TextMesh mTextMesh;

	/// <summary>
	/// 次级的text
	/// </summary>
	private readonly TextMesh mSupplementaryTextMesh;

	/// <summary>
	/// 是否有效
	/// </summary>
	private bool mEnabled = true;

	/// <summary>
	/// 现实的时间段
	/// </summary>
	private TimeSpan mDisplayedTimeSpan;

	/// <summary>
	/// 次级的text
	/// </summary>
	private string mSupplementaryText;

	public GuiTimer(GameObject iRoot)
	{
		// mRoot must be assigned before CreateTextMesh runs, because CreateTextMesh parents each
		// text to it.
		mRoot = CreateRoot(iRoot);

		mFrameBackplate = ResourceUtils.AssemblePlaneGOFromTexture(FrameTextureLocation, ResourceUtils.MaterialType.Gui, "Timer Frame Backplate");
		mFrameBackplate.transform.parent = mRoot.transform;
		mFrameBackplate.transform.localScale *= 0.115f;
		mFrameBackplate.layer = (int)Layers.GUI;
		mFrameRenderer = mFrameBackplate.GetComponent<MeshRenderer>();

		mTextMesh = CreateTextMesh();
		mTextMesh.text = string.Empty;
		mTextMesh.color = new Color32(232, 224, 2, 255);

		mSupplementaryTextMesh = CreateTextMesh();
		// Slightly smaller than the 0.0155 scale that CreateTextMesh gives the main text.
		mSupplementaryTextMesh.transform.localScale = new Vector3(0.015035f, 0.015035f, 0.015035f);
		mSupplementaryTextMesh.color = new Color32(232, 224, 2, 255);

		// mSupplementaryText is still null at this point, so this call centres the main text.
		UpdateGuiPosition();
	}

	//======================================================================
	//	公共方法和公共属性
	//======================================================================
	public Bounds bounds
	{
		get
		{
			// Uses the frame renderer only, so text running past the frame is not included.
			return mFrameRenderer.bounds;
		}
	}

	public Vector3 position
	{
		set
		{
			mRoot.transform.position = value;
		}
	}

	public Vector3 localPosition
	{
		set
		{
			mRoot.transform.localPosition = value;
		}
	}

	public bool enabled
	{
		get
		{
			return mEnabled;
		}

		set
		{
			if (value == mEnabled)
			{
				return;
			}

			mEnabled = value;
			// The children share the root's active state, so one call hides the frame and both
			// texts.
			mRoot.SetActive(value);
		}
	}

	public TimeSpan displayedTimeSpan
	{
		get
		{
			return mDisplayedTimeSpan;
		}
		set
		{
			// mDisplayedTimeSpan starts as TimeSpan.Zero. Assigning zero first therefore returns
			// here and leaves the text empty.
			if (mDisplayedTimeSpan == value)
			{
				return;
			}
			
			mDisplayedTimeSpan = value;
			// Uses the Hours component, so whole days are dropped: 1 day 2 h 3 min 4 s shows as
			// 02:03:04.
			mTextMesh.text = (value.Hours.ToString("00") + ":" + value.Minutes.ToString("00") + ":" + value.Seconds.ToString("00"));
		}
	}

	public string supplementaryText
	{
		set
		{
			// The first assignment always goes through because the stored text starts null. After
			// that, equal strings are skipped.
			if ((mSupplementaryText != null) && (mSupplementaryText.Equals(value)))
			{
				return;
			}

			mSupplementaryText = value;
			mSupplementaryTextMesh.text = value;
			UpdateGuiPosition();
		}
	}

	//======================================================================
	//	私有方法
	//======================================================================
	private GameObject CreateRoot(GameObject iRoot)
	{
		return new GameObject("Timer Root")
		{
			transform =
			{
				parent = iRoot.transform
			},
			layer = (int)Layers.GUI
		};
	}

	private TextMesh CreateTextMesh(string iFountLocation = null)
	{
		TextMesh tMesh;
		if (string.IsNullOrEmpty(iFountLocation))
		{
			tMesh = ResourceUtils.CreateTextMesh("Gui/Font/GOTHICB");
		}
		else
		{
			tMesh = ResourceUtils.CreateTextMesh(iFountLocation);
		}
		tMesh.gameObject.layer = (int)Layers.GUI;
		tMesh.transform.parent = mRoot.transform;
		// The scale is set after parenting, so it is relative to the root.
		tMesh.transform.localScale = Vector3.one * 0.0155f;
		tMesh.alignment = TextAlignment.Center;
		tMesh.anchor = TextAnchor.MiddleCenter;

		return tMesh;
	}

	/// <summary>
	/// 更新Gui的位置
	/// </summary>
	private void UpdateGuiPosition()
	{
		// With no supplementary text, the main text sits at the centre. The supplementary mesh is
		// left where it was, and it shows nothing because its text is empty.
		if (string.IsNullOrEmpty(mSupplementaryText))
		{
			mTextMesh.transform.localPosition = Vector3.zero;
		}
		else
		{
			// Two-line layout: the supplementary line goes above centre and the time goes below.
			mSupplementaryTextMesh.transform.localPosition = new Vector3(0.0f, 0.0262f, 0.0f);
			mTextMesh.transform.localPosition = new Vector3(0.0f, -0.0228f, 0.0f);
		}
	}
}
