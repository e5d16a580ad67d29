/// <summary>
/// Defines a small family of instruction objects in which each subclass reports one fixed Type
/// value through the abstract type property. Callers can switch on that value and then read the
/// subclass's own readonly data, such as a tileset name, a lane or a trigger id. Two of the
/// subclasses carry no data at all.
/// </summary>
public abstract class Instruction
{
    #region Nested type: Type

    /// <summary>
    /// Each member matches one subclass; BroadcastTrigger is returned by
    /// InstructionBroadcastTrigger, whose class name differs from it.
    /// </summary>
    public enum Type
    {
        ChangeTilesetInstruction,
        NoPickups,
        MileStonePickup,
        BroadcastTrigger,
        ForcePickups,
    }

    #endregion

    #region Abstract members

    public abstract Type type { get; }

    #endregion
}

public class ChangeTilesetInstruction : Instruction
{
    public readonly string TilesetName;

    public ChangeTilesetInstruction(string iTileset)
    {
        TilesetName = iTileset;
    }

    #region Instruction implementation

    public override Type type
    {
        get { return Type.ChangeTilesetInstruction; }
    }

    #endregion
}

public class NoPickups : Instruction
{
    public NoPickups()
    {
    }

    #region Instruction implementation

    public override Type type
    {
        get { return Type.NoPickups; }
    }

    #endregion
}

public class ForcePickups : Instruction
{
    /// <summary>
    /// Set only in the constructor, so the lane can't change afterwards.
    /// </summary>
    public readonly Lane lane;

    public ForcePickups(Lane iLane)
    {
        lane = iLane;
    }

    #region Instruction implementation

    public override Type type
    {
        get { return Instruction.Type.ForcePickups; }
    }

    #endregion

    #region Nested type: Lane

    public enum Lane
    {
        Left,
        Center,
        Right
    }

    #endregion
}

public class MileStonePickup : Instruction
{
    public MileStonePickup()
    {
    }

    #region Instruction implementation

    public override Type type
    {
        get { return Type.MileStonePickup; }
    }

    #endregion
}

internal class InstructionBroadcastTrigger : Instruction
{
    /// <summary>
    /// Set only in the constructor; any int is accepted unchecked.
    /// </summary>
    public readonly int triggerId;

    public InstructionBroadcastTrigger(int iTriggerId)
    {
        triggerId = iTriggerId;
    }

    #region Instruction implementation

    public override Type type
    {
        get { return Type.BroadcastTrigger; }
    }

    #endregion
}
