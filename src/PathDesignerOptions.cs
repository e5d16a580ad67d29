/*
 * Holds path designer settings as an asset loaded from Resources. Its debug-only switches take
 * effect only while the mode is Debug; in any other mode the properties report false. Load returns
 * the asset or null.
 */
using UnityEngine;

[System.Serializable]
public class PathDesignerOptions : ScriptableObject
{
    #region Constants

    /// <summary>
    /// Path relative to a Resources folder, without file extension.
    /// </summary>
    private const string OptionsLocation = "Environment/PathDesignerOptions";

    #endregion

    #region Variables

    public PathDesigner.DesignerMode mMode;

    // Tileset generation management.

    public InitialTilesetType mInitialTileset;

    // For debugging purposes.

    public bool mForceIgnoreValidationErrors;
    public bool mDisableTransitions;
    public string mInitialTilesetOverride;
    public bool mEnableSequenceGenerator;
    public string[] mPredefinedSequence;

    #endregion

    #region Enums

    public enum InitialTilesetType
    {
        Release,
        Overriden,
        Random,

        /// <summary>
        /// Equals 3, the number of values declared before it.
        /// </summary>
        EnumCount
    }

    #endregion

    #region Properties

    /// <summary>
    /// Outside Debug mode validation errors are never ignored, whatever
    /// mForceIgnoreValidationErrors holds.
    /// </summary>
    public bool ignoreTilsetsValidationErrors
    {
        get 
        {
            if (mMode == PathDesigner.DesignerMode.Debug)
            {
                return mForceIgnoreValidationErrors;
            }

            return false;
        }
    }

    /// <summary>
    /// Whether to disable the cool tileset transition feature.
    /// </summary>
    public bool disableTilesetTransitions
    {
        get 
        {
            if (mMode == PathDesigner.DesignerMode.Debug)
            {
                return mDisableTransitions;
            }
            return false;
        }
    }

    /// <summary>
    /// Returns a fixed tileset name.
    /// </summary>
    public string initialTileset
    {
        get
        {
            return "ZR Forest";
        }
    }

    #endregion

    #region Static Logic

    /// <summary>
    /// Logs and returns null when nothing is found at the path. The as-cast also yields null,
    /// without a log, if the asset found is not this type.
    /// </summary>
    public static PathDesignerOptions Load()
    {
        Object lOptionsObj = Resources.Load(OptionsLocation);
        
        if (lOptionsObj == null)
        {
            Debug.LogError("PathGeneratorOptions: Unable to laod prefab at Environment/PathDesignerOptions");
            return null;
        }

        return lOptionsObj as PathDesignerOptions;
    }

    #endregion
}
