/*
 * Scrolls the castle upgrade nodes up and down inside the castle menu. LoadNodes builds one
 * GuiNode for each CastleManager node under a shared root, links each node to the nodes it
 * unlocks, and derives the scroll limit from the highest node. The input methods move that root
 * while a finger drags and leave a decaying inertia on release, which Update applies each frame
 * before refreshing every node. Reset destroys the nodes so that LoadNodes can rebuild them later.
 */
using System;
using System.Linq;
using UnityEngine;

public partial class CastleWindow : MenuWindow
{
    private class CastleSlider
    {
        /// <summary>
        /// Parent of every GuiNode root; moving this one object scrolls all nodes together.
        /// </summary>
        private readonly GameObject mRoot;

        private GuiNode[] mGuiNodes;

        /// <summary>
        /// Per-frame scroll step left over from the last drag; Update adds it to the shift and
        /// damps it.
        /// </summary>
        private float mSliderDragInertia;
        private bool mSliderDrag;
        private Vector3 mLastDragPosition;

        private float mSliderShift;
        private float mMaxSliderShift;

        public CastleSlider(GameObject iRoot)
        {
            mRoot = CreateRoot(iRoot);
        }

        private void CreateNodLinks(GuiNode[] iGuiNodes)
        {
            if (iGuiNodes == null)
            {
                return;
            }

            foreach (var guiNode in iGuiNodes)
            {
                var nodeUnlock = guiNode.mNode.mNodeUnlocks;
                if (nodeUnlock == null)
                {
                    continue;
                }

                foreach (var _nodeUnlock in nodeUnlock)
                {
                    // Unlock entries are matched by node name. A name with no loaded node is
                    // skipped, and if names repeat, the first match wins.
                    var target = iGuiNodes.FirstOrDefault(_node => _node.mNode.name.Equals(_nodeUnlock));
                    if (target == null)
                    {
                        continue;
                    }

                    guiNode.CreateConnection(target);
                }
            }
        }

        /// <summary>
        /// The setter clamps to the range from -mMaxSliderShift to 0. With the highest node at y 3,
        /// the root can move from 0 down to -3, which brings that node down by its full height.
        /// </summary>
        private float sliderShift
        {
            get
            {
                return mSliderShift;
            }
            set
            {
                mSliderShift = Mathf.Clamp(value, -mMaxSliderShift, 0);
            }
        }

        public void Update(float iDeltaTime)
        {
            if (Mathf.Abs(mSliderDragInertia) > 0.01f)
            {
                sliderShift += mSliderDragInertia;
                // Lerp toward 0 scales the step by 1 - 8·dt. At 60 fps a step of 0.1 becomes about
                // 0.087 on the next frame, and it stops once it is no larger than 0.01.
                mSliderDragInertia = Mathf.Lerp(mSliderDragInertia, 0, iDeltaTime * 8);
            }

            mRoot.transform.position = new Vector3(0, sliderShift, 0);

            if (mGuiNodes != null)
            {
                foreach (var guiNode in mGuiNodes)
                {
                    guiNode.Update(iDeltaTime);
                }
            }
        }

        public GuiNode OnInputClick(Ray iRay)
        {
            if (mGuiNodes == null)
            {
                return null;
            }

            // Returns the first node in load order whose collider the ray hits within 100 units,
            // or null.
            return mGuiNodes.FirstOrDefault(_node => _node.Raycast(iRay));
        }

        public void OnInputBegan(Ray iRay)
        {
            // A new touch cancels any inertia still running.
            mSliderDragInertia = 0;
            mSliderDrag = true;
            mLastDragPosition = iRay.origin;
        }

        public void OnInputDrag(Ray iRay)
        {
            if (mSliderDrag)
            {
                // Scrolls by the world-space vertical movement of the ray origin since the last
                // event, so the content follows the finger.
                var delta = -(mLastDragPosition.y - iRay.origin.y);
                sliderShift += delta;

                mLastDragPosition = iRay.origin;
            }
        }

        public void OnInputEnded(Ray iRay)
        {
            if (!mSliderDrag)
            {
                return;
            }

            mSliderDrag = false;
            var delta = -(mLastDragPosition.y - iRay.origin.y);

            // Only the movement since the last drag event becomes inertia, so a release with no
            // further movement leaves none.
            mSliderDragInertia = delta;
        }

        public void LoadNodes()
        {
            var guiNodes = CastleManager.nodes.Select(_node => new GuiNode(mRoot, _node)).ToArray();
            // ToArray never returns null. With no nodes the method returns early and leaves
            // mGuiNodes as it was.
            if (guiNodes == null || guiNodes.Length == 0)
            {
                return;
            }

            var highstNode = guiNodes.Aggregate(
                                                (i1, i2) => i1.mNode.menuPosition.y > i2.mNode.menuPosition.y ? i1 : i2);
            // The scroll limit is the greatest menuPosition.y among all loaded nodes.
            mMaxSliderShift = highstNode.mNode.menuPosition.y;

            CreateNodLinks(guiNodes);

            mGuiNodes = guiNodes;
        }

        public void Reset()
        {
            if (mGuiNodes != null)
            {
                foreach (var guiNode in mGuiNodes)
                {
                    guiNode.Destroy();
                }

                mGuiNodes = null;

                mSliderDragInertia = 0;
                sliderShift = 0;
                // Update(0) pushes the zeroed shift to the root at once; with inertia already
                // zero, nothing else moves.
                Update(0);
            }
        }

        public GuiNode SelectSuggested()
        {
            var suggestedNode = mGuiNodes.FirstOrDefault(_n => _n.mNode.isUnlocked && !_n.mNode.isBuilt);
            if (suggestedNode == null)
            {
                return null;
            }

            // Shifts the content down by the node's menu height, clamped to the scroll range,
            // which brings that node toward the slider's origin height.
            sliderShift = -suggestedNode.mNode.menuPosition.y;
            return suggestedNode;
        }

        public GuiNode TryFocusNode(string iNodeName)
        {
            var node = mGuiNodes.FirstOrDefault(_n => _n.mNode.name.Equals(iNodeName));
            if (node == null)
            {
                return null;
            }

            sliderShift = -node.mNode.menuPosition.y;
            return node;
        }

        private GameObject CreateRoot(GameObject iRoot)
        {
            var root = new GameObject { name = "Castle Slider" };
            root.transform.parent = iRoot.transform;
            root.layer = Layer;

            return root;
        }
    }
}
