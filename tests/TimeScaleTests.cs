/*
 * Checks that switching TimeScaleController from Running to AnimatingStopped eases Time.timeScale
 * down over 60 fps frames, then settles at Stopped with zero.
 */
using UnityEngine;
using Xunit;

public class TimeScaleTests
{
    [Fact]
    public void AnimatingStoppedEasesDownThenStops()
    {
        TimeScaleController.timeScale = TimeScaleController.TimeScaleType.Running;
        Host.Frame(1f / 60f);
        Host.Frame(1f / 60f);
        TimeScaleController.timeScale = TimeScaleController.TimeScaleType.AnimatingStopped;

        Host.Frame(1f / 60f);
        TimeScaleController.Update();
        // After one frame the scale must be partway down, neither full nor near zero.
        Assert.InRange(Time.timeScale, 0.03f, 0.99f);

        // The 120-frame cap, two simulated seconds, makes a controller that never stops fail the
        // assert instead of looping.
        for (int i = 0; i < 120 && TimeScaleController.timeScale != TimeScaleController.TimeScaleType.Stopped; i++)
        {
            Host.Frame(1f / 60f);
            TimeScaleController.Update();
        }
        Assert.Equal(TimeScaleController.TimeScaleType.Stopped, TimeScaleController.timeScale);
        Assert.Equal(0f, Time.timeScale);
        // The state is static, so it is reset for other tests.
        TimeScaleController.timeScale = TimeScaleController.TimeScaleType.Running;
    }
}
