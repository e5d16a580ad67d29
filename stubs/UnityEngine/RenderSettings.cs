// Stand-in for the Unity engine: RenderSettings, the scene's fog values (kept, not drawn).
namespace UnityEngine
{
    public static class RenderSettings
    {
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);

        /// <summary>Where linear fog begins, in world units from the camera.</summary>
        public static float fogStartDistance { get; set; }

        /// <summary>Where linear fog is full, in world units from the camera.</summary>
        public static float fogEndDistance { get; set; } = 300f;
    }
}
