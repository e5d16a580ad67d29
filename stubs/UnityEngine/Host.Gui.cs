// Stand-in for the Unity engine: the host's side of IMGUI (clicks in, drawn controls out).
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Host
    {
        /// <summary>One control drawn by OnGUI: "label", "box" or "button", its text as shown, its Rect (pixels, y down).</summary>
        public readonly struct GuiElement
        {
            public GuiElement(string kind, string text, Rect rect)
            {
                this.kind = kind;
                this.text = text;
                this.rect = rect;
            }

            public string kind { get; }

            public string text { get; }

            public Rect rect { get; }
        }

        /// <summary>A mouse click at (x, y) screen pixels, y down from the top, for the next frame's OnGUI (one click a frame, in order).</summary>
        public static void Click(float x, float y)
        {
            GUI.QueueClick(x, y);
        }

        /// <summary>The controls drawn by the last frame's OnGUI pass, in drawing order.</summary>
        public static IReadOnlyList<GuiElement> guiElements
        {
            get { return GUI.sElements.AsReadOnly(); }
        }
    }
}
