/*
 * Drives the run substate. Each Update advances the runner, catchRunner, path, pickups, camera,
 * tutorial and effects, checks challenges against the session stats, then updates the run GUI and
 * the time scale. Initialize must come first, because it creates the GUI with a callback that sets
 * the next substate to Pause, and it loads the static time-dilation curve if it is not yet loaded.
 * On waking, initializationParameters pick how the run resumes and are then cleared, so they apply
 * once. The time scale eases back in over one second of unscaled time unless the tutorial is
 * holding time.
 */
using UnityEngine;

public class RunSubstateRun : RunSubstate
{
    private const float TimeDilatationDuration = 1f;

    /// <summary>
    /// The curve is static, so every instance shares it and only the first Initialize loads it.
    /// </summary>
    private static AnimationCurve mTimeDilationOut;

    private NewRunGui mRunGui;

    /// <summary>
    /// This counts seconds of unscaled time since the ease-in began, and it is reset to 0 when
    /// MainMenu or Pause restarts it.
    /// </summary>
    private float mTimeDilatationAnimationTime;

    private bool mTimeDilatationActive;

    public RunSuperState.RunInitializationParameters initializationParameters { get; set; }

    public RunSubstateRun(RunSuperState iStateManager) : base(iStateManager)
    {
    }

    public override void Initialize()
    {
        if (mTimeDilationOut == null)
        {
            mTimeDilationOut = CurveConfig.LoadCurveConfig("Various/Menu Props/Animations/TimeDilationOut");
        }
        mRunGui = new NewRunGui(CommonObjects.runnerController, mStateManager, delegate
        {
            mStateManager.nextSubstate = RunSuperState.SubState.Pause;
        });
        mRunGui.enable = false;
        mRunGui.Update(0f);
        mState = State.Initialized;
    }

    public override void AwakeAfterSuspension()
    {
        mRunGui.enable = true;
        if (initializationParameters != null)
        {
            // MainMenu and Pause restart the one-second ease-in. EndGame skips it, while MainMenu
            // and EndGame both play the start panel.
            switch (initializationParameters.startType)
            {
                case RunSuperState.RunInitializationParameters.StartType.MainMenu:
                    mTimeDilatationAnimationTime = 0f;
                    mTimeDilatationActive = true;
                    mRunGui.RunStartPanelAnimation();
                    break;
                case RunSuperState.RunInitializationParameters.StartType.EndGame:
                    mTimeDilatationActive = false;
                    mRunGui.RunStartPanelAnimation();
                    break;
                case RunSuperState.RunInitializationParameters.StartType.Pause:
                    mTimeDilatationAnimationTime = 0f;
                    mTimeDilatationActive = true;
                    break;
            }
            // Clearing the parameters means a later wake without new ones leaves the dilation
            // state as it was and does not replay the start panel.
            initializationParameters = null;
        }
        // Applying the time scale on waking takes effect before the first Update after suspension.
        UpdateTimeScale();
        mState = State.Initialized;
    }

    public override void Update(float iDeltaTime)
    {
        mState = State.Running;
        CommonObjects.runnerController.Update(iDeltaTime);
        CommonObjects.catchRunner.Update(iDeltaTime);
        CommonObjects.pathController.Update(iDeltaTime);
        CommonObjects.pickupManager.Update(iDeltaTime);
        CommonObjects.sceneCamera.Update(iDeltaTime);
        CommonObjects.tutorialController.Update(iDeltaTime);
        CommonObjects.fxManager.Update(iDeltaTime);
        CommonObjects.challengeController.CheckCompletionDurringSession(mStateManager.mSessionStats);
        mRunGui.Update(iDeltaTime);
        UpdateTimeScale();
    }

    private void UpdateTimeScale()
    {
        // A tutorial hold outlasts a resume from pause: the ease-in is dropped, not run over it.
        if (CommonObjects.tutorialController.isHoldingTime)
        {
            mTimeDilatationActive = false;
        }
        if (mTimeDilatationActive)
        {
            // The ease-in uses unscaledDeltaTime, so it advances even while the curve itself slows
            // time, and iDeltaTime plays no part. For example, after 0.5 s the curve is evaluated
            // at 0.5. On the frame that crosses 1 s, the curve is evaluated at a value slightly
            // above 1, and then the flag turns off.
            mTimeDilatationAnimationTime += Time.unscaledDeltaTime;
            float time = mTimeDilatationAnimationTime / TimeDilatationDuration;
            TimeScaleController.timeScale = TimeScaleController.TimeScaleType.ManualControl;
            TimeScaleController.manualControlTimeScale = mTimeDilationOut.Evaluate(time);
            if (mTimeDilatationAnimationTime >= TimeDilatationDuration)
            {
                mTimeDilatationActive = false;
            }
        }
        // While the tutorial runs it holds and releases time itself, so only the ease-in is
        // handed back here.
        else if (TimeScaleController.timeScale == TimeScaleController.TimeScaleType.ManualControl || !CommonObjects.tutorialController.enabled)
        {
            // While the tutorial is disabled, this sets Running on every frame without an ease-in,
            // whatever type was set before.
            TimeScaleController.timeScale = TimeScaleController.TimeScaleType.Running;
        }
    }

    public override void ProcessInput(Touch iTouch, InputProcessor.InterpretedAction iInterpretedAction, float iGyro)
    {
        // Input goes to the GUI first, then to the runner as touch, action and gyro side-step, and
        // finally to the tutorial.
        mRunGui.ProcessInput(iTouch);
        CommonObjects.runnerController.ProcessTouchInput(iTouch);
        CommonObjects.runnerController.ProcessMovementActionInput(iInterpretedAction);
        CommonObjects.runnerController.ProcessSideStepMovementInput(iGyro);
        CommonObjects.tutorialController.ProcessMovementActionInput(iInterpretedAction);
    }

    public override void Suspend()
    {
        // AwakeAfterSuspension re-enables the GUI.
        mRunGui.enable = false;
        mState = State.Suspended;
    }

    public void ResetGui(bool iResurrectionReset = false)
    {
        // The resurrection flag is passed straight to NewRunGui.Reset.
        mRunGui.Reset(iResurrectionReset);
    }
}
