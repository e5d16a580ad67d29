/*
 * Defines the shared base for track obstacles. Each subclass supplies its enable state, impact and
 * obstacle kinds, mesh and renderer, a per-call update, collision handling, and the placement and
 * release hooks. The base holds a box collider and a tile reference that subclasses fill in. Ray
 * and nearest-point queries go through that collider and return a miss or an infinite point when
 * it is absent. The material and lightmap hooks do nothing unless a subclass overrides them.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public abstract class Obstacle : MonoBehaviour
{
    internal BoxCollider mCollider;
    internal Tile       mTile;

    public abstract bool                          enabled { get; set; }
    public abstract ObstacleType                  genericType { get; }
    public abstract ImpactType                    impact { get; }
    public abstract Mesh                          mesh { get; }
    public abstract Renderer                      obstacleRenderer { get; }
    public abstract void ObsticleUpdate(float iDeltaTime);
    public abstract void OnCollidedByRunner(CollisionRespounce iResponse, Collision iCollision);

    public          void OnDrawGizmos()
    {
        if (mCollider != null)
        {
            // The gizmo matrix puts the cube in the object's own space, centred on its origin.
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.color = new Color(1, 0, 0, 0.5f);
            Gizmos.DrawCube(Vector3.zero, transform.localScale);
        }
    }
    public          bool Raycast(Ray iRay, float iDistance = 1000.0f)
    {
        if (mCollider == null)
        {
            return false;
        }

        RaycastHit collisionHit;
        if (mCollider.Raycast(iRay, out collisionHit, iDistance))
        {
            return true;
        }

        return false;
    }

    public Vector3 ClosestPointOnBounds(Vector3 iPosition)
    {
        if (mCollider == null)
        {
            // Every component is positive infinity, so any distance measured to this point is
            // infinite.
            return Vector3.one * Single.PositiveInfinity;
        }
        return mCollider.ClosestPointOnBounds( iPosition );
    }

    public enum ObstacleType
    {
        Static,
        Synchronized,
        CarObstacle,
        ColliderObstacle,
        ElectricArc,
        TriggeredObstacle
    }

    public enum ImpactType
    {
        Barrier,
        Wall,
        Fall,
        Slip,
        Slide,
        Harmless,
        LeftRailBump,
        RightRailBump,
        RoadEnd,

        /// <summary>
        /// TypeCount equals the number of impact kinds above it, and None sits after it.
        /// </summary>
        TypeCount,
        None
    }

    public enum CollisionRespounce
    {
        None,
        KnockedOut,
        Sliped,
        DestroyedCollider,
        DisableCollisions
    }

    public abstract void onPathPlacement();

    public abstract void onRelease();

    public virtual void ApplyMaterial(Material iTileMat)
    {
        // do nothing
    }

    public virtual void BakeLightmaps(Func<Vector2[], Vector4, Vector2[]> iTransformUvFunc)
    {
        // do nothing
    }
}
