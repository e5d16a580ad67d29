/*
 * Builds a new GameObject carrying a center-anchored TextMesh and assigns it a font from
 * Resources, either the caller's or a default one. The font's material is put on the object's
 * renderer so the text draws with that font's glyphs. The caller owns the returned object and must
 * destroy it.
 */
using UnityEngine;

public static class TextMeshCreator
{
    #region Constants

    private const string DefaultFontLocation = "Gui/Font/kimberley bl";
    #endregion

    #region Logic

    /// <summary>
    /// Creates a simple text mesh. Don't forget to destroy it when you're done.
    /// </summary>
    /// <param name="iFontOverridelocation">Font location inside GUI folder in resources </param>
    public static TextMesh Create(string iFontOverridelocation = null)
    {
        GameObject lGameObject = new GameObject { name = "New TextMesh" };
        TextMesh lTextMesh = lGameObject.AddComponent<TextMesh>();

        lTextMesh.alignment = TextAlignment.Center;
        lTextMesh.anchor = TextAnchor.MiddleCenter;

        Font lFont = null;

        // A null or empty override falls back to the default font.
        if (!string.IsNullOrEmpty(iFontOverridelocation))
        {
            lFont = Resources.Load(iFontOverridelocation) as Font;
            if (lFont == null)
            {
                Debug.LogError("CreateTextMesh: Unable to Load Font at GUI/Fonts/" + iFontOverridelocation);
                // Destroys the half-built object so a failed call leaves nothing behind in the
                // scene.
                GameObject.Destroy(lGameObject);
                return null;
            }
        }
        else
        {
            lFont = Resources.Load(DefaultFontLocation) as Font;
        }

        // The renderer needs the font's own material, or the glyphs won't draw from this font.
        lGameObject.GetComponent<Renderer>().material = lFont.material;
        lTextMesh.font = lFont;

        return lTextMesh;
    }
    #endregion
}
