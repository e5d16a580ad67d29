/*
 * Runs the bottom panel that describes the selected castle node. It shows a header with the node
 * name and a status suffix, the node icon, a check mark and reward icons once the node is built,
 * price icons while it is not, and a build button when it is unlocked. Assigning displayedNode or
 * nodeStatus tears down every per-node widget and rebuilds it for the new status, then calls
 * UpdateGuiPositions. UpdateGuiPositions lays the pieces out from the camera's bottom-left world
 * point and returns the panel height, which CastleWindow uses to split the screen. Update polls
 * the node's state, so a build elsewhere refreshes the panel.
 */
using System.Linq;
using UnityEngine;

public partial class CastleWindow : MenuWindow
{
    /// <summary>
    /// Owns widgets parented under one root on the GUI camera. The build button and the price and
    /// reward icons are recreated on every status change; the rest lives as long as the panel.
    /// </summary>
    private class NodeDisplay
    {
        private readonly Camera mGuiCamera;

        private GameObject mRoot;

        private TextMesh mNodeNameText;

        private GameObject mNodeIconBackground;
        private MeshRenderer mNodeIconBackgroundRenderer;

        private GuiNode mGuiNode;

        private GuiComplexButton mBuildButton;

        private GameObject mHeaderBackplate;
        private TextMeshShadow mHeaderText;
        private TextMeshShadow mHeaderTextSuffix;

        /// <summary>
        /// Last status the panel was built for. Update compares it with the node's live state to
        /// decide when to rebuild.
        /// </summary>
        private GuiNode.State mNodeStatus;

        private GuiPriceIcon[] mPriceIcons;
        private GuiRewardIcon[] mRewardIcons;
        private GameObject mCheckIndication;

        /// <summary>
        /// Starts at its default and is set only by OnNodeStatusChange.
        /// </summary>
        private bool mButtonEnabled = true;

        private bool mGrayScaleMode;

        private GameObject mNodeIcon;
        private MeshRenderer mNodeIconRenderer;
        

        public NodeDisplay(Camera iGuiCamera)
        {
            mGuiCamera = iGuiCamera;
            mRoot = CreateRoot(iGuiCamera.gameObject);

            mNodeNameText = TextMeshCreator.Create();
            mNodeNameText.transform.parent = mRoot.transform;
            mNodeNameText.alignment = TextAlignment.Center;
            mNodeNameText.anchor = TextAnchor.MiddleCenter;
            mNodeNameText.transform.localScale = Vector3.one * 0.022f;
            mNodeNameText.gameObject.layer = Layer;

            mNodeIconBackground = ResourceUtils.AssemblePlaneGOFromTexture(
                                                                           "Gui/Prorotype/Castle Gui/NodeIcon_Background",
                                                                           ResourceUtils
                                                                               .MaterialType.GuiGrayScaleAlpha,
                                                                           "Node Icon Display");
            mNodeIconBackground.transform.parent = mRoot.transform;
            mNodeIconBackground.transform.localScale = Vector3.one * 0.35f;
            mNodeIconBackground.layer = Layer;
            mNodeIconBackgroundRenderer = mNodeIconBackground.GetComponent<MeshRenderer>();

            mNodeIcon = ResourceUtils.AssemblePlaneGOFromTexture(
                "Gui/Prorotype/Castle Gui/NodeIcons/CastleNodeIcon_CastleLv1",
                ResourceUtils.MaterialType.GuiGrayScaleAlpha,
                "Gui Icon Node");
            mNodeIcon.layer = Layer;
            mNodeIcon.transform.parent = mRoot.transform;
            mNodeIcon.transform.localScale = new Vector3(0.4555084f, 0.4555083f, 0.4555083f);
            mNodeIconRenderer = mNodeIcon.GetComponent<MeshRenderer>();

            mHeaderBackplate = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Shop Gui/GroupHeaderBackplate",
                                                                        ResourceUtils.MaterialType.Gui,
                                                                        "Header Backplate");
            mHeaderBackplate.layer = Layer;
            mHeaderBackplate.transform.parent = mRoot.transform;

            mHeaderText = new TextMeshShadow("Gui/Font/GOTHICB HiRes");
            mHeaderText.layer = Layer;
            mHeaderText.parent = mRoot.transform;
            mHeaderText.anchor = TextAnchor.MiddleCenter;
            mHeaderText.localScale = Vector3.one * 0.01f;

            mHeaderTextSuffix = new TextMeshShadow("Gui/Font/GOTHICB HiRes");
            mHeaderTextSuffix.layer = Layer;
            mHeaderTextSuffix.parent = mRoot.transform;
            mHeaderTextSuffix.anchor = TextAnchor.MiddleCenter;
            mHeaderTextSuffix.localScale = Vector3.one * 0.01f;

