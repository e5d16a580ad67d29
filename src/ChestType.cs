/*
 * Serializable enum naming three chest kinds: wood, silver and gold.
 */
using System;
using UnityEngine;

[Serializable]
public enum ChestType
{
    Wood,
    Silver,
    Gold
}
