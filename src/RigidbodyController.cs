using System;
using UnityEngine;

/// <summary>
/// The runner's body in the physics world: a box under gravity that the runner places each frame
/// and that reports what it runs into.
/// </summary>
public class RigidbodyController : MonoBehaviour
{
    private static readonly Vector3 ColliderSize = new Vector3(0.2f, 0.5f, 0.2f);
    /// <summary>
    /// The monster is bigger, as its shadow is (AvatarShadow).
    /// </summary>
    private const float MonsterColliderScale = 1.7f;

    private Rigidbody mRigidbody;
    private BoxCollider mCollider;
    private Action<Collision> mCollisionCallback;
    private bool mMonsterMode;

    public static RigidbodyController Create(Action<Collision> iCollisionCallback)
    {
        var gameObject = new GameObject("Runner Rigidbody");
        var controller = gameObject.AddComponent<RigidbodyController>();
        controller.mCollisionCallback = iCollisionCallback;
        controller.mRigidbody = gameObject.AddComponent<Rigidbody>();
        controller.mRigidbody.constraints = RigidbodyConstraints.FreezeRotation;
        controller.mCollider = gameObject.AddComponent<BoxCollider>();
        controller.ApplyColliderSize();
        return controller;
    }

    public Vector3 position
    {
        get { return mRigidbody.position; }
        set { mRigidbody.position = value; }
    }

    public Vector3 velocity
    {
        get { return mRigidbody.velocity; }
        set { mRigidbody.velocity = value; }
    }

    public bool monsterMode
    {
        get { return mMonsterMode; }
        set
        {
            if (mMonsterMode == value)
            {
                return;
            }
            mMonsterMode = value;
            ApplyColliderSize();
        }
    }

    /// <summary>
    /// The box stands on the body's position, which is the runner's feet.
    /// </summary>
    private void ApplyColliderSize()
    {
        Vector3 size = mMonsterMode ? ColliderSize * MonsterColliderScale : ColliderSize;
        mCollider.size = size;
        mCollider.center = new Vector3(0, size.y * 0.5f, 0);
    }

    private void OnCollisionEnter(Collision iCollision)
    {
        mCollisionCallback(iCollision);
    }
}