            mCheckIndication = ResourceUtils.AssemblePlaneGOFromTexture("Gui/Prorotype/Castle Gui/RewardIcons/RewardIcon_Check",
                                                                        ResourceUtils.MaterialType.Gui,
                                                                        "Gui Node");
            mCheckIndication.transform.localScale *= 0.19f;
            mCheckIndication.transform.localPosition = new Vector3(-0.0885f, -0.033f, -0.0224f);
            mCheckIndication.layer = Layer;
            mCheckIndication.transform.parent = mRoot.transform;

            // With no node shown yet, this lays out only the fixed pieces and sizes the header to
            // empty text.
            UpdateGuiPositions();
        }

        public GuiNode displayedNode
        {
            get
            {
                return mGuiNode;
            }

            set
            {
                // Reassigning the same node does nothing. A different node, or null, always
                // rebuilds through nodeStatus, even when the new node has the same state.
                if (value == mGuiNode)
                {
                    return;
                }

                mGuiNode = value;

                if (value == null)
                {
                    // Null maps to None, which makes OnNodeStatusChange clear the panel and stop.
                    nodeStatus = GuiNode.State.None;
                    return;
                }

                nodeStatus = value.state;
            }
        }

        public GuiNode.State nodeStatus
        {
            get
            {
                return mNodeStatus;
            }

            set
            {
                // No equality guard: every assignment rebuilds the panel, so callers such as
                // Update assign only on a real change.
                mNodeStatus = value;
                OnNodeStatusChange(value);
            }
        }

        private Texture2D displayedIcon
        {
            set
            {
            }
        }

        private bool enableCheck
        {
            set
            {
                mCheckIndication.SetActive(value);
            }
        }

        public bool OnInputClick(Ray iRay)
        {
            // Only an unlocked node has a build button, so clicks in the panel do nothing for
            // other states.
            if (mBuildButton == null)
            {
                return false;
            }

            return mBuildButton.Raycast(iRay);
        }

