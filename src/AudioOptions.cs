/*
 * Holds the player's music and sound-effect switches and volumes, which start as enabled and 1.0.
 * Each setter stores its value and then raises Changed with no arguments, even when the new value
 * equals the old one. Listeners such as SoundSystem therefore re-read the options on every write.
 */
using System;

public class AudioOptions {
    /// <summary>
    /// Raised whenever any of the options changes.
    /// </summary>
    public event Action Changed = null;

    private bool mMusicEnabled = true;
    public bool musicEnabled {
        get { return mMusicEnabled; }
        set {
            mMusicEnabled = value;
            if(Changed != null)
                Changed();
        }
    }

    private bool mSfxEnabled = true;
    public bool sfxEnabled {
        get { return mSfxEnabled; }
        set {
            mSfxEnabled = value;
            if(Changed != null)
                Changed();
        }
    }

    private float mMusicVolume = 1.0f;
    /// <summary>
    /// No range is enforced here. SoundSystem treats a volume under 0.001 as muted and clamps the
    /// scaled sfx volume to 0..1 when playing.
    /// </summary>
    public float musicVolume {
        get { return mMusicVolume; }
        set {
            mMusicVolume = value;
            if(Changed != null)
                Changed();
        }
    }

    private float mSfxVolume = 1.0f;
    public float sfxVolume {
        get { return mSfxVolume; }
        set {
            mSfxVolume = value;
            if(Changed != null)
                Changed();
        }
    }
}
