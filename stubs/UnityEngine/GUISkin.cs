// Stand-in for the Unity engine: GUISkin, the styles IMGUI controls use by default.
namespace UnityEngine
{
    public sealed class GUISkin : ScriptableObject
    {
        /// <summary>The built-in skin: box text top-centred, button text centred, both with rich text.</summary>
        internal GUISkin()
        {
            box = new GUIStyle { alignment = TextAnchor.UpperCenter, mRichText = true };
            button = new GUIStyle { alignment = TextAnchor.MiddleCenter, mRichText = true };
            label = new GUIStyle { alignment = TextAnchor.UpperLeft, mRichText = true };
        }

        public GUIStyle box { get; set; }

        public GUIStyle button { get; set; }

        internal GUIStyle label { get; set; }
    }
}
