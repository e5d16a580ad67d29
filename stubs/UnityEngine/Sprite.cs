// Stand-in for the Unity engine: Sprite, a texture shown as a quad (its mesh data).
namespace UnityEngine
{
    /// <summary>
    /// A sprite of the whole texture at 100 pixels per unit, pivot in the centre: a quad of
    /// width/100 by height/100 units in the XY plane, two triangles.
    /// </summary>
    public sealed class Sprite : Object
    {
        private const float PixelsPerUnit = 100f;

        private readonly Vector2[] mVertices;
        private readonly Vector2[] mUv;
        private readonly ushort[] mTriangles = { 0, 1, 2, 2, 3, 0 };

        internal Sprite(Texture2D iTexture)
        {
            name = iTexture.name;
            float lHalfWidth = iTexture.width / PixelsPerUnit * 0.5f;
            float lHalfHeight = iTexture.height / PixelsPerUnit * 0.5f;
            mVertices = new[]
            {
                new Vector2(-lHalfWidth, -lHalfHeight),
                new Vector2(-lHalfWidth, lHalfHeight),
                new Vector2(lHalfWidth, lHalfHeight),
                new Vector2(lHalfWidth, -lHalfHeight)
            };
            mUv = new[] { new Vector2(0f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(1f, 0f) };
        }

        public Vector2[] vertices
        {
            get { return (Vector2[])mVertices.Clone(); }
        }

        public ushort[] triangles
        {
            get { return (ushort[])mTriangles.Clone(); }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])mUv.Clone(); }
        }
    }
}
