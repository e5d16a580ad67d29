/*
 * Runs the castle menu screen. It builds a GUI camera with a resource indicator, three backplates,
 * the scrolling node slider and the node detail panel. OnEnable refreshes node status, loads the
 * nodes and selects a suggested one; OnDisable destroys them and clears the selection. Input goes
 * to the slider for scrolling. A click selects a node above the lower panel or presses the build
 * button inside it, and the build result decides whether a resource suggestion popup opens.
 */
using System;
using UnityEngine;

public partial class CastleWindow : MenuWindow
{
    private MenuResourceIndicator mResourceIndicator;

    private GameObject UpperMenuBackplate;
    private GameObject LowerMenuBackplate;
    private GameObject MiddleMenuBackplate;

    private CastleSlider mCastleSlider;

    private GuiNode mSelectedNode;

    private NodeDisplay mNodeDisplay;
    private float mNodeDisplayHeight;

    private float mScale = 1;

    public CastleWindow(GameObject iRoot, Action<MainMenuGui.State> iStateSwitch, MainMenuGui iMainMenuGui) :
        base(iStateSwitch, iMainMenuGui)
    {
        mGuiCamera = CreateCamera(iRoot, "Castle Window");

        // The indicator's callback switches the menu back to the Main state.
        mResourceIndicator = new MenuResourceIndicator(mGuiCamera, () =>
                                                                       {
                                                                           iStateSwitch(MainMenuGui.State.Main);
                                                                       });

        UpperMenuBackplate = AssamblePlaneGameObject(mGuiCamera, mScale,
                                                     "Gui/Prorotype/Menu Gui/AvatarSelectionOpaqueBackground",
                                                     "Upper Menu Backplate", ResourceUtils.MaterialType.Gui);

        LowerMenuBackplate = AssamblePlaneGameObject(mGuiCamera, mScale,
                                                     "Gui/Prorotype/Menu Gui/AvatarSelectionOpaqueBackground",
                                                     "Lower Menu Backplate", ResourceUtils.MaterialType.Gui);

        MiddleMenuBackplate = AssamblePlaneGameObject(mGuiCamera, mScale,
                                                      "Gui/Prorotype/EndGame Gui/Menu Backplate Cropped",
                                                      "Middle Menu Backplate", ResourceUtils.MaterialType.Gui);

        mCastleSlider = new CastleSlider(mGuiCamera.gameObject);
        mNodeDisplay = new NodeDisplay(mGuiCamera);
    }

    /// <summary>
    /// The single point where selection changes: it moves the glow from the old node to the new one
    /// and hands the node, or null, to the detail panel.
    /// </summary>
    private GuiNode selectedNode
    {
        get
        {
            return mSelectedNode;
        }
        set
        {
            if (value == mSelectedNode)
            {
                return;
            }

            if (mSelectedNode != null)
            {
                mSelectedNode.selected = false;
            }

            mSelectedNode = value;
            mNodeDisplay.displayedNode = value;

            if (mSelectedNode != null)
            {
                mSelectedNode.selected = true;
            }
        }
    }

    public override void Update(float iDeltaTime)
    {
        mResourceIndicator.Update(0);
        mCastleSlider.Update(iDeltaTime);
        mNodeDisplay.Update(iDeltaTime);
    }

