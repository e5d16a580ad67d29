/*
 * Describes an event as the server sends it. EventData copies these properties, and its EventType
 * is cast from this one by number, so the numbers 0 to 2 must match in both enums.
 */
using System;

[Serializable]
public class EventDataPacket {
    public enum EventType {
        Coins               = 0,
        Distance            = 1,
        ObstaclesDestroyed  = 2,
    }

    public int EventId                                  { get; set; }
    public string EventName                             { get; set; }
    public string EventGraphicsLink                     { get; set; }
    public EventType Type                               { get; set; }
    public int ValueTarget                              { get; set; }
    public int ValueAccammulated                        { get; set; }
    public string ContributorKey                        { get; set; }
    /// <summary>
    /// This contributor's total as held by the server.
    /// </summary>
    public int ContributorValue                         { get; set; }
}
