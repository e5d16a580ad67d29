/*
 * Runs the pause screen inside a run. Initialize builds the PauseGui once and gives it three
 * callbacks: ContinueRun, one that ends the session, and one that swaps the pause GUI for the
 * runner debug controls. AwakeAfterSuspension stops time and shows the GUI with the current
 * session stats. Update and ProcessInput forward to the GUI, and Suspend hides both GUIs.
 */
using UnityEngine;

public class RunSubstatePause : RunSubstate
{
    private GameObject mDebugControlGuiGO;
    private PauseGui mPauseGui;

    public RunSubstatePause(RunSuperState iStateManager) : base(iStateManager)
    { }

    /// <summary>
    /// Whether the debug GUI object exists is the flag, so setting the current value does nothing.
    /// True creates it with the runner controller and a resume callback that asks for the Run
    /// substate; false destroys it.
    /// </summary>
    private bool enableDebugControlGui
    {
        set
        {
            bool alreadyExist = mDebugControlGuiGO != null;
            if (alreadyExist == value) { return; }

            if (!alreadyExist)
            {
                mDebugControlGuiGO = new GameObject("Debug Runner control GUI");
                mDebugControlGuiGO.AddComponent<DebugGui_RunnerControls>().mRoadRunner = CommonObjects.runnerController;
                mDebugControlGuiGO.GetComponent<DebugGui_RunnerControls>().ResumeGame = () => { mStateManager.nextSubstate = RunSuperState.SubState.Run; };
            }
            else
            {
                Object.Destroy(mDebugControlGuiGO);
                mDebugControlGuiGO = null;
            }
        }
    }

    public override void Initialize()
    {
        mPauseGui = new PauseGui(CommonObjects.runnerController, mStateManager, ContinueRun, () => { mStateManager.EndSession(); },
            () =>
            {
                mPauseGui.enable = false;
                enableDebugControlGui = true;
            });

        enableDebugControlGui = false;

        mPauseGui.enable = false;
        mState = State.Initialized;
    }

    public override void AwakeAfterSuspension()
    {
        TimeScaleController.timeScale = TimeScaleController.TimeScaleType.Stopped;

        mPauseGui.activeSessionStats = mStateManager.mSessionStats;
        mPauseGui.enable = true;
        mState = State.Initialized;
    }

    public override void Update(float iDeltaTime)
    {
        mState = State.Running;

        mPauseGui.Update(iDeltaTime);
    }

    private void ContinueRun()
    {
        // Gives the processor at index 1 a Pause start type before requesting the Run substate.
        // The debug resume callback skips this step.
        var runState = mStateManager.mGameStatesProcessors[1] as RunSubstateRun;

        runState.initializationParameters = new RunSuperState.RunInitializationParameters()
        {
            startType = RunSuperState.RunInitializationParameters.StartType.Pause
        };

        mStateManager.nextSubstate = RunSuperState.SubState.Run;
    }

    public override void ProcessInput(Touch iTouch, InputProcessor.InterpretedAction iInterpretedAction, float iGyro)
    {
        mPauseGui.ProcessInput(iTouch);
    }

    public override void Suspend()
    {
        enableDebugControlGui = false;
        mPauseGui.enable = false;

        mState = State.Suspended;
    }
}