        public float UpdateGuiPositions()
        {
            // Viewport (0,0) is the bottom-left corner in world space. Every position below is an
            // offset from it, so the panel stays anchored to the screen bottom whatever the aspect
            // ratio.
            Vector3 linePoint = mGuiCamera.ViewportToWorldPoint(new Vector3(0, 0, 0));
            Bounds nodeIconBounds = mNodeIconBackground.GetComponent<MeshRenderer>().bounds;

            mNodeIconBackground.transform.position = linePoint + new Vector3(0.25f, 0.21f, -0.1f);
            mNodeIcon.transform.localPosition = mNodeIconBackground.transform.position + new Vector3(0.0047f, 0.0023f, -0.015f);
            mCheckIndication.transform.position = mNodeIconBackground.transform.position + new Vector3(-0.16f, -0.07f, -0.01f);
            // The name text is placed relative to the icon background, using the vertical extent
            // of the background's renderer bounds.
            mNodeNameText.transform.position = mNodeIconBackground.transform.position + new Vector3(0, -nodeIconBounds.extents.y + 0.1f, -0.1f);

            if (mBuildButton != null)
            {
                // The button's x is half the distance from the screen's left edge to the icon's
                // right edge. Its y puts the button's bottom 0.07 above the screen bottom.
                var buttonBorders = new Vector2((nodeIconBounds.max.x - linePoint.x) * 0.5f, 0.07f);
                mBuildButton.position = new Vector3(buttonBorders.x, linePoint.y + mBuildButton.bounds.extents.y + buttonBorders.y, -0.1f);
            }

            
            if(mPriceIcons != null && mPriceIcons.Length > 0)
            {
                float totalIconSize;
                if(mPriceIcons.Length == 1)
                {
                    totalIconSize = mPriceIcons[0].bounds.size.x;
                }
                else
                {
                    // Icons are spaced 0.022 apart, so n icons need n - 1 gaps.
                    float padding = (mPriceIcons.Length - 1) * 0.022f;
                    totalIconSize = mPriceIcons.Sum(_icon => _icon.bounds.size.x) + padding;
                }

                // Prices sit 0.21 above the bottom when locked. They rise to 0.295 when unlocked,
                // which clears room for the build button below them.
                var postH = (mNodeStatus == GuiNode.State.Locked) ? 0.21f : 0.295f;
                float posX = (nodeIconBounds.max.x - linePoint.x) * 0.5f;
                // This centres the row on posX. For three icons 0.1 wide, the total is 0.344, so
                // the first centre is at posX - 0.122, and each next icon steps by 0.122, giving
                // posX and posX + 0.122. The step uses the first icon's width for every icon.
                float posX_Initial = posX - totalIconSize * 0.5f + mPriceIcons[0].bounds.extents.x;
                float posXOffset = mPriceIcons[0].bounds.size.x + 0.022f;
                for(int i = 0; i < mPriceIcons.Length; i++)
                {
                    mPriceIcons[i].position = new Vector3(posX_Initial + posXOffset * i, linePoint.y + postH, -0.1f);
                }
            }

            if(mRewardIcons != null && mRewardIcons.Length > 0)
            {
                float totalIconSize;
                if(mRewardIcons.Length == 1)
                {
                    totalIconSize = mRewardIcons[0].bounds.size.x;
                }
                else
                {
                    // Reward icons use the same centring as prices, with wider 0.035 gaps and a
                    // fixed height of 0.21.
                    float padding = (mRewardIcons.Length - 1) * 0.035f;
                    totalIconSize = mRewardIcons.Sum(_icon => _icon.bounds.size.x) + padding;
                }

                var postH = 0.21f;
                float posX = (nodeIconBounds.max.x - linePoint.x) * 0.5f;
                float posX_Initial = posX - totalIconSize * 0.5f + mRewardIcons[0].bounds.extents.x;
                float posXOffset = mRewardIcons[0].bounds.size.x + 0.035f;
                for(int i = 0; i < mRewardIcons.Length; i++)
                {
                    mRewardIcons[i].position = new Vector3(posX_Initial + posXOffset * i, linePoint.y + postH, -0.1f);
                }
            }

            // Top of the panel above the screen bottom. The value returned is this minus 0.05.
            float headerHeight = 0.515f;

            mHeaderBackplate.transform.localScale = new Vector3(linePoint.x * 2.001f, 0f, 0.095f);
            var bounds = mHeaderBackplate.GetComponent<MeshRenderer>().bounds;
            // Aligns the backplate's top edge with the header height by subtracting half its
            // rendered height from it.
            var backplatePos = linePoint.y + headerHeight - bounds.extents.y;
            mHeaderBackplate.transform.localPosition = new Vector3(0, backplatePos, -0.05f);

            float headerTextSizeX = mHeaderText.bounds.size.x;
            float headerTextSizeSuffixX = mHeaderTextSuffix.bounds.size.x;

            float headerTotalSize = headerTextSizeX + headerTextSizeSuffixX;
            // Offsets the name so the pair of texts starts half their combined width to the left
            // of centre.
            mHeaderText.localPosition = new Vector3(headerTextSizeX * 0.5f - headerTotalSize * 0.5f, backplatePos, -0.1f);
            mHeaderTextSuffix.localPosition = new Vector3(headerTextSizeX * 0.5f + headerTotalSize * 0.5f - headerTotalSize * 0.5f, backplatePos, -0.1f);

            // CastleWindow takes this as the lower menu height when sizing its backplates and
            // splitting clicks between slider and panel.
            return headerHeight - 0.05f;
        }
        private void CreateBuildButton(GuiNode iValue)
        {
            // Coins are shown on the button: "BUILD", an icon and the coin count, with the count
            // white when affordable and dark red (170,0,0) when not. Without a coin price the
            // button shows only "BUILD".
            if (iValue.mNode.price != null && iValue.mNode.price.coins > 0)
            {
                mBuildButton = new GuiComplexButton(mRoot,
                                                    ButtonTexture.GreenExtraSuperWide,
                                                    0.13f,
                                                    new ButtonConstructionElement[]
                                                    {
                                                        new TextElement("BUILD") { scale = 0.012f, allowRescale = false },
                                                        new IconElement(IconElement.IconType.Potion),
                                                        new TextElement(iValue.mNode.price.coins.ToString()) 
                                                        { 
                                                            color = ShopManager.CheckHasSufficientResource(Resource.Coins, iValue.mNode.price.coins) ? new Color32(255, 255, 255, 255) : new Color32(170, 0, 0, 255),
                                                        },
                                                    });
            }
            else
            {
                mBuildButton = new GuiComplexButton(mRoot,
                                                    ButtonTexture.GreenExtraSuperWide,
                                                    0.13f,
                                                    new ButtonConstructionElement[]
                                                    {
                                                        new TextElement("BUILD") { scale = 0.012f, allowRescale = false }
                                                    });
            }
        }

        private GameObject CreateRoot(GameObject iRoot)
        {
            GameObject root = new GameObject("Node Display Root")
                              {
                                  transform =
                                  {
                                      parent = iRoot.transform
                                  },
                                  layer = Layer,
                              };
            return root;
        }

