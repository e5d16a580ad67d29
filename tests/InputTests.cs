using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// InputProcessor: how a finger's movement reads as a swipe, and what reaches the game state.
/// </summary>
public class InputTests
{
    private const float FrameTime = 1f / 60f;

    /// <summary>A game state that keeps what it is given.</summary>
    private class RecordingState : BaseGameSuperState
    {
        public readonly List<(TouchPhase phase, InputProcessor.InterpretedAction action, float gyro)> received = new List<(TouchPhase, InputProcessor.InterpretedAction, float)>();

        public RecordingState() : base(null) { }
        public override void Initialize() { }
        public override void Update(float iDeltaTime) { }
        public override void Shutdown() { }

        public override void ProcessInput(Touch iTouch, InputProcessor.InterpretedAction iInterpretedAction, float iGyro)
        {
            received.Add((iTouch.phase, iInterpretedAction, iGyro));
        }
    }

    /// <summary>One finger through the given positions (Began at the first, Moved, Ended at the last); the actions read per touch.</summary>
    private static List<InputProcessor.InterpretedAction> Drag(InputProcessor iProcessor, RecordingState iState, params Vector2[] iPositions)
    {
        iState.received.Clear();
        for (int i = 0; i < iPositions.Length; i++)
        {
            TouchPhase lPhase = i == 0 ? TouchPhase.Began : i == iPositions.Length - 1 ? TouchPhase.Ended : TouchPhase.Moved;
            Host.AddTouch(0, iPositions[i], lPhase);
            Host.Frame(FrameTime);
            iProcessor.Update(FrameTime, iState);
        }
        return iState.received.ConvertAll(_item => _item.action);
    }

    [Theory]
    [InlineData(0f, 100f, InputProcessor.InterpretedAction.Jump)]
    [InlineData(0f, -100f, InputProcessor.InterpretedAction.Slide)]
    [InlineData(-100f, 0f, InputProcessor.InterpretedAction.TurnLeft)]
    [InlineData(100f, 0f, InputProcessor.InterpretedAction.TurnRight)]
    [InlineData(30f, 90f, InputProcessor.InterpretedAction.Jump)]
    [InlineData(-90f, -60f, InputProcessor.InterpretedAction.TurnLeft)]
    public void SwipeReadsOnceByItsLargerAxis(float iMoveX, float iMoveY, InputProcessor.InterpretedAction iExpected)
    {
        InputProcessor lProcessor = InputProcessor.Create();
        RecordingState lState = new RecordingState();
        Vector2 lStart = new Vector2(360f, 640f);
        Vector2 lEnd = lStart + new Vector2(iMoveX, iMoveY);

        // Began, moved past the threshold, moved further, lifted: one action, on the first move.
        List<InputProcessor.InterpretedAction> lActions = Drag(lProcessor, lState, lStart, lEnd, lEnd + new Vector2(iMoveX, iMoveY), lEnd);

        Assert.Equal(new[] { InputProcessor.InterpretedAction.None, iExpected, InputProcessor.InterpretedAction.None, InputProcessor.InterpretedAction.None }, lActions);
    }

    [Fact]
    public void SwipeNeedsFivePercentOfTheShorterScreenSideFromWhereItBegan()
    {
        InputProcessor lProcessor = InputProcessor.Create();
        RecordingState lState = new RecordingState();
        Vector2 lStart = new Vector2(360f, 640f);

        // 720 x 1280: the threshold is 36 pixels. A tap and a 30 pixel move are no swipe.
        Assert.All(Drag(lProcessor, lState, lStart, lStart), _action => Assert.Equal(InputProcessor.InterpretedAction.None, _action));
        Assert.All(Drag(lProcessor, lState, lStart, lStart + new Vector2(30f, 0f), lStart + new Vector2(30f, 0f)), _action => Assert.Equal(InputProcessor.InterpretedAction.None, _action));

        // Small steps add up: the distance counts from where the finger began, also when it
        // reaches it only on lifting.
        Assert.Equal(InputProcessor.InterpretedAction.Slide, Drag(lProcessor, lState, lStart, lStart + new Vector2(0f, -20f), lStart + new Vector2(0f, -37f))[2]);
    }

    [Fact]
    public void EachTouchCarriesTheTilt()
    {
        InputProcessor lProcessor = InputProcessor.Create();
        RecordingState lState = new RecordingState();
        Host.acceleration = new Vector3(-0.4f, 0.2f, 0f);

        Drag(lProcessor, lState, new Vector2(100f, 100f), new Vector2(100f, 100f));
        Host.acceleration = Vector3.zero;

        Assert.Equal(new[] { TouchPhase.Began, TouchPhase.Ended }, lState.received.ConvertAll(_item => _item.phase));
        Assert.All(lState.received, _item => Assert.Equal(-0.4f, _item.gyro));
    }

    [Fact]
    public void WithoutTouchesTheMouseButtonIsFingerZero()
    {
        InputProcessor lProcessor = InputProcessor.Create();
        RecordingState lState = new RecordingState();

        Host.mousePosition = new Vector3(200f, 300f, 0f);
        Host.SetMouseButton(0, true);
        Host.Frame(FrameTime);
        lProcessor.Update(FrameTime, lState);
        Host.Frame(FrameTime);
        lProcessor.Update(FrameTime, lState);
        Host.mousePosition = new Vector3(300f, 300f, 0f);
        Host.Frame(FrameTime);
        lProcessor.Update(FrameTime, lState);
        Host.SetMouseButton(0, false);
        Host.Frame(FrameTime);
        lProcessor.Update(FrameTime, lState);
        // No button, no touch: the game state gets the tilt alone, with a cancelled touch.
        Host.acceleration = new Vector3(0.7f, 0f, 0f);
        Host.Frame(FrameTime);
        lProcessor.Update(FrameTime, lState);
        Host.acceleration = Vector3.zero;

        Assert.Equal(new[] { TouchPhase.Began, TouchPhase.Stationary, TouchPhase.Moved, TouchPhase.Ended, TouchPhase.Canceled }, lState.received.ConvertAll(_item => _item.phase));
        Assert.Equal(InputProcessor.InterpretedAction.TurnRight, lState.received[2].action);
        Assert.Equal((InputProcessor.InterpretedAction.None, 0.7f), (lState.received[4].action, lState.received[4].gyro));
    }
}
