/*
 * Request body naming the event and the contributor to look up.
 */
using System;

[Serializable]
public class EventRequestPacket {
    public int      EventId;
    public string   ContributorKey;
}
