/*
 * Places a monster button at the bottom-right of a camera's view and a buy-charges image centred
 * horizontally just above it, then records that image's top edge. UpdateGuiPositions must run
 * before GetMaxYBound returns anything but zero. Update copies the monster's ready state and
 * charge count into the button.
 */
using UnityEngine;

public class PauseMonsterIndicator
{
	private const int Layer = 5;
	private readonly float mScale = 1.0f;

	private readonly Camera mGuiCamera;
	private readonly GameObject mRoot;
	private readonly MeshFilter mBackplateMeshFilter;

	private GameObject mBuyChargesPlaceholder;

	private MonsterButton mMonsterBtn;

	private float mUpperY;

	public PauseMonsterIndicator(Camera iGuiCamera)
	{
		mGuiCamera = iGuiCamera;
		mRoot = CreateRoot(iGuiCamera);

		// The image is parented to the camera object, not to mRoot.
		mBuyChargesPlaceholder = LoadChargesPlaceholder(mGuiCamera.gameObject);

		mMonsterBtn = new MonsterButton(mRoot, Layer, mScale);
	}

	public void UpdateGuiPositions()
	{
		// Viewport (1, 0) is the bottom-right corner.
		Vector3 lBottomRightCorner = mGuiCamera.ViewportToWorldPoint(new Vector3(1, 0, 0));
		

		/*
		 * Monster indicator
		 */
		Vector2 lMargin = new Vector2(0.01f, 0.028f) * mScale;

		Bounds lMonsterBounds = mMonsterBtn.bounds;

		// Subtracting the negated y and z terms moves the button up from the corner by its
		// half-height plus the margin, and to z 0.1. The x term moves it inward by its half-width
		// plus the margin.
		mMonsterBtn.position = lBottomRightCorner - new Vector3(
			lMonsterBounds.extents.x + lMargin.x,
			-lMonsterBounds.extents.y - lMargin.y,
			-0.1f);

		/*
		 * Buy charges elements
		 */
		Bounds lBuyImageGOBounds = mBuyChargesPlaceholder.GetComponent<MeshRenderer>().bounds;
		mBuyChargesPlaceholder.transform.position = new Vector3(
			0,
			mMonsterBtn.position.y + mMonsterBtn.bounds.extents.y + lBuyImageGOBounds.extents.y,
			-0.1f);

		// Read after moving, so this is the image's new top edge in world units.
		mUpperY = mBuyChargesPlaceholder.GetComponent<MeshRenderer>().bounds.max.y;
	}

	public void Update(MonsterComponent iMonsterComponent)
	{
		bool lIsMonsterReady = iMonsterComponent.state == MonsterComponent.State.Ready;
		mMonsterBtn.ready = lIsMonsterReady;
		mMonsterBtn.charges = iMonsterComponent.charges;
	}

	public void ProcessInput(Ray iRay)
	{
	}

	private GameObject CreateRoot(Camera iGuiCamera)
	{
		return new GameObject("Gui Monster Indicator")
		{
			transform =
			{
				parent = iGuiCamera.transform,
			},
		};
	}

	private GameObject LoadChargesPlaceholder(GameObject iRoot)
	{
		GameObject lGameObject = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Pause Gui/BuyGemsPlaceholder", ResourceUtils.MaterialType.Gui, "Pause BuyGemsPlaceholder");
		lGameObject.layer = Layer;
		lGameObject.transform.parent = iRoot.transform;
		lGameObject.transform.localScale = new Vector3(1.245529f, 0.2333089f, 0.2333089f) * 0.8f;
		return lGameObject;
	}

	public float GetMaxYBound()
	{
		return mUpperY;
	}
}
