// Stand-in for the Unity engine: Transform, position / rotation / scale in a parent-child hierarchy.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Stores the local position, rotation and scale; world values come from the chain of
    /// parents' matrices (localToWorldMatrix = parent's * TRS(local)).
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        private Vector3 mLocalPosition = Vector3.zero;
        private Quaternion mLocalRotation = Quaternion.identity;
        private Vector3 mLocalScale = Vector3.one;
        internal Transform mParent;
        internal readonly List<Transform> mChildren = new List<Transform>();

        internal Transform()
        {
        }

        public Vector3 localPosition
        {
            get { return mLocalPosition; }
            set { mLocalPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return mLocalRotation; }
            set { mLocalRotation = Quaternion.Normalize(value); }
        }

        public Vector3 localScale
        {
            get { return mLocalScale; }
            set { mLocalScale = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return mLocalRotation.eulerAngles; }
            set { mLocalRotation = Quaternion.Euler(value); }
        }

        public Vector3 position
        {
            get { return mParent == null ? mLocalPosition : mParent.localToWorldMatrix.MultiplyPoint3x4(mLocalPosition); }
            set { mLocalPosition = mParent == null ? value : mParent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return mParent == null ? mLocalRotation : mParent.rotation * mLocalRotation; }
            set { localRotation = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        /// <summary>The world scale: the world matrix with the world rotation taken out, its diagonal.</summary>
        public Vector3 lossyScale
        {
            get
            {
                if (mParent == null)
                {
                    return mLocalScale;
                }
                Matrix4x4 lScaleMatrix = Matrix4x4.Rotate(Quaternion.Inverse(rotation)) * localToWorldMatrix;
                return new Vector3(lScaleMatrix.m00, lScaleMatrix.m11, lScaleMatrix.m22);
            }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 lLocal = Matrix4x4.TRS(mLocalPosition, mLocalRotation, mLocalScale);
                return mParent == null ? lLocal : mParent.localToWorldMatrix * lLocal;
            }
        }

        /// <summary>The inverse of localToWorldMatrix, built from the inverse TRS steps (a zero scale inverts to zero).</summary>
        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                Vector3 lInverseScale = new Vector3(SafeInverse(mLocalScale.x), SafeInverse(mLocalScale.y), SafeInverse(mLocalScale.z));
                Matrix4x4 lLocal = Matrix4x4.Scale(lInverseScale) * Matrix4x4.Rotate(Quaternion.Inverse(mLocalRotation)) * Matrix4x4.Translate(-mLocalPosition);
                return mParent == null ? lLocal : lLocal * mParent.worldToLocalMatrix;
            }
        }

        public Transform parent
        {
            get { return mParent; }
            set { SetParent(value, true); }
        }

        public int childCount
        {
            get { return mChildren.Count; }
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        /// <summary>Reparents; worldPositionStays keeps the world position, rotation and (as far as it can) scale.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, mParent))
            {
                return;
            }
            if ((object)parent != null)
            {
                if (parent.mDestroyed)
                {
                    Debug.LogError("SetParent: the new parent of " + name + " has been destroyed.");
                    return;
                }
                for (Transform lAncestor = parent; lAncestor != null; lAncestor = lAncestor.mParent)
                {
                    if (ReferenceEquals(lAncestor, this))
                    {
                        Debug.LogError("SetParent: " + name + " can't become a child of itself or of its own child.");
                        return;
                    }
                }
                if (parent.gameObject.mIsAsset != gameObject.mIsAsset)
                {
                    Debug.LogError("Setting the parent of a transform which resides in a Prefab Asset is disabled to prevent data corruption (GameObject: '" + name + "').");
                    return;
                }
            }
            Vector3 lPosition = position;
            Quaternion lRotation = rotation;
            Vector3 lScale = lossyScale;
            if (mParent != null)
            {
                mParent.mChildren.Remove(this);
            }
            mParent = parent;
            if (parent != null)
            {
                parent.mChildren.Add(this);
            }
            if (worldPositionStays)
            {
                position = lPosition;
                rotation = lRotation;
                if (parent == null)
                {
                    mLocalScale = lScale;
                }
                else
                {
                    Vector3 lParentScale = parent.lossyScale;
                    mLocalScale = new Vector3(
                        lParentScale.x != 0f ? lScale.x / lParentScale.x : mLocalScale.x,
                        lParentScale.y != 0f ? lScale.y / lParentScale.y : mLocalScale.y,
                        lParentScale.z != 0f ? lScale.z / lParentScale.z : mLocalScale.z);
                }
            }
            gameObject.RefreshSubtree();
        }

        public Transform GetChild(int index)
        {
            return mChildren[index];
        }

        /// <summary>A descendant by a path of child names ("A/B"), active or not.</summary>
        public Transform Find(string n)
        {
            Transform lNode = this;
            foreach (string lPart in n.Split('/'))
            {
                if (lPart.Length == 0)
                {
                    continue;
                }
                Transform lNext = null;
                foreach (Transform lChild in lNode.mChildren)
                {
                    if (lChild.name == lPart)
                    {
                        lNext = lChild;
                        break;
                    }
                }
                if (lNext == null)
                {
                    return null;
                }
                lNode = lNext;
            }
            return lNode;
        }

        /// <summary>The children (a snapshot, so the loop may reparent or destroy them).</summary>
        public IEnumerator GetEnumerator()
        {
            // Unity's own enumerator instead reads the children live by index, so reparenting or
            // destroying a child inside the loop can make it skip the next child; iterating this
            // copy visits every child that was there when the loop began.
            return mChildren.ToArray().GetEnumerator();
        }

        public Vector3 TransformPoint(Vector3 position)
        {
            return localToWorldMatrix.MultiplyPoint3x4(position);
        }

        /// <summary>A direction to world space: rotated, not scaled.</summary>
        public Vector3 TransformDirection(Vector3 direction)
        {
            return rotation * direction;
        }

        /// <summary>A vector to world space: rotated and scaled, not moved.</summary>
        public Vector3 TransformVector(Vector3 vector)
        {
            return localToWorldMatrix.MultiplyVector(vector);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            return worldToLocalMatrix.MultiplyPoint3x4(position);
        }

        public Vector3 InverseTransformDirection(Vector3 direction)
        {
            return Quaternion.Inverse(rotation) * direction;
        }

        /// <summary>Moves along the object's own axes (Space.Self).</summary>
        public void Translate(Vector3 translation)
        {
            position += TransformDirection(translation);
        }

        public void Translate(float x, float y, float z)
        {
            Translate(new Vector3(x, y, z));
        }

        /// <summary>Rotates by Euler angles about the object's own axes (Space.Self).</summary>
        public void Rotate(Vector3 eulers)
        {
            localRotation = mLocalRotation * Quaternion.Euler(eulers);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            Rotate(new Vector3(xAngle, yAngle, zAngle));
        }

        public void LookAt(Transform target)
        {
            LookAt(target.position, Vector3.up);
        }

        public void LookAt(Vector3 worldPosition)
        {
            LookAt(worldPosition, Vector3.up);
        }

        /// <summary>Turns forward toward the point, up as near worldUp as it can; nothing when the point is here.</summary>
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 lDirection = worldPosition - position;
            if (lDirection.sqrMagnitude < 1e-12f)
            {
                return;
            }
            rotation = Quaternion.LookRotation(lDirection, worldUp);
        }

        internal void SetLocal(Vector3 iPosition, Quaternion iRotation, Vector3 iScale)
        {
            mLocalPosition = iPosition;
            mLocalRotation = iRotation;
            mLocalScale = iScale;
        }

        /// <summary>Attaches a child without any of SetParent's checks or messages (building copies and prefabs).</summary>
        internal void AttachChild(Transform iChild)
        {
            iChild.mParent = this;
            mChildren.Add(iChild);
        }

        private static float SafeInverse(float iValue)
        {
            return iValue == 0f ? 0f : 1f / iValue;
        }
    }
}
