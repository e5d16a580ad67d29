/*
 * ScriptableObject for an environment tile set, holding fog settings, a distance before the set
 * can be generated, and Resources paths built from setName; MenuSetData adds placement values for
 * the Player and Catch characters.
 */
using UnityEngine;
using System;

public class SetData : ScriptableObject
{
	public string setName;
	public Color fogColor;
	public float fogStart;
	public float fogEnd;
	public int generationAvailableAfterDistance = 0;
	
	public string setLocation { get { return "Environment/Tile Sets/" + setName; } }
	/// <summary>
	/// For setName "Forest" this gives "Environment/Tile Sets/Forest/Tiles Prefabs".
	/// </summary>
	public string tilesLocation { get { return setLocation + "/Tiles Prefabs"; } }
	public string textureLocation { get { return setLocation + "/Textures"; } }
}

public class MenuSetData : SetData
{
	public Vector3 PlayerCharacterLocation;
	public float PlayerCharacterRotation;
	public Vector3 CatchCharacterLocation;
	public float CatchCharacterRotation;
	public float CatchCharacterScale = 1;
}