        public void Update(float iDeltaTime)
        {
            // Rebuilds only when the live state differs from the one last shown, for example after
            // a successful build turns Unlocked into Built.
            if (displayedNode != null && displayedNode.state != nodeStatus)
            {
                nodeStatus = displayedNode.state;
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

                // Same material settings as GuiNode's gray mode, applied to the panel's icon and
                // its background.
                if (value)
                {
                    mNodeIconBackgroundRenderer.material.SetFloat("_Lerp", 1f);
                    mNodeIconBackgroundRenderer.material.SetFloat("_Alpha", 0.5f);

                    mNodeIconRenderer.material.SetFloat("_Lerp", 1f);
                    mNodeIconRenderer.material.SetFloat("_Alpha", 0.8f);
                }
                else
                {
                    mNodeIconBackgroundRenderer.material.SetFloat("_Lerp", 0);
                    mNodeIconBackgroundRenderer.material.SetFloat("_Alpha", 1f);

                    mNodeIconRenderer.material.SetFloat("_Lerp", 0);
                    mNodeIconRenderer.material.SetFloat("_Alpha", 1f);
                }
            }
        }

        private void OnNodeStatusChange(GuiNode.State iValue)
        {
            // Everything built for the previous status is destroyed first, so no two sets of
            // widgets coexist.
            if (mBuildButton != null)
            {
                mBuildButton.Destroy();
                mBuildButton = null;
            }

            if (mPriceIcons != null)
            {
                foreach (var priceIcon in mPriceIcons)
                {
                    priceIcon.Destroy();
                }

                mPriceIcons = null;
            }

            if (mRewardIcons != null)
            {
                foreach (var rewardIcon in mRewardIcons)
                {
                    rewardIcon.Destroy();
                }

                mRewardIcons = null;
            }

            mNodeNameText.text = string.Empty;
            mHeaderText.text = string.Empty;
            mHeaderTextSuffix.text = string.Empty;
            enableCheck = false;
            // Texts and the check mark are already cleared above, so returning here leaves an
            // empty panel.
            if (iValue == GuiNode.State.None || displayedNode == null)
            {
                return;
            }

            displayedIcon = displayedNode.nodeIcon;
            // The header comes from TextManager under the key "CastleUpgrade_" followed by the
            // node name.
            mHeaderText.text = TextManager.GetText("CastleUpgrade_" + displayedNode.mNode.name);

            if (iValue == GuiNode.State.Built)
            {
                mHeaderTextSuffix.color = new Color32(197, 255, 86, 255);
                mHeaderTextSuffix.text = " " + TextManager.GetText("CastleNameSuffix_Rewards");

                iconGrayScaleMode = false;
            }
            else
            {
                mHeaderTextSuffix.color = new Color32(255, 255, 255, 255);
                mHeaderTextSuffix.text = " " + TextManager.GetText("CastleNameSuffix_Upgrades");

                iconGrayScaleMode = true;
            }

            if (iValue == GuiNode.State.Built)
            {
                enableCheck = true;

                if (displayedNode.mNode.effects != null)
                {
                    // A built node shows the effects it granted, marked with a check, at a larger
                    // scale (0.18) than on the slider (0.1).
                    mRewardIcons = displayedNode.mNode.effects.Where(_item => _item.displayable)
                                       .Select(_item => new GuiRewardIcon(mRoot, _item, GuiRewardIcon.Indication.Check, 0.18f))
                                       .ToArray();
                }
            }
            else if (iValue != GuiNode.State.Built && displayedNode.mNode.price != null)
            {
                var priceContructor = displayedNode.mNode.price.DeconstructToArray();
                if(iValue == GuiNode.State.UnLocked)
                {
                    
                    // When unlocked, the coin cost is left out of the price icons because the
                    // build button already shows it. A locked node lists every resource in its
                    // price.
                    mPriceIcons = priceContructor.Where(_icon => _icon.resourceType != Resource.Coins)
                                                 .Select(_icon => new GuiPriceIcon(mRoot, _icon.resourceType, _icon.value, 0.14f, false))
                                                 .ToArray();
                    
                }
                else
                {
                    mPriceIcons = priceContructor.Select(_icon => new GuiPriceIcon(mRoot, _icon.resourceType, _icon.value, 0.14f, false))
                                                 .ToArray();
                }
                
                foreach (var icon in mPriceIcons)
                {
                    // Each icon is marked unavailable when ShopManager reports too little of that
                    // resource for the shown value.
                    icon.displayedAsUnavailable = !ShopManager.CheckHasSufficientResource(icon.mResource, icon.displayedValue);
                }
            }

            if (iValue == GuiNode.State.UnLocked)
            {
                CreateBuildButton(displayedNode);
            }

            // Copies the node's loaded icon texture onto the panel's icon material.
            mNodeIconRenderer.material.SetTexture("_MainTex", displayedNode.nodeIcon);

            // Relayout runs last, because the header width, the icon rows and the button all
            // depend on what was just created.
            UpdateGuiPositions();
        }
    }
}
