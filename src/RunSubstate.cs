/*
 * Base for the substates of a run: each keeps the RunSuperState that owns it, starts in None, and
 * implements the Initialize, Update, ProcessInput, Suspend and AwakeAfterSuspension hooks for that
 * owner to call.
 */
using UnityEngine;

public abstract class RunSubstate
{
    public enum State
    {
        None,
        Initialized,
        Running,
        Suspended,

        StatesCount
    }

    public readonly RunSuperState mStateManager;

    /// <summary>
    /// Subclasses write this directly or through the state setter.
    /// </summary>
    protected State mState;

    protected RunSubstate(RunSuperState iStateManager)
    {
        mStateManager = iStateManager;

        state = State.None;
    }

    public State state
    {
        get
        {
            return mState;
        }
        protected set
        {
            mState = value;
        }
    }

    public abstract void Initialize();

    public abstract void Update(float iDeltaTime);

    public abstract void ProcessInput(Touch iTouch, InputProcessor.InterpretedAction iInterpretedAction, float iGyro);

    public abstract void AwakeAfterSuspension();

    public abstract void Suspend();
}
