// Stand-in for the Unity engine: Physics (the step that moves rigidbodies and raises OnCollisionEnter) and Collision.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>What OnCollisionEnter receives: the other side of the contact.</summary>
    public class Collision
    {
        private readonly Collider mCollider;
        private readonly Rigidbody mRigidbody;

        internal Collision(Collider iOtherCollider, Rigidbody iOtherRigidbody)
        {
            mCollider = iOtherCollider;
            mRigidbody = iOtherRigidbody;
        }

        /// <summary>The collider hit.</summary>
        public Collider collider
        {
            get { return mCollider; }
        }

        /// <summary>The Rigidbody of the collider hit, or null for a static collider.</summary>
        public Rigidbody rigidbody
        {
            get { return mRigidbody; }
        }

        /// <summary>The object hit: the one with its Rigidbody if it has one, else the collider's.</summary>
        public GameObject gameObject
        {
            get { return mRigidbody != null ? mRigidbody.gameObject : mCollider.gameObject; }
        }

        public Transform transform
        {
            get { return gameObject.transform; }
        }
    }

    public static class Physics
    {
        /// <summary>Acceleration given to every rigidbody with useGravity.</summary>
        internal static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        /// <summary>Pairs of collider instance ids (smaller first) that overlapped at the last step.</summary>
        private static HashSet<(int, int)> sTouching = new HashSet<(int, int)>();

        /// <summary>
        /// One physics step: moves every live rigidbody, then finds the collider pairs that overlap
        /// (world boxes) and did not at the last step, and sends OnCollisionEnter to both sides.
        /// As in Unity, a pair counts only when at least one side has a non-kinematic Rigidbody
        /// (on its object or a parent) that detects collisions, and colliders of the same body
        /// never touch each other. The message goes to the object holding the Rigidbody, or to
        /// the collider's object when it has none.
        /// </summary>
        internal static void Step(float dt)
        {
            if (dt <= 0f)
            {
                // Time stands still (timeScale 0): Unity runs no physics step, so no messages either.
                return;
            }
            List<Collider> lColliders = new List<Collider>();
            List<Rigidbody> lBodies = new List<Rigidbody>();
            foreach (GameObject lObject in GameObject.sceneObjects)
            {
                if (!lObject.activeInHierarchy)
                {
                    continue;
                }
                lBodies.AddRange(lObject.GetComponents<Rigidbody>());
                foreach (Collider lCollider in lObject.GetComponents<Collider>())
                {
                    if (lCollider.isLive)
                    {
                        lColliders.Add(lCollider);
                    }
                }
            }

            foreach (Rigidbody lBody in lBodies)
            {
                lBody.Integrate(dt, gravity);
            }

            int n = lColliders.Count;
            Rigidbody[] lAttached = new Rigidbody[n];
            Bounds[] lBoxes = new Bounds[n];
            List<int> lMoving = new List<int>();
            for (int i = 0; i < n; i++)
            {
                lAttached[i] = lColliders[i].AttachedRigidbody();
                lBoxes[i] = lColliders[i].WorldBounds();
                if (lAttached[i] != null && !lAttached[i].isKinematic)
                {
                    lMoving.Add(i);
                }
            }

            // Every pair has a moving side: pair each moving collider with every other collider,
            // taking a pair of two moving ones once.
            HashSet<(int, int)> lTouching = new HashSet<(int, int)>();
            List<(int, int)> lEntered = new List<(int, int)>();
            foreach (int i in lMoving)
            {
                for (int j = 0; j < n; j++)
                {
                    bool lOtherMoving = lAttached[j] != null && !lAttached[j].isKinematic;
                    if (j == i || (lOtherMoving && j < i) || !CanCollide(lAttached[i], lAttached[j]) || !lBoxes[i].Intersects(lBoxes[j]))
                    {
                        continue;
                    }
                    int a = lColliders[i].GetInstanceID();
                    int b = lColliders[j].GetInstanceID();
                    (int, int) lKey = a < b ? (a, b) : (b, a);
                    lTouching.Add(lKey);
                    if (!sTouching.Contains(lKey))
                    {
                        lEntered.Add((i, j));
                    }
                }
            }
            sTouching = lTouching;

            foreach ((int i, int j) in lEntered)
            {
                SendEnter(lColliders[i], lAttached[i], lColliders[j], lAttached[j]);
                SendEnter(lColliders[j], lAttached[j], lColliders[i], lAttached[i]);
            }
        }

        private static bool CanCollide(Rigidbody iA, Rigidbody iB)
        {
            if (ReferenceEquals(iA, iB))
            {
                return false;
            }
            if ((iA != null && !iA.detectCollisions) || (iB != null && !iB.detectCollisions))
            {
                return false;
            }
            return (iA != null && !iA.isKinematic) || (iB != null && !iB.isKinematic);
        }

        private static void SendEnter(Collider iSelf, Rigidbody iSelfBody, Collider iOther, Rigidbody iOtherBody)
        {
            GameObject lTarget = iSelfBody != null ? iSelfBody.gameObject : iSelf.gameObject;
            if (lTarget == null)
            {
                return;
            }
            lTarget.SendCollisionEnter(new Collision(iOther, iOtherBody));
        }
    }
}
