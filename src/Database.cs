using UnityEngine;

/// <summary>
/// Provides data holder for all main assets
/// </summary>
public static class Database
{
	public static bool Initialize() {
		// Always true; nothing sets it to false.
		bool isValid = true;

		// Order matters where later databases depend on earlier ones; each Initialize loads from
		// Resources at call time.
		Database.Characters.Initialize();
		Database.Sound.Initialize();
		Database.Tiles.Initialize(false);

		return isValid;
	}

	/// <summary>
	/// Database with soundclips
	/// </summary>
	public static readonly SoundDatabase Sound = new SoundDatabase();

	/// <summary>
	/// Database with all tile prefabs
	/// </summary>
	public static readonly TileDatabase Tiles = new TileDatabase();

	/// <summary>
	/// Database with all character data
	/// </summary>
	public static readonly CharacterDatabase Characters = new CharacterDatabase();
}
