/*
 * Wraps the GameAnalytics SDK for the game. Initialize spawns the SDK prefab. The two recording
 * helpers turn session results and price lists into calls to RecordResource, which sends one
 * resource event for each amount.
 */
using GameAnalyticsSDK;
using UnityEngine;
using System.Collections.Generic;

public static class AnalyticsManager
{
    private const string GameGameAnalyticsPrefabLocation = "Various/GameAnalytics/GameAnalytics";

    /// <summary>
    /// Values are cast straight to GAResourceFlowType by integer value, so the member order here
    /// must match the SDK enum's order.
    /// </summary>
    public enum FlowType
    {
        Undefined,
        Source,
        Sink
    };

    private static GameAnalytics mGameAnalytics;

    public static void Initialize()
    {
        GameObject gameAnalyticsPrefab = Resources.Load(GameGameAnalyticsPrefabLocation) as GameObject;

        // Editor info logging is turned off even when the prefab fails to load below.
        GameAnalytics.SettingsGA.InfoLogEditor = false;

        // If the prefab is missing, nothing is spawned and mGameAnalytics stays null; the
        // recording methods below call the SDK statically and never read it.
        if (gameAnalyticsPrefab != null)
        {
            GameObject newGameAnalytics = GameObject.Instantiate(gameAnalyticsPrefab);

            // Removes the "(Clone)" suffix that Instantiate appends, so the object keeps the
            // prefab's name.
            newGameAnalytics.name = gameAnalyticsPrefab.name;

            mGameAnalytics = newGameAnalytics.GetComponent<GameAnalytics>();
        }
    }

    public static void RecordResource(FlowType iFlowType, Resource iResource, int iValue, string iTriggerGroup, string iTriggerId)
    {
        GameAnalytics.NewResourceEvent((GAResourceFlowType)iFlowType, iResource.ToString(), iValue, iTriggerGroup, iTriggerId);
    }

    public static void RecordSessionEnd(SessionStats iSessionStats)
    {
        // Coins and gems are sent on every session end, even when the amount is zero.
        RecordResource(FlowType.Source, Resource.Coins, iSessionStats.coins, "Run Session", "Session End");
        RecordResource(FlowType.Source, Resource.Gems, iSessionStats.gems, "Run Session", "Session End");

        // Extra resources are recorded only when the list exists; a null list adds no events.
        if (iSessionStats.resources != null)
        {
            foreach (CastleManager.PriceConstructor priceConstructor in iSessionStats.resources)
            {
                RecordResource(FlowType.Source, priceConstructor.resourceType, priceConstructor.value, "Run Session", "Session End");
            }
        }
    }

    public static void RecordResources(FlowType iFlowType, List<CastleManager.PriceConstructor> iResources, string iTriggerGroup, string iTriggerId)
    {
        // A null list records nothing rather than throwing.
        if (iResources == null) return;

        foreach (CastleManager.PriceConstructor priceConstructor in iResources)
        {
            RecordResource(iFlowType, priceConstructor.resourceType, priceConstructor.value, iTriggerGroup, iTriggerId);
        }
    }
}
