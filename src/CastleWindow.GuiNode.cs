/*
 * Shows one castle upgrade node on the slider as a backplate with a click collider, an icon, a
 * selection glow and an arc of reward icons, plus link meshes drawn toward the nodes it unlocks.
 * The state is derived from the node's isBuilt and isUnlocked flags; it is set once in the
 * constructor and polled again on each Update. Each change of state switches the gray-scale look
 * and the reward icons. Selection only toggles the glow, and Destroy removes the whole subtree
 * through its root.
 */
using System.Linq;
using UnityEngine;

public partial class CastleWindow : MenuWindow
{
    private class GuiNode
    {
        public enum State
        {
            None,
            Locked,
            UnLocked,
            Built,
        }

        /// <summary>
        /// Backplate scale, also used as the node's diameter when sizing and offsetting connection
        /// links.
        /// </summary>
        private const float Size = 0.27f;

        public readonly CastleManager.Node mNode;
        private readonly GameObject mRoot;

        private GameObject mBackplate;
        private MeshRenderer mBackplateRenderer;

        private GameObject mSelectionGlow;
        /// <summary>
        /// Starts true so that the constructor's `selected = false` passes the equality guard and
        /// actually hides the glow.
        /// </summary>
        private bool mSelected = true;

        private BoxCollider mCollider;

        private GameObject mPriceTag;

        /// <summary>
        /// Defaults to None, which UpdateState never produces, so the first UpdateState call always
        /// fires OnStateChange.
        /// </summary>
        private State mState;
        private bool mGrayScaleMode;

        private GuiRewardIcon[] mRewards;

        private GameObject mIcon;
        private MeshRenderer mIconRenderer;

        public GuiNode(GameObject iRoot, CastleManager.Node iNode)
        {
            mNode = iNode;
            mRoot = CreateRoot(iRoot);

            mBackplate = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Castle Gui/NodeIcon_Background",
                                                                  ResourceUtils.MaterialType.GuiGrayScaleAlpha,
                                                                  "Gui Node");
            mBackplate.layer = Layer;
            mBackplate.transform.parent = mRoot.transform;
            mBackplate.transform.localPosition = Vector3.zero;
            mBackplate.transform.localScale *= Size;
            mBackplateRenderer = mBackplate.GetComponent<MeshRenderer>();


            // The collider is sized from the backplate plane, so clicks register only over the
            // backplate.
            mCollider = mBackplate.AddComponent<BoxCollider>();

            nodeIcon = Resources.Load(iNode.menuIcon) as Texture2D;
            mIcon = ResourceUtils.AssemblePlaneGOFromTexture(nodeIcon, ResourceUtils.MaterialType.GuiGrayScaleAlpha,
                                                             "Gui Icon Node");
            mIcon.layer = Layer;
            mIcon.transform.parent = mRoot.transform;
            mIcon.transform.localPosition = new Vector3(0.0047f, 0.0023f, -0.03f);
            mIcon.transform.localScale *= 0.3456f;
            mIconRenderer = mIcon.GetComponent<MeshRenderer>();

            mSelectionGlow =
                ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Castle Gui/TempCastleIconSelectionGlow",
                                                         ResourceUtils.MaterialType.Gui, "Gui Node Selection Glow");
            mSelectionGlow.layer = Layer;
            mSelectionGlow.transform.parent = mRoot.transform;
            mSelectionGlow.transform.localPosition = new Vector3(0, 0, -0.015f);
            mSelectionGlow.transform.localScale *= 0.29500002f;

            mRewards = LoadRewards(mRoot, iNode);

            selected = false;

            // Set after the rewards are built, so the whole node subtree lands at the node's menu
            // position.
            position = iNode.menuPosition;

