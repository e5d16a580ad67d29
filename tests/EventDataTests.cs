/*
 * Builds an EventData from an EventDataPacket and checks that Update accepts only packets carrying
 * the same EventId. A matching packet copies the contributor value and marks the event complete
 * once the accumulated value reaches the target.
 */
using Network.Api.Data;
using Xunit;

public class EventDataTests
{
    [Fact]
    public void UpdateTakesOnlyItsOwnEventsPacket()
    {
        EventData lData = EventData.CreateFromPacket(new EventDataPacket { EventId = 3, Type = EventDataPacket.EventType.Distance, ValueTarget = 100, ValueAccammulated = 40, ContributorValue = 5 });
        Assert.Equal(EventData.EventType.Distance, lData.type);
        Assert.False(lData.isEventCompleted);

        // EventId 4 is not this event's id, so the accumulated 40 from creation stays in place.
        lData.Update(new EventDataPacket { EventId = 4, ValueAccammulated = 100, ContributorValue = 9 });
        Assert.Equal(40, lData.eventAccumulatedContribution);

        // With the matching id, 100 accumulated against a target of 100 completes the event.
        lData.Update(new EventDataPacket { EventId = 3, ValueAccammulated = 100, ContributorValue = 9 });
        Assert.Equal(9, lData.serverContribution);
        Assert.True(lData.isEventCompleted);
    }
}
