/*
 * Coin worth ten that carries a glow sphere facing the camera. Create builds the mesh, the
 * material and the glow child. The glow renderer is shown on spawn and hidden on release, and
 * Update keeps the glow turned toward the camera.
 */
using UnityEngine;

public class SuperCoin : Coin
{
	private static Mesh[] mCoinMesh;
	private Transform mGlowTransform;
	private Transform mCameraTransform;
	private MeshRenderer mGlowRenderer;

	public override PickUp.Type type { get { return PickUp.Type.SuperCoin; } }

	public static SuperCoin Create(GameObject iRoot)
	{
		// The vapor meshes are shared statically and are built only by the first coin that finds
		// them missing.
		if (mBaseVaporMeshes == null)
		{
			GenerateVaporMeshes(out mBaseVaporMeshes);
		}
		var gameObject = new GameObject("Coin Pick Up");
		gameObject.transform.parent = iRoot.transform;
		var pickUp = gameObject.AddComponent<SuperCoin>();
		pickUp.mMeshFilter = gameObject.AddComponent<MeshFilter>();
		pickUp.mRenderer = gameObject.AddComponent<MeshRenderer>();
		pickUp.mRenderer.material = ResourceUtils.LoadMaterial("Materials/Enviroment/SuperCoin Material");
		pickUp.mBaseMesh = GetBaseMesh();
		pickUp.mMeshFilter.mesh = pickUp.mBaseMesh;
		// A scene object named Run Camera must exist when a super coin is created; otherwise Find
		// returns null and this line throws.
		pickUp.mCameraTransform = GameObject.Find("Run Camera").transform;
		// add glow to SuperCoin main object
		var glowObject = ResourceUtils.AssableGameObject(null, "Coins/Sphere-Coin-Glow",
			"Materials/Enviroment/Fx/SuperCoinFX Glow", "Assambled GameObject");
		glowObject.transform.parent = pickUp.transform;
		glowObject.transform.localPosition = Vector3.zero;

		pickUp.mGlowTransform = glowObject.transform;
		pickUp.mGlowRenderer = pickUp.mGlowTransform.GetComponent<MeshRenderer>();
		return pickUp;
	}

	public void Update()
	{
		mGlowTransform.LookAt(mCameraTransform);
		// Tilts the glow 90 degrees about x after aiming it at the camera.
		mGlowTransform.eulerAngles += new Vector3(90, 0, 0);
	}

	public override void OnRelease()
	{
		mGlowRenderer.enabled = false;
		base.OnRelease();
	}

	public override void OnSpawn(Vector3 iInitialPosition, Vector3 iSpawnPosition, float iSpinAngle, bool iAnimateToTargetPosition = false, bool iTryAnimateAsVapor = false)
	{
		mGlowRenderer.enabled = true;
		base.OnSpawn(iInitialPosition, iSpawnPosition, iSpinAngle, iAnimateToTargetPosition, iTryAnimateAsVapor);
	}

	protected override float GetPickUpScale()
	{
		// A new scale between 1.1 and 1.4 is picked on each call, so super coins vary in size.
		return Random.Range(1.1f, 1.4f);
	}
}
