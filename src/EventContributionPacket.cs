/// <summary>
/// Plain data holder pairing an event id, a contributor key and an amount.
/// </summary>
public class EventContributionPacket
{
   public int EventId;
   public string ContributorKey;
   public int ContributionValue;
}
