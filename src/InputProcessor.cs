using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reads this frame's touches, or off a touch screen the left mouse button as finger 0, reads a
/// swipe from each finger's movement and hands every touch with its action and the tilt
/// (acceleration x) to whichever target is active; with no touch, a game state gets the tilt
/// alone.
/// </summary>
public class InputProcessor
{
    public enum InterpretedAction
    {
        None,
        Jump,
        Slide,
        TurnLeft,
        TurnRight,
        MutantTrtansform,
        Debug_Suicide
    }

    /// <summary>
    /// A finger swipes once it is this share of the screen's shorter side away from where it
    /// began; less is no swipe.
    /// </summary>
    public const float SwipeMinDistance = 0.05f;

    /// <summary>
    /// Where each finger began, kept until its one swipe is read or it lifts.
    /// </summary>
    private readonly Dictionary<int, Vector2> mSwipeStartPositions = new Dictionary<int, Vector2>();
    private Vector2 mLastMousePosition;

    private InputProcessor()
    {
    }

    public static InputProcessor Create()
    {
        return new InputProcessor();
    }

    public void Update(float iDeltaTime, BaseGameSuperState iGameState)
    {
        // The tilt steers without a finger on the screen too: it then comes with a cancelled
        // touch, which the game states take as no finger down.
        if (!ProcessTouches(iDeltaTime, iGameState.ProcessInput))
        {
            iGameState.ProcessInput(new Touch { fingerId = -1, phase = TouchPhase.Canceled }, InterpretedAction.None, Input.acceleration.x);
        }
    }

    public void Update(float iDeltaTime, PopupManager iPopupManager)
    {
        ProcessTouches(iDeltaTime, iPopupManager.ProcessInput);
    }

    /// <summary>
    /// False when there was no touch to hand over.
    /// </summary>
    private bool ProcessTouches(float iDeltaTime, Action<Touch, InterpretedAction, float> iProcessInput)
    {
        float lGyro = Input.acceleration.x;
        Touch[] lTouches = ReadTouches(iDeltaTime);

        foreach (Touch lTouch in lTouches)
        {
            iProcessInput(lTouch, InterpretSwipe(lTouch), lGyro);
        }

        return lTouches.Length > 0;
    }

    /// <summary>
    /// The touches of this frame; with none, the mouse's left button makes one touch of finger 0
    /// (Began when pressed, Moved or Stationary while held, Ended when released).
    /// </summary>
    private Touch[] ReadTouches(float iDeltaTime)
    {
        if (Input.touchCount > 0)
        {
            return Input.touches;
        }

        Vector2 lMousePosition = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        TouchPhase lPhase;

        if (Input.GetMouseButtonDown(0))
        {
            lPhase = TouchPhase.Began;
            mLastMousePosition = lMousePosition;
        }
        else if (Input.GetMouseButtonUp(0))
        {
            lPhase = TouchPhase.Ended;
        }
        else if (Input.GetMouseButton(0))
        {
            lPhase = lMousePosition == mLastMousePosition ? TouchPhase.Stationary : TouchPhase.Moved;
        }
        else
        {
            return new Touch[0];
        }

        Touch lTouch = new Touch
        {
            fingerId = 0,
            position = lMousePosition,
            deltaPosition = lMousePosition - mLastMousePosition,
            deltaTime = iDeltaTime,
            tapCount = 1,
            phase = lPhase
        };
        mLastMousePosition = lMousePosition;

        return new[] { lTouch };
    }

    /// <summary>
    /// One swipe per touch, read as soon as the finger is far enough from where it began: up
    /// jumps, down slides, left and right turn; the larger axis of the move decides.
    /// </summary>
    private InterpretedAction InterpretSwipe(Touch iTouch)
    {
        if (iTouch.phase == TouchPhase.Began)
        {
            mSwipeStartPositions[iTouch.fingerId] = iTouch.position;
            return InterpretedAction.None;
        }

        Vector2 lStartPosition;
        if (!mSwipeStartPositions.TryGetValue(iTouch.fingerId, out lStartPosition))
        {
            return InterpretedAction.None;
        }

        if (iTouch.phase == TouchPhase.Ended || iTouch.phase == TouchPhase.Canceled)
        {
            mSwipeStartPositions.Remove(iTouch.fingerId);
        }

        if (iTouch.phase == TouchPhase.Canceled)
        {
            return InterpretedAction.None;
        }

        Vector2 lMove = iTouch.position - lStartPosition;
        if (lMove.magnitude < SwipeMinDistance * Math.Min(Screen.width, Screen.height))
        {
            return InterpretedAction.None;
        }

        mSwipeStartPositions.Remove(iTouch.fingerId);

        if (Mathf.Abs(lMove.x) > Mathf.Abs(lMove.y))
        {
            return lMove.x > 0 ? InterpretedAction.TurnRight : InterpretedAction.TurnLeft;
        }

        return lMove.y > 0 ? InterpretedAction.Jump : InterpretedAction.Slide;
    }
}
