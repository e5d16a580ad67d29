// Stand-in for the Unity engine: Material, named shader properties (floats, colours / vectors, textures).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Properties exist once set (the material files are empty placeholders, there are no
    /// shaders); colours and vectors share one table, as in Unity. mainTexture is "_MainTex",
    /// color is "_Color".
    /// </summary>
    public class Material : Object
    {
        private readonly Dictionary<string, float> mFloats = new Dictionary<string, float>();
        private readonly Dictionary<string, Vector4> mVectors = new Dictionary<string, Vector4>();
        private readonly Dictionary<string, Texture> mTextures = new Dictionary<string, Texture>();

        private Material()
        {
        }

        internal Material(string iName)
        {
            name = iName;
        }

        /// <summary>A copy of source's name and properties.</summary>
        public Material(Material source)
        {
            name = source.name;
            mFloats = new Dictionary<string, float>(source.mFloats);
            mVectors = new Dictionary<string, Vector4>(source.mVectors);
            mTextures = new Dictionary<string, Texture>(source.mTextures);
        }

        public Texture mainTexture
        {
            // Unity takes the texture property that the shader marks as its main texture and falls
            // back to "_MainTex"; with no shaders, this stub always uses "_MainTex".
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public bool HasProperty(string name)
        {
            // Unity's HasProperty asks the material's shader. This stub has no shader, so it is
            // true only for names that were set through one of the Set methods.
            return mFloats.ContainsKey(name) || mVectors.ContainsKey(name) || mTextures.ContainsKey(name);
        }

        public void SetFloat(string name, float value)
        {
            mFloats[name] = value;
        }

        public float GetFloat(string name)
        {
            float lValue;
            return mFloats.TryGetValue(name, out lValue) ? lValue : 0f;
        }

        public void SetColor(string name, Color value)
        {
            mVectors[name] = new Vector4(value.r, value.g, value.b, value.a);
        }

        public Color GetColor(string name)
        {
            Vector4 lValue = GetVector(name);
            return new Color(lValue.x, lValue.y, lValue.z, lValue.w);
        }

        public void SetVector(string name, Vector4 value)
        {
            mVectors[name] = value;
        }

        public Vector4 GetVector(string name)
        {
            Vector4 lValue;
            return mVectors.TryGetValue(name, out lValue) ? lValue : new Vector4(0f, 0f, 0f, 0f);
        }

        public void SetTexture(string name, Texture value)
        {
            mTextures[name] = value;
        }

        public Texture GetTexture(string name)
        {
            Texture lValue;
            return mTextures.TryGetValue(name, out lValue) ? lValue : null;
        }

        internal override Object CloneAsset()
        {
            return new Material(this);
        }
    }
}
