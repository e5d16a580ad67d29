// Stand-in for the Unity engine: GUIStyle and GUIStyleState, how IMGUI would draw a control (kept, not drawn).
namespace UnityEngine
{
    public class GUIStyle
    {
        /// <summary>Whether <size=..>-style markup is read as formatting (the built-in skin's styles) or shown as typed.</summary>
        internal bool mRichText;

        public GUIStyle()
        {
        }

        public TextAnchor alignment { get; set; }

        /// <summary>Font size in pixels; 0 means the font's default.</summary>
        public int fontSize { get; set; }

        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }
}
