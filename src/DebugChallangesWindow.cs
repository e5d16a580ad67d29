/*
 * Shows the active challenges inside the main menu by building a child GameObject under the given
 * root when the window is enabled and destroying it when the window is disabled. The
 * DebugGui_ChallengeDisplay component on that object is given the challenge controller's active
 * challenges. It is also put into menu mode, offset, and given a callback that returns the menu to
 * the Main state.
 */
using System;
using UnityEngine;

public class DebugChallangesWindow : MenuWindow
{
    GameObject mChallengeDisplayGO;
    GameObject mRoot;

    public DebugChallangesWindow(GameObject iRoot, Action<MainMenuGui.State> iStateSwitch, MainMenuGui iMainMenuGui)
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
        if (mChallengeDisplayGO != null)
        {
            UnityEngine.Object.Destroy(mChallengeDisplayGO);
        }
    }

    protected override void OnEnable()
    {
        mChallengeDisplayGO = new GameObject("RunFinalizationSuperState Challenge Display");
        mChallengeDisplayGO.transform.parent = mRoot.transform;
        mChallengeDisplayGO.AddComponent<DebugGui_ChallengeDisplay>().DisplayChallenges(CommonObjects.challengeController.activeChallenges);
        // The offset is minus one fifth of the screen height, for example -216 on a
        // 1080-pixel-high screen.
        mChallengeDisplayGO.GetComponent<DebugGui_ChallengeDisplay>().mPixelPosModifier = new Vector2(0, -(Screen.height * 0.2f));
        mChallengeDisplayGO.GetComponent<DebugGui_ChallengeDisplay>().menuMode = true;
        mChallengeDisplayGO.GetComponent<DebugGui_ChallengeDisplay>().SwitchToMainWindow = () => { mStateSwitch(MainMenuGui.State.Main); };
    }
}
