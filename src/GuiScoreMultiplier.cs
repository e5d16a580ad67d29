/*
 * Draws one string twice with TextMesh: a base mesh and a black copy behind it, shifted by
 * backOffset, so the text gets a dark backing. Every setter writes to both meshes, keeping text,
 * layer, parent, scale, rotation, alignment and activity matched, while the getters read the base
 * mesh. The meshes are created unparented, so callers set parent first and then position to place
 * them.
 */
using UnityEngine;

public class GuiScoreMultiplier
{
	private TextMesh mBaseTextMesh;
	private TextMesh mBackTextMesh;
	private MeshRenderer mBaseMeshRenderer;
	private MeshRenderer mShadowMeshRenderer;

	/// <summary>
	/// Added to the base position whenever position or localPosition is set. Changing it takes
	/// effect only on the next position assignment.
	/// </summary>
	public Vector3 backOffset = new Vector3(-0.004f, -0.013f, 0.005f);
	/// <summary>
	/// Multiplier for the back copy's alpha. At 1 the backing is as opaque as the base text.
	/// </summary>
	private readonly float BackAlpha = 1f;

	private bool mEnabled = true;

	public GuiScoreMultiplier(string iFountLocation = null)
	{
		// A null or empty font path falls back to the GOTHICB font.
		if (string.IsNullOrEmpty(iFountLocation))
		{
			mBaseTextMesh = ResourceUtils.CreateTextMesh("Gui/Font/GOTHICB");
			mBackTextMesh = ResourceUtils.CreateTextMesh("Gui/Font/GOTHICB");
		}
		else
		{
			mBaseTextMesh = ResourceUtils.CreateTextMesh(iFountLocation);
			mBackTextMesh = ResourceUtils.CreateTextMesh(iFountLocation);
		}

		mBackTextMesh.color = new Color(0, 0, 0, BackAlpha);

		mBaseMeshRenderer = mBaseTextMesh.GetComponent<MeshRenderer>();
		mShadowMeshRenderer = mBackTextMesh.GetComponent<MeshRenderer>();
	}

	public string text
	{
		get
		{
			return mBaseTextMesh.text;
		}
		set
		{
			mBaseTextMesh.text = value;
			mBackTextMesh.text = value;
		}
	}

	public Bounds bounds
	{
		get
		{
			Bounds tBounds = mBaseMeshRenderer.bounds;
			// Union of both renderers, so the box includes the offset backing.
			tBounds.Encapsulate(mShadowMeshRenderer.bounds);
			return tBounds;
		}
	}

	public int layer
	{
		set
		{
			mBaseTextMesh.gameObject.layer = value;
			mBackTextMesh.gameObject.layer = value;
		}
	}

	public Transform parent
	{
		set
		{
			mBaseTextMesh.transform.parent = value;
			mBackTextMesh.transform.parent = value;
		}
	}

	public Vector3 localScale
	{
		get
		{
			return mBaseTextMesh.transform.localScale;
		}
		set
		{
			mBaseTextMesh.transform.localScale = value;
			mBackTextMesh.transform.localScale = value;
		}
	}

	public Vector3 localPosition
	{
		get
		{
			return mBaseMeshRenderer.transform.localPosition;
		}
		set
		{
			mBaseMeshRenderer.transform.localPosition = value;
			// Here the offset is applied in the parent's local space; the position setter applies
			// it in world space.
			mBackTextMesh.transform.localPosition = value + backOffset;
		}
	}

	public Vector3 position
	{
		get
		{
			return mBaseMeshRenderer.transform.position;
		}

		set
		{
			mBaseMeshRenderer.transform.position = value;
			mBackTextMesh.transform.position = value + backOffset;
		}
	}

	public float angle
	{
		get
		{
			return mBaseMeshRenderer.transform.localEulerAngles.z;
		}

		set
		{
			// Only the z rotation is kept. Any x or y rotation is reset to zero.
			mBaseMeshRenderer.transform.localEulerAngles = new Vector3(0, 0, value);
			mBackTextMesh.transform.localEulerAngles = new Vector3(0, 0, value);
		}
	}

	public TextAlignment alignment
	{
		set
		{
			mBaseTextMesh.alignment = value;
			mBackTextMesh.alignment = value;
		}
	}

	public TextAnchor anchor
	{
		set
		{
			mBaseTextMesh.anchor = value;
			mBackTextMesh.anchor = value;
		}
	}

	public float lineSpacing
	{
		set
		{
			mBaseTextMesh.lineSpacing = value;
			mBackTextMesh.lineSpacing = value;
		}
	}

	public bool enable
	{
		get
		{
			return mEnabled;
		}

		set
		{
			// Assigning the current state again does nothing.
			if (mEnabled == value)
			{
				return;
			}

			mEnabled = value;

			mBaseTextMesh.gameObject.SetActive(value);
			mBackTextMesh.gameObject.SetActive(value);
		}
	}

	public float alpha
	{
		get
		{
			return mBaseTextMesh.color.a;
		}
		set
		{
			mBaseTextMesh.color = new Color(mBaseTextMesh.color.r, mBaseTextMesh.color.g, mBaseTextMesh.color.b, value);
			// Base alpha becomes value and the back gets BackAlpha times value. With BackAlpha at
			// 1, setting 0.5 leaves both at 0.5.
			mBackTextMesh.color = new Color(mBackTextMesh.color.r, mBackTextMesh.color.g, mBackTextMesh.color.b, BackAlpha * value);
		}
	}

	public Color32 color
	{
		get
		{
			return mBaseTextMesh.color;
		}

		set
		{
			// Keeps the base text's current alpha. With alpha 0.5, 0.5 × 255 = 127.5, which
			// truncates to 127.
			mBaseTextMesh.color = new Color32(value.r, value.g, value.b, (byte)(alpha * 255));
		}
	}

	public Color32 colorBack
	{
		get
		{
			return mBackTextMesh.color;
		}

		set
		{
			// The alpha comes from the base text's alpha, not from BackAlpha times it.
			mBackTextMesh.color = new Color32(value.r, value.g, value.b, (byte)(alpha * 255));
		}
	}
}
