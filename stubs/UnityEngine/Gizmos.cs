// Stand-in for the Unity engine: Gizmos, editor-only debug drawing (nothing is drawn here).
namespace UnityEngine
{
    public static class Gizmos
    {
        /// <summary>The matrix later gizmos are drawn with.</summary>
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static Color color { get; set; } = Color.white;

        /// <summary>Draws nothing: gizmos appear only in Unity's editor.</summary>
        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }
    }
}
