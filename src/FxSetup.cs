/*
 * Serializable effect offsets that Unity stores inside each CharacterData asset.
 */
using System;
using UnityEngine;

[Serializable]
public class FxSetup
{
	public float positionOffset = 1;
	public Vector3 shieldRotationModifier;
}
