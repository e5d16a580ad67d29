/*
 * Two toggle buttons for sound effects and music sit under a root on layer 5. Each button shows
 * texture index 0 for off and 1 for on, chosen by state setters that do nothing when the state is
 * unchanged. UpdateState copies the profile's audio options into those states. Raycast tests the
 * sound button first, then the music button, flips the matching option in the profile, refreshes
 * the states and reports whether a button was hit. Both methods do nothing when the profile or its
 * audioOptions is null.
 */
using UnityEngine;

/// <summary>
/// Sound and music toggle buttons.
/// </summary>
public class GuiSoundButtons
{
    private enum ButtonState
    {
        /// <summary>
        /// None is the default and differs from Off and On, so the first state from the profile
        /// counts as a change and sets the texture.
        /// </summary>
        None,
        Off,
        On,
    }

    /// <summary>
    /// Unity's built-in UI layer index.
    /// </summary>
    private const int Layer = 5;
    private const float ButtonSize = 0.125f;

    private GameObject mRoot;
    
    private GuiButton mSoundSwitchButton;
    private GuiButton mMusicSwitchButton;
    
    private Texture2D[]       mSoundStateTextures;
    private Texture2D[]       mMusicStateTextures;
    
    
    private ButtonState       mSoundState;
    private ButtonState       mMusicState;

    /// <summary>
    /// Starts true to match the freshly created root, which is active.
    /// </summary>
    private bool mEnabled = true;

    public bool enabled
    {
        get { return mEnabled; }
        set
        {
            if (mEnabled == value)
            {
                return;
            }

            mEnabled = value;
            // Deactivating the root hides both buttons beneath it.
            mRoot.SetActive(value);
        }
    }

    public Bounds bounds
    {
        // Only the sound button's bounds are reported; the music button is not included.
        get { return mSoundSwitchButton.bounds; }
    }

    public Vector3 soundButtonPosition
    {
        get { return mSoundSwitchButton.position; }
        set { mSoundSwitchButton.position = value; }
    }
    
    public Vector3 musicButtonPosition
    {
        get { return mMusicSwitchButton.position; }
        set { mMusicSwitchButton.position = value; }
    }

    private ButtonState soundState
    {
        get { return mSoundState; }
        set
        {
            if (mSoundState == value)
            {
                return;
            }
            
            mSoundState = value;

            // Any value other than On, including None, shows the off texture at index 0.
            if (value == ButtonState.On)
            {
                mSoundSwitchButton.texture = mSoundStateTextures[1];
            }
            else
            {
                mSoundSwitchButton.texture = mSoundStateTextures[0];
            }
        }
    }

    private ButtonState musicState
    {
        get { return mMusicState; }
        set
        {
            if (mMusicState == value)
            {
                return;
            }
            
            mMusicState = value;

            if (value == ButtonState.On)
            {
                mMusicSwitchButton.texture = mMusicStateTextures[1];
            }
            else
            {
                mMusicSwitchButton.texture = mMusicStateTextures[0];
            }
        }
    }

    public GuiSoundButtons(GameObject iRoot)
    {
        mRoot = CreateRoot(iRoot);
        mSoundStateTextures = LoadSoundTextures();
        mMusicStateTextures = LoadMusicTextures();
        
        mSoundSwitchButton = new GuiButton(mRoot.gameObject, null)
        {
            texture = mSoundStateTextures[0],
            size = ButtonSize,
            layer = Layer
        };

        mSoundSwitchButton.ApplyTextureProportionalSize();
        
        mMusicSwitchButton = new GuiButton(mRoot.gameObject, null)
        {
            texture = mMusicStateTextures[0],
            size = ButtonSize,
            layer = Layer
        };

        mMusicSwitchButton.ApplyTextureProportionalSize();
        
        // Reflects the saved options at creation; without a profile, both buttons keep their off
        // textures and stay in None.
        UpdateState();
    }

    private void UpdateState()
    {
        if (ProfileManager.profile == null || ProfileManager.profile.audioOptions == null)
        {
            return;
        }
        
        soundState = ProfileManager.profile.audioOptions.sfxEnabled ? ButtonState.On : ButtonState.Off;
        musicState = ProfileManager.profile.audioOptions.musicEnabled ? ButtonState.On : ButtonState.Off;
    }
    
    private Texture2D[] LoadSoundTextures()
    {
        // Index 0 must be the off texture and index 1 the on texture, as the state setters expect.
        return new Texture2D[]
        {
            Resources.Load("Gui/Prorotype/Buttons/Button_Sound_Off") as Texture2D,
            Resources.Load("Gui/Prorotype/Buttons/Button_Sound_On") as Texture2D,
        };
    }
    
    private Texture2D[] LoadMusicTextures()
    {
        return new Texture2D[]
        {
            Resources.Load("Gui/Prorotype/Buttons/Button_Music_Off") as Texture2D,
            Resources.Load("Gui/Prorotype/Buttons/Button_Music_On") as Texture2D,
        };
    }

    private GameObject CreateRoot(GameObject iRoot)
    {
        // The nested transform initializer sets the parent on the new object's own transform.
        return new GameObject("Sound Buttons Root")
        {
            layer = Layer,
            transform =
            {
                parent = iRoot.transform,
            },
        };
    }
    
    public bool Raycast(Ray iRay)
    {
        if (ProfileManager.profile == null || ProfileManager.profile.audioOptions == null)
        {
            // Returns false without testing either button, so the ray is reported as not handled.
            return false;
        }
        
        // The sound button is checked first, so a ray hitting both toggles only sound effects.
        if (mSoundSwitchButton.Raycast(iRay))
        {
            // Flips the option stored on the profile itself, and UpdateState then reads the new
            // value back for the texture.
            ProfileManager.profile.audioOptions.sfxEnabled = !ProfileManager.profile.audioOptions.sfxEnabled;
            
            UpdateState();
            
            return true;
        }
        
        if (mMusicSwitchButton.Raycast(iRay))
        {
            ProfileManager.profile.audioOptions.musicEnabled = !ProfileManager.profile.audioOptions.musicEnabled;
            
            UpdateState();
            
            return true;
        }

        return false;
    }
}
