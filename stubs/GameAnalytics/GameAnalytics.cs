// Stand-in for the GameAnalytics SDK: the component and the calls the game makes; it keeps and prints each event.
using System.Collections.Generic;
using UnityEngine;

namespace GameAnalyticsSDK
{
    /// <summary>
    /// Whether a resource event is a gain (Source) or a spend (Sink).
    /// </summary>
    public enum GAResourceFlowType
    {
        Undefined = 0,
        Source = 1,
        Sink = 2
    }

    /// <summary>
    /// The SDK's settings as the game sets them.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Info logs in the editor; the stand-in prints every event whatever it says.
        /// </summary>
        public bool InfoLogEditor = true;
    }

    /// <summary>
    /// One resource event as it was given.
    /// </summary>
    public class ResourceEvent
    {
        public GAResourceFlowType flowType;
        public string currency;
        public float amount;
        public string itemType;
        public string itemId;

        public override string ToString()
        {
            return "resource " + flowType + " " + currency + " " + amount + " (" + itemType + ", " + itemId + ")";
        }
    }

    /// <summary>
    /// The SDK's component, put on the game's GameAnalytics prefab. Events go through its static
    /// calls; each is kept in events and printed with Debug.Log.
    /// </summary>
    public class GameAnalytics : MonoBehaviour
    {
        public static Settings SettingsGA { get; } = new Settings();

        /// <summary>
        /// Every event given so far, oldest first.
        /// </summary>
        public static readonly List<ResourceEvent> events = new List<ResourceEvent>();

        public static void NewResourceEvent(GAResourceFlowType iFlowType, string iCurrency, float iAmount, string iItemType, string iItemId)
        {
            ResourceEvent resourceEvent = new ResourceEvent { flowType = iFlowType, currency = iCurrency, amount = iAmount, itemType = iItemType, itemId = iItemId };
            events.Add(resourceEvent);
            Debug.Log("GameAnalytics: " + resourceEvent);
        }
    }
}
