// Stand-in for the Unity engine: ScriptableObject, a data asset (.asset JSON files) of a game class.
namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        /// <summary>Instantiate's copy: a new instance of the same class with the serialized fields copied deep.</summary>
        internal override Object CloneAsset()
        {
            Object lCopy = (Object)Serialization.CreateInstance(GetType());
            Serialization.CopyFields(this, lCopy, null, 0);
            Serialization.FillNulls(lCopy, 0);
            return lCopy;
        }
    }
}
