/*
 * Hosts the network status debug panel. Enabling the window creates a child object under the root
 * carrying a Debug_NetworkStatusGui, and disabling destroys that object, so each enable starts
 * with a fresh panel.
 */
using Assets.Scripts.Network;
using System;
using UnityEngine;

public class DebugNetworkWindow : MenuWindow
{
    GameObject mNetworkStatusDisplayGO;
    GameObject mRoot;

    public DebugNetworkWindow(GameObject iRoot, Action<MainMenuGui.State> iStateSwitch, MainMenuGui iMainMenuGui)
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
        if (mNetworkStatusDisplayGO != null)
        {
            UnityEngine.Object.Destroy(mNetworkStatusDisplayGO);
        }
    }

    protected override void OnEnable()
    {
        mNetworkStatusDisplayGO = new GameObject("Network status Display");
        mNetworkStatusDisplayGO.transform.parent = mRoot.transform;
        mNetworkStatusDisplayGO.AddComponent<Debug_NetworkStatusGui>();
        // The panel's Back button invokes this, which goes through the menu's state switch to the
        // Main state.
        mNetworkStatusDisplayGO.GetComponent<Debug_NetworkStatusGui>().SwitchToMainWindow = () => { mStateSwitch(MainMenuGui.State.Main); };
    }
}
