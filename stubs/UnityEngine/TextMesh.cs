// Stand-in for the Unity engine: TextMesh (3D text), TextAnchor and TextAlignment; text size from fixed glyph metrics.
using System;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public enum TextAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2
    }

    /// <summary>
    /// Text drawn by the MeshRenderer beside it. No glyphs are rasterised: each character advances
    /// a fixed share of the em, the first line is one em high and each further line adds an em
    /// times lineSpacing; the em is fontSize (the font's default size when 0) times characterSize
    /// over 10 local units. So code that measures renderer.bounds gets a size that grows with the
    /// text. Rich-text tags are not counted.
    /// </summary>
    [RequireComponent(typeof(MeshRenderer))]
    public sealed class TextMesh : Component
    {
        /// <summary>Size used when fontSize is 0 (Unity's default import size of a font).</summary>
        private const int DefaultFontSize = 16;

        /// <summary>Horizontal advance of every glyph, as a fraction of the em.</summary>
        private const float GlyphAdvance = 0.6f;

        /// <summary>Font pixels per local unit at characterSize 1.</summary>
        private const float PixelsPerUnit = 10f;

        private static readonly Regex RichTextTag = new Regex("</?(b|i|color|size|material|quad)(=[^>]*)?>");

        [JsonProperty("fontSize")] private int mFontSize;
        [JsonProperty("characterSize")] private float mCharacterSize = 1f;

        [JsonProperty]
        public string text { get; set; } = "";

        [JsonProperty]
        public Font font { get; set; }

        [JsonProperty]
        public TextAnchor anchor { get; set; } = TextAnchor.UpperLeft;

        [JsonProperty]
        public TextAlignment alignment { get; set; } = TextAlignment.Left;

        [JsonProperty]
        public Color color { get; set; } = Color.white;

        [JsonProperty]
        public float lineSpacing { get; set; } = 1f;

        /// <summary>The box the text covers in the object's own space, placed by anchor (z = 0).</summary>
        internal Bounds LocalBounds()
        {
            float lEm = (mFontSize > 0 ? mFontSize : DefaultFontSize) * mCharacterSize / PixelsPerUnit;
            string[] lLines = RichTextTag.Replace(text ?? "", "").Split('\n');
            int lLongest = 0;
            foreach (string lLine in lLines)
            {
                lLongest = Math.Max(lLongest, lLine.TrimEnd('\r').Length);
            }
            float lWidth = lLongest * lEm * GlyphAdvance;
            float lHeight = lLongest == 0 && lLines.Length == 1 ? 0f : lEm + (lLines.Length - 1) * lEm * lineSpacing;

            int lColumn = (int)anchor % 3;
            int lRow = (int)anchor / 3;
            float lLeft = lColumn == 0 ? 0f : lColumn == 1 ? -lWidth * 0.5f : -lWidth;
            float lTop = lRow == 0 ? 0f : lRow == 1 ? lHeight * 0.5f : lHeight;
            return new Bounds(new Vector3(lLeft + lWidth * 0.5f, lTop - lHeight * 0.5f, 0f), new Vector3(lWidth, lHeight, 0f));
        }

        internal override void CopyFrom(Component iSource)
        {
            base.CopyFrom(iSource);
            TextMesh lSource = (TextMesh)iSource;
            mFontSize = lSource.mFontSize;
            mCharacterSize = lSource.mCharacterSize;
            text = lSource.text;
            font = lSource.font;
            anchor = lSource.anchor;
            alignment = lSource.alignment;
            color = lSource.color;
            lineSpacing = lSource.lineSpacing;
        }
    }
}
