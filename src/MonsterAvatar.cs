using UnityEngine;

/// <summary>
/// The runner's monster form. lerp (0 to 1) goes to its material, which MonsterComponent raises
/// and pulses as monster mode runs out.
/// </summary>
public class MonsterAvatar : CharacterAvatar
{
    private const string LerpProperty = "_Lerp";

    private float mLerp;

    public MonsterAvatar(CharacterData iData, GameObject iGameObject, Material iMaterial)
        : base(iData, iGameObject, iMaterial)
    {
    }

    public float lerp
    {
        get { return mLerp; }
        set
        {
            if (mLerp == value)
            {
                return;
            }
            mLerp = value;
            if (mMaterial != null)
            {
                mMaterial.SetFloat(LerpProperty, value);
            }
        }
    }
}
