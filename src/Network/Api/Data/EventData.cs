/*
 * Holds the event in the client's profile. It is built from a server packet, refreshed by later
 * packets with the same id, and also keeps a local contribution total that packets never set.
 */
using System;
using UnityEngine;

namespace Network.Api.Data {
    public class EventData {
        public enum EventType {
            Coins = 0,
            Distance = 1,
            ObstacleDestroyed = 2
        }

        public int id { get; set; }
        public string name { get; set; }
        public EventType type { get; set; }
        public int eventTargetContribution { get; set; }
        public int eventAccumulatedContribution { get; set; }
        public string contributorKey { get; set; }
        public int localContribution { get; set; }
        public int serverContribution { get; set; }

        /// <summary>
        /// True once the accumulated total reaches the target: with a target of 1000, an
        /// accumulated value of 1000 already counts as complete.
        /// </summary>
        public bool isEventCompleted {
            get { return eventTargetContribution <= eventAccumulatedContribution; }
        }

        public static EventData CreateFromPacket(EventDataPacket iDataPacket) {
            EventData data = new EventData();
            data.id = iDataPacket.EventId;
            data.name = iDataPacket.EventName;
            // Cast by numeric value, so the two enums must keep the same numbering.
            data.type = (EventType)iDataPacket.Type;
            data.eventTargetContribution = iDataPacket.ValueTarget;
            data.eventAccumulatedContribution = iDataPacket.ValueAccammulated;
            data.contributorKey = iDataPacket.ContributorKey;
            data.serverContribution = iDataPacket.ContributorValue;

            return data;
        }

        public void Update(EventDataPacket iDataPacket) {
            // A packet for another event is logged and ignored, and nothing changes.
            if (iDataPacket.EventId != id) {
                Debug.LogError("EventData Update: Event Packet id mismatch");
                return;
            }

            // Only the shared total and this contributor's server total change; name, type,
            // target, key and localContribution keep their values.
            eventAccumulatedContribution = iDataPacket.ValueAccammulated;
            serverContribution = iDataPacket.ContributorValue;
        }
    }
}