    public override void UpdateGuiPositions()
    {
        // Viewport (0,1) is the top-left corner, so linePoint.y is the top edge in world units.
        // The layout below assumes the bottom edge is at -linePoint.y.
        Vector3 linePoint = mGuiCamera.ViewportToWorldPoint(new Vector3(0f, 1f, 0f));

        mResourceIndicator.UpdateGuiPositions(0);
        var lowerMenuHeight = mNodeDisplay.UpdateGuiPositions();

        // The upper backplate runs from the top edge down to the indicator icons plus 0.01.
        var upperBackplateHeight = (linePoint.y - mResourceIndicator.iconBoundY) + 0.01f;

        float backplateHeight = upperBackplateHeight;
        UpperMenuBackplate.transform.position = new Vector3(0, linePoint.y - backplateHeight * 0.5f, 0);
        UpperMenuBackplate.transform.localScale = new Vector3(linePoint.x * 2, 0F, backplateHeight);

        // Used in OnInputClick: -mNodeDisplayHeight equals -top + lowerMenuHeight, the top edge of
        // the lower panel. With a top of 1.0 and a lower height of 0.465, that line is at y
        // -0.535.
        mNodeDisplayHeight = linePoint.y - lowerMenuHeight;

        backplateHeight = lowerMenuHeight;
        LowerMenuBackplate.transform.position = new Vector3(0, -linePoint.y + backplateHeight * 0.5f, 0);
        LowerMenuBackplate.transform.localScale = new Vector3(linePoint.x * 2, 0F, backplateHeight);

        // The middle backplate fills the gap between the two others. With a top of 1, an upper
        // height of 0.3 and a lower height of 0.465, it is 1.235 tall, centred at y 0.0825,
        // spanning -0.535 to 0.7. Its z of 0.5 puts it behind them.
        float middleBackplateHeight = upperBackplateHeight - lowerMenuHeight;
        MiddleMenuBackplate.transform.position = new Vector3(0, -middleBackplateHeight * 0.5f, 0.5f);
        MiddleMenuBackplate.transform.localScale = new Vector3(linePoint.x * 2, 0F,
                                                               linePoint.y * 2 - upperBackplateHeight - lowerMenuHeight);
    }

    public void TryFocusNode(string iNodeName)
    {
        selectedNode = mCastleSlider.TryFocusNode(iNodeName);
    }

    protected override void OnInputClick(Ray iRay)
    {
        mResourceIndicator.OnInputRelease(iRay);
        // Clicks above the lower panel go to the slider. A click on empty slider space returns
        // null and keeps the current selection.
        if (-mNodeDisplayHeight < iRay.origin.y)
        {
            var guiNode = mCastleSlider.OnInputClick(iRay);
            if (guiNode != null)
            {
                selectedNode = guiNode;
            }
        }
        else
        {
            if (mNodeDisplay.OnInputClick(iRay))
            {
                OnBuildButtonClick();
            }
        }
    }

    protected override void OnInputBegan(Ray iRay)
    {
        // Drag input always goes to the slider, wherever the touch lands.
        mCastleSlider.OnInputBegan(iRay);
    }

    protected override void OnInputDrag(Ray iRay)
    {
        mCastleSlider.OnInputDrag(iRay);
    }

    protected override void OnInputEnded(Ray iRay)
    {
        mCastleSlider.OnInputEnded(iRay);
    }

    protected override void OnDisable()
    {
        mResourceIndicator.enable = false;
        // The slider is reset before the selection is cleared. Clearing the selection sets the
        // detail panel to None and empties it.
        mCastleSlider.Reset();
        selectedNode = null;
    }

    protected override void OnEnable()
    {
        mResourceIndicator.enable = true;
        // Node status is refreshed before the nodes are built, so their first UpdateState and the
        // suggestion both read current flags.
        CastleManager.UpdateNodeStatus();
        mCastleSlider.LoadNodes();
        // The suggestion is the first unlocked, unbuilt node; if there is none, the selection is
        // null and the panel stays empty.
        selectedNode = mCastleSlider.SelectSuggested();
    }

    private void OnBuildButtonClick()
    {
        if (mSelectedNode == null)
        {
            return;
        }

        var buildResult = CastleManager.TryBuild(mSelectedNode.mNode);
        // On success nothing is updated here; the per-frame polling in NodeDisplay.Update and
        // GuiNode.Update picks up the new state.
        if (buildResult == CastleManager.BuildResult.Error)
        {
            Debug.LogError($"Castle Window: Unexpected error purchasing castle node {mSelectedNode.mNode.name}");
            return;
        }
        else if (buildResult == CastleManager.BuildResult.NoResources)
        {
            // When resources fall short, a suggestion popup opens with the node's price and hands
            // its outcome to ProcessSuggestedAction.
            new SuggestionPopup(mGuiCamera, mSelectedNode.mNode.price, ProcessSuggestedAction, false);
        }
    }
}
