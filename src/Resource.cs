using System;

/// <summary>
/// Resource Enum for all Types of Resources in "Zombie Rollerz"
/// </summary>
[Serializable]
public enum Resource
{
    /// <summary>
    /// Members are numbered from 0 in order; reordering changes serialized values.
    /// </summary>
    Coins,
    Gems,
    Keys,
    Wood,
    Stone,
    Bone,
    Cobweb,
    Oil,
    Amber,
    Eye,
    Heart,
    Brain
}
