/*
 * Describes one pickup to place: its type, lane, distance along its rail, height and sideways
 * offset; the designer can still scale xOffset after construction.
 */
using UnityEngine;

public class PickupSpawn
{
    public enum Lane
    {
        Left = 0, Middle, Right
    }

    public readonly PickUp.Type type;
    public readonly Lane lane;
    public readonly float pathLength;
    public readonly float yPosition;
    public float xOffset;
    public float railAngle;

    public PickupSpawn(PickUp.Type iType, Lane iLane, float iLength, float iYPosition, float iXOffset)
    {
        type = iType;
        lane = iLane;
        pathLength = iLength;
        yPosition = iYPosition;
        xOffset = iXOffset;
    }
}
