// Stand-in for the Unity engine: GUI, immediate-mode controls (recorded for the host, clicked by the host).
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    /// <summary>
    /// Coordinates are IMGUI's: screen pixels, y down from the top. Each frame's controls are
    /// recorded in drawing order; a Button returns true when the host's click of the frame falls
    /// inside it, and only the first such button gets the click.
    /// </summary>
    public class GUI
    {
        private static readonly GUISkin sSkin = new GUISkin();
        private static readonly Regex sRichTextTags = new Regex("</?(b|i|size|color|material|quad)(=[^>]*)?>");
        private static readonly Queue<Vector2> sPendingClicks = new Queue<Vector2>();
        private static Vector2? sClick;
        internal static readonly List<Host.GuiElement> sElements = new List<Host.GuiElement>();

        public static GUISkin skin
        {
            get { return sSkin; }
        }

        public static void Label(Rect position, string text)
        {
            Label(position, text, sSkin.label);
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            Record("label", position, text, style);
        }

        public static void Box(Rect position, string text)
        {
            Record("box", position, text, sSkin.box);
        }

        public static bool Button(Rect position, string text)
        {
            Record("button", position, text, sSkin.button);
            if (sClick.HasValue && position.Contains(sClick.Value))
            {
                sClick = null;
                return true;
            }
            return false;
        }

        /// <summary>Starts a frame's OnGUI pass: clears the record and takes the host's next click.</summary>
        internal static void BeginFrame()
        {
            sElements.Clear();
            sClick = sPendingClicks.Count > 0 ? sPendingClicks.Dequeue() : (Vector2?)null;
        }

        internal static void QueueClick(float x, float y)
        {
            sPendingClicks.Enqueue(new Vector2(x, y));
        }

        private static void Record(string iKind, Rect iPosition, string iText, GUIStyle iStyle)
        {
            string shown = iText ?? string.Empty;
            if (iStyle != null && iStyle.mRichText)
            {
                shown = sRichTextTags.Replace(shown, string.Empty);
            }
            sElements.Add(new Host.GuiElement(iKind, shown, iPosition));
        }
    }
}
