/*
 * Draws a string as two TextMeshes: a base text and a faint black copy shifted by ShadowOffset,
 * which gives a drop shadow. Setters apply to both meshes and getters read the base one. The
 * meshes start unparented, so callers set parent before placing them. Changing alpha scales the
 * shadow's alpha in step with the base.
 */
using UnityEngine;

public class TextMeshShadow
{
	private TextMesh mBaseTextMesh;
	private TextMesh mShadowTextMesh;
	private MeshRenderer mBaseMeshRenderer;
	private MeshRenderer mShadowMeshRenderer;

	/// <summary>
	/// Applied in local space by localPosition and in world space by position.
	/// </summary>
	private readonly Vector3 ShadowOffset = new Vector3(0.002f, -0.005f, 0.005f);
	/// <summary>
	/// Shadow opacity when the text is fully opaque.
	/// </summary>
	private readonly float ShadowAlpha = 0.4f;

	private bool mEnabled = true;

	public TextMeshShadow(string iFountLocation = null)
	{
		// A null or empty font path falls back to GOTHICB.
		if (string.IsNullOrEmpty(iFountLocation))
		{
			mBaseTextMesh = ResourceUtils.CreateTextMesh("Gui/Font/GOTHICB");
			mShadowTextMesh = ResourceUtils.CreateTextMesh("Gui/Font/GOTHICB");
		}
		else
		{
			mBaseTextMesh = ResourceUtils.CreateTextMesh(iFountLocation);
			mShadowTextMesh = ResourceUtils.CreateTextMesh(iFountLocation);			
		}
		mShadowTextMesh.color = new Color(0, 0, 0, ShadowAlpha);

		mBaseMeshRenderer = mBaseTextMesh.GetComponent<MeshRenderer>();
		mShadowMeshRenderer = mShadowTextMesh.GetComponent<MeshRenderer>();
	}

	public string text
	{
		set
		{
			mBaseTextMesh.text = value;
			mShadowTextMesh.text = value;
		}

		get
		{
			return mBaseTextMesh.text;
		}
	}

	public Bounds bounds
	{
		get
		{
			Bounds tBounds = mBaseMeshRenderer.bounds;
			// The box covers both the text and the shadow.
			tBounds.Encapsulate(mShadowMeshRenderer.bounds);
			return tBounds;
		}
	}

	public int layer
	{
		set
		{
			mBaseTextMesh.gameObject.layer = value;
			mShadowTextMesh.gameObject.layer = value;
		}
	}

	public Transform parent
	{
		set
		{
			mBaseTextMesh.transform.parent = value;
			mShadowTextMesh.transform.parent = value;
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
			mShadowTextMesh.transform.localScale = value;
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
			mShadowTextMesh.transform.localPosition = value + ShadowOffset;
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
			mShadowTextMesh.transform.position = value + ShadowOffset;
		}
	}

	public TextAlignment alignment
	{
		set
		{
			mBaseTextMesh.alignment = value;
			mShadowTextMesh.alignment = value;
		}
	}

	public TextAnchor anchor
	{
		set
		{
			mBaseTextMesh.anchor = value;
			mShadowTextMesh.anchor = value;
		}
	}

	public float lineSpacing
	{
		set
		{
			mBaseTextMesh.lineSpacing = value;
			mShadowTextMesh.lineSpacing = value;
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
			mShadowTextMesh.gameObject.SetActive(value);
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
			// Shadow alpha is ShadowAlpha times value, so alpha 0.5 gives the shadow 0.2.
			mShadowTextMesh.color = new Color(mShadowTextMesh.color.r, mShadowTextMesh.color.g, mShadowTextMesh.color.b, ShadowAlpha * value);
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
			// Only the base text changes, and it keeps its current alpha: an alpha of 1 becomes
			// byte 255. The shadow keeps its black colour.
			mBaseTextMesh.color = new Color32(value.r, value.g, value.b, (byte) (alpha * 255));
		}
	}
}
