/*
 * Describes the parts of a composite button before anything is built. Each element carries a
 * scale, a rescale permission and a position offset. GuiComplexButton turns these icon and text
 * descriptions into scene objects and lays them out in array order.
 */
using UnityEngine;

public abstract class ButtonConstructionElement
{
	public abstract float scale { get; set; }
	public abstract bool allowRescale { get; set; }
	public abstract Vector3 positionAdjustment { get; set; }
}

public class IconElement : ButtonConstructionElement
{
	private readonly IconType mIconType;
	/// <summary>
	/// Defaults to false, so icons keep their size and count as fixed width when the button shrinks
	/// elements to fit.
	/// </summary>
	private bool mAllowRescale;
	private float mScale = 0.085f;	/* Somewhat arbitrary choice, intuitively derived from experimentation, resulted in close to button height scale of icon. */

	public IconElement(IconType iIcon)
	{
		mIconType = iIcon;
	}

	public override float scale
	{
		get { return mScale; }
		set { mScale = value; }
	}

	public override bool allowRescale
	{
		get { return mAllowRescale; }
		set { mAllowRescale = value; }
	}

	public override Vector3 positionAdjustment { get; set; }

	public IconType iconType
	{
		get { return mIconType; }
	}

	public enum IconType
	{
		Potion,
		Gem,
		Key,
		Movie,
		NoWiFi
	}
}

public class TextElement : ButtonConstructionElement
{
	private readonly string mText;
	private float mScale = 0.016f;
	/// <summary>
	/// Text may be shrunk by default, so its starting scale of 0.016 is multiplied down when
	/// elements overflow the button.
	/// </summary>
	private bool mAllowRescale = true;
	private Color32 mColor = new Color32(255, 255, 255, 255);
	
	public TextElement(string iText)
	{
		mText = iText;
	}

	public override float scale
	{
		get { return mScale; }
		set { mScale = value; }
	}

	public override bool allowRescale
	{
		get { return mAllowRescale; }
		set { mAllowRescale = value; }
	}

	public Color32 color
	{
		get { return mColor; }
		set { mColor = value; }
	}

	public override Vector3 positionAdjustment { get; set; }

	public string text
	{
		get { return mText; }
	}
}
