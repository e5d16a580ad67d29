/*
 * Gives a pick-up a glowing plane that fades and grows with one 0–1 value. InitializeGlowObject
 * builds and tints the plane as a child, and rewardGlow then drives its shader alpha and its
 * scale. Spawning and releasing reset that value to zero, and they show or hide the renderer.
 */
using System;
using UnityEngine;

public abstract class Boost : PickUp
{
    protected GameObject    mRewardGlow;
    private MeshRenderer    mRewardGlowRenderer;

    /// <summary>
    /// Starts at 0.01 rather than 0, so the rewardGlow = 0 in InitializeGlowObject differs from the
    /// stored value and really writes the material and scale.
    /// </summary>
    private float           mRewardGlowTransparency = 0.01f;

    protected float   rewardGlow
    { 
        get { return mRewardGlowTransparency; }
        set
        { 
            float transparency = Mathf.Clamp01(value);
            // Equal values and a missing renderer both return early, so before
            // InitializeGlowObject runs the stored value stays at its starting value.
            if(mRewardGlowTransparency == transparency)
            {
                return;
            }

            if(mRewardGlowRenderer == null)
            {
                return;
            }
            
            mRewardGlowTransparency = transparency;
          
            // Example with the default 0.6 cap: a value of 0.5 gives alpha 0.3 and a scale of 0.4,
            // halfway between 0.3 and 0.5.
            mRewardGlowRenderer.material.SetFloat("_Alpha", transparency * glowMaxAlpha);
            mRewardGlow.transform.localScale = Vector3.one * Mathf.Lerp(0.3f, 0.5f, transparency);
        }
    } 

    protected virtual float glowMaxAlpha
    { 
        get { return 0.6f; }
    }

    public override void UpdatePickUp(float iDeltaTime)
    {
        base.UpdatePickUp(iDeltaTime);
    }

    protected void  InitializeGlowObject(Color iColor)
    {
        mRewardGlow = ResourceUtils.AssemblePlaneGOFromTexture("Environment/FX/Textures/Twirl Texture",
                                                                                ResourceUtils.MaterialType.GuiColorAlpha, "Reward Glow");

        mRewardGlow.transform.parent = transform;
        mRewardGlow.transform.localPosition = new Vector3(0.03f, 0f, 0f);
        mRewardGlowRenderer = mRewardGlow.GetComponent<MeshRenderer>();
        mRewardGlowRenderer.material.SetColor("_Color", iColor);
        
        rewardGlow = 0f;
    }

    #region PICK UP OBJECT

    public override void    OnSpawn(Vector3 iInitialPosition, Vector3 iSpawnPosition, float iSpinAngle,
                                        bool iAnimateToTargetPosition = false, bool iTryAnimateAsVapor = false)
    {
        base.OnSpawn(iInitialPosition, iSpawnPosition, iSpinAngle, iAnimateToTargetPosition, iTryAnimateAsVapor);
        rewardGlow = 0f;

        if(mRewardGlowRenderer != null)
        {
            mRewardGlowRenderer.enabled = true;
        }
    }

    public override void OnRelease()
    {
        base.OnRelease();
        rewardGlow = 0f;

        if(mRewardGlowRenderer != null)
        {
            mRewardGlowRenderer.enabled = false;
        }
    }

    #endregion //PICK UP OBJECT
}
