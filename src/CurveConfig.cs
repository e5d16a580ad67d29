using UnityEngine;

/// <summary>
/// Asset holding one animation curve, so tuning curves live in Resources instead of in code.
/// </summary>
public class CurveConfig : ScriptableObject
{
    public AnimationCurve curve;

    /// <summary>
    /// The curve of the CurveConfig asset at iPath in Resources; null when there is no such asset.
    /// </summary>
    public static AnimationCurve LoadCurveConfig(string iPath)
    {
        CurveConfig lConfig = Resources.Load(iPath, typeof(CurveConfig)) as CurveConfig;
        if (lConfig == null)
        {
            return null;
        }

        return lConfig.curve;
    }
}