            UpdateState();
        }

        public State state
        {
            get
            {
                return mState;
            }

            private set
            {
                // Guarding on equality means the per-frame polling in Update triggers visual work
                // only when the state actually changes.
                if (value == mState)
                {
                    return;
                }

                mState = value;
                OnStateChange(value);
            }
        }

        public bool selected
        {
            get
            {
                return mSelected;
            }

            set
            {
                if (value == mSelected)
                {
                    return;
                }

                mSelected = value;
                mSelectionGlow.SetActive(value);
            }
        }

        public bool iconGrayScaleMode
        {
            get
            {
                return mGrayScaleMode;
            }

            set
            {
                if (mGrayScaleMode == value)
                {
                    return;
                }

                mGrayScaleMode = value;

                // Renderer.material returns a per-renderer material instance in Unity, so these
                // values tint this node alone. Gray mode sets _Lerp to 1 and lowers _Alpha to 0.5
                // on the backplate and 0.8 on the icon.
                if (value)
                {
                    mBackplateRenderer.material.SetFloat("_Lerp", 1f);
                    mBackplateRenderer.material.SetFloat("_Alpha", 0.5f);

                    mIconRenderer.material.SetFloat("_Lerp", 1f);
                    mIconRenderer.material.SetFloat("_Alpha", 0.8f);
                }
                else
                {
                    mBackplateRenderer.material.SetFloat("_Lerp", 0);
                    mBackplateRenderer.material.SetFloat("_Alpha", 1f);

                    mIconRenderer.material.SetFloat("_Lerp", 0);
                    mIconRenderer.material.SetFloat("_Alpha", 1f);
                }
            }
        }

        public Texture2D nodeIcon { get; private set; }

        private Vector3 position
        {
            get
            {
                return mRoot.transform.position;
            }

            set
            {
                // The world z is forced to 0.1 whatever z is passed in.
                mRoot.transform.position = new Vector3(value.x, value.y, 0.1f);
            }
        }

        public void Update(float iDeltaTime)
        {
            // Re-reads the node flags every frame so that a build or unlock elsewhere shows
            // without a reload.
            UpdateState();
        }

        public bool Raycast(Ray iRay)
        {
            RaycastHit raycastHit;
            return mCollider.Raycast(iRay, out raycastHit, 100);
        }

        public void CreateConnection(GuiNode iTargetNode)
        {
            var mesh = ResourceUtils.LoadMesh("GUI/Prorotype/Castle Gui/LinkMesh");
            var material = ResourceUtils.LoadMaterial(ResourceUtils.MaterialType.Gui);
            var linkTexture = Resources.Load("GUI/Prorotype/Castle Gui/Link Texture") as Texture2D;

            var root = new GameObject("Node Connection");
            root.layer = Layer;
            root.transform.parent = mRoot.transform;
            root.transform.localPosition = new Vector3(0, 0, 0.05f);

            root.AddComponent<MeshFilter>().mesh = mesh;
            root.AddComponent<MeshRenderer>().material = material;
            root.GetComponent<MeshRenderer>().material.SetTexture("_MainTex", linkTexture);

            // The link length comes from the distance between centres minus one node size, then
            // times 100. For nodes at (0,0) and (0,1) the z scale is (1 - 0.27) × 100 = 73.
            root.transform.localScale = new Vector3(1.75f, 1.75f, ((iTargetNode.position - position).magnitude - Size) * 100);
            // Moves the link start half a node size (0.135) toward the target, so it begins at the
            // backplate edge and not at the centre.
            root.transform.Translate((iTargetNode.position - position).normalized * Size * 0.5f);

            // LookAt turns the z axis, the axis stretched to the link length above, toward the
            // target. The 0.05 z offset matches the link's own local z.
            root.transform.LookAt(iTargetNode.position + new Vector3(0f, 0f, 0.05f));

            if (root.transform.eulerAngles.y == 0)
            {
                root.transform.eulerAngles += new Vector3(0f, 90f, 0f);
            }
        }

        public void Destroy()
        {
            Object.Destroy(mRoot);
        }

        private GuiRewardIcon[] LoadRewards(GameObject iRoot, CastleManager.Node iNode)
        {
            // Only effects marked displayable get an icon. The icons are parented to the node
            // root, so they scroll and get destroyed with the node.
            var rewards = iNode.effects.Where(_item => _item.displayable)
                               .Select(_item => new GuiRewardIcon(iRoot, _item, GuiRewardIcon.Indication.Plus, 0.1f))
                               .ToArray();

            var radius = -0.17f;
            var iterationShift = 50;
            // The icons fan out 50 degrees apart, centred on 90 degrees. With three rewards,
            // totalshift is 100, giving angles of 40, 90 and 140 degrees.
            var totalshift = (rewards.Length == 1) ? 0 : (rewards.Length - 1) * iterationShift;
            for (var i = 0; i < rewards.Length; i++)
            {
                var a = Mathf.Deg2Rad * (90 + (-totalshift * 0.5f) + iterationShift * i);
                var x = Mathf.Cos(a);
                var y = Mathf.Sin(a);
                // The negative radius flips the arc below the node. One reward sits at (0, -0.17).
                // With three, the outer two sit at about (∓0.13, -0.11).
                rewards[i].localPosition = new Vector3(x * radius, y * radius, -0.05f);
            }

            return rewards;
        }

        private void UpdateState()
        {
            // Built takes priority over unlocked, and anything neither built nor unlocked counts
            // as Locked.
            if (mNode.isBuilt)
            {
                state = State.Built;
            }
            else if (mNode.isUnlocked)
            {
                state = State.UnLocked;
            }
            else
            {
                state = State.Locked;
            }
        }

        private void OnStateChange(State iValue)
        {
            // Only a built node shows in full colour, and its reward icons are hidden. Locked and
            // unlocked nodes are grayed and show what they would grant.
            iconGrayScaleMode = iValue != State.Built;

            if (mRewards != null)
            {
                for (var i = 0; i < mRewards.Length; i++)
                {
                    mRewards[i].enable = iValue != State.Built;
                }
            }
        }

        private GameObject CreateRoot(GameObject iRoot)
        {
            var root = new GameObject { name = "Gui Node" };
            root.transform.parent = iRoot.transform;
            root.layer = Layer;

            return root;
        }

        private TextMesh CreateTextMesh(GameObject iRoot, string iFontLocation = null)
        {
            TextMesh textMesh;
            if (string.IsNullOrEmpty(iFontLocation))
            {
                textMesh = ResourceUtils.CreateTextMesh("Gui/Font/GOTHICB");
            }
            else
            {
                textMesh = ResourceUtils.CreateTextMesh(iFontLocation);
            }

            textMesh.gameObject.layer = Layer;
            textMesh.transform.parent = iRoot.transform;
            // The font comes from the path given, or from the default gothic font when the path is
            // null or empty.
            textMesh.transform.localScale = Vector3.one * 0.0155f;

            return textMesh;
        }
    }
}
