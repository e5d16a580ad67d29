/*
 * Opens the profile editor panel. Enabling adds a new GameObject carrying Debug_ProfileEditorGui
 * and wires its Back callback to switch the menu to Main; disabling destroys that object.
 */
using System;
using UnityEngine;

public class DebugProfileEditorWindow : MenuWindow
{
    GameObject mProfileEditorDisplayGO;
    GameObject mRoot;

    public DebugProfileEditorWindow(GameObject iRoot, Action<MainMenuGui.State> iStateSwitch, MainMenuGui iMainMenuGui)
        : base (iStateSwitch, iMainMenuGui)
    {
        mRoot = iRoot;
    }
    public override void Update(float iDeltaTime)
    {
       
    }

    public override void UpdateGuiPositions()
    {
     
    }

    protected override void OnInputClick(Ray iRay)
    {
    
    }

    protected override void OnDisable()
    {
        if (mProfileEditorDisplayGO != null)
        {
            UnityEngine.Object.Destroy(mProfileEditorDisplayGO);
        }
    }

    protected override void OnEnable()
    {
        // Unlike the other debug windows, this object is not parented under mRoot, so it sits at
        // the top level of the scene.
        mProfileEditorDisplayGO = new GameObject("Profile Editor Display");
        mProfileEditorDisplayGO.AddComponent<Debug_ProfileEditorGui>();
        mProfileEditorDisplayGO.GetComponent<Debug_ProfileEditorGui>().SwitchToMainWindow = () => { mStateSwitch(MainMenuGui.State.Main); };
    }
}
