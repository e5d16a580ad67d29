using UnityEngine;

/// <summary>
/// The monster charge circle of the pause screen: the run screen's monster button, placed in its
/// root's space.
/// </summary>
public class MonsterCircleIndicator : MonsterButton
{
	private const int Layer = 5;

	private readonly Transform mRoot;

	public MonsterCircleIndicator(GameObject iRoot)
		: base(iRoot, Layer, 1f)
	{
		mRoot = iRoot.transform;
	}

	public Vector3 localPosition
	{
		set { position = mRoot.TransformPoint(value); }
	}
}
