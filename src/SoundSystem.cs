/*
 * Plays sound effects and looping music through audio sources on a GameObject it creates, gated by
 * the active profile's AudioOptions. Initialize stores the game manager, builds the objects and
 * subscribes to the options' Changed event; until it has run, the play methods return silently.
 * Effects go through one shared source with PlayOneShot, at the option volume times a per-call
 * scale and at a pitch that follows the game's time scale. Option changes start music during a run
 * session or stop it when music is disabled.
 */
using UnityEngine;

public static class SoundSystem {
    private const string MusicGroup = "Music";

    private static bool mInitilized;
    private static GameObject mSoundSourceGO;
    private static GameObject mMusicSourceGO;
    private static AudioListener mAudioListener;
    private static AudioSource mAudioSource;
    private static AudioSource mMusicSource;
    private static int mLastLimiterFrame = 0;
    private static int mLastLimiterCount = 0;

    /// <summary>
    /// Null when no profile is loaded, and every play method treats that as muted.
    /// </summary>
    private static AudioOptions audioOptions {
        get {
            if(ProfileManager.profile == null)
                return null;
            return ProfileManager.profile.audioOptions;
        }
    }

    private static GameManager mGameManger = null;

    public static void Initialize(GameManager iGameManager) {
        // Repeated calls are ignored until Shutdown resets the flag.
        if(mInitilized == true)
            return;

        mGameManger = iGameManager;
        InitializeSoundSource();

        SubscribeToProfile();

        mInitilized = true;
    }

    /// <summary>
    /// Subscribes event for OnChange of the profile now in use; called again when ProfileManager
    /// takes another profile.
    /// </summary>
    public static void SubscribeToProfile() {
        if(ProfileManager.profile != null) {
            ProfileManager.profile.audioOptions.Changed += OnAudioOptionsChanged;
        } else {
            Debug.LogError("SoundSystem: Unable to subscribe to audioOptions. profile is null.");
        }
    }

    public static void Shutdown() {
        if(mInitilized == false)
            return;

        // Unsubscribes only from the profile that is active now. Destroying the root object also
        // removes the music object, since it is a child of that root.
        if(ProfileManager.profile != null)
            ProfileManager.profile.audioOptions.Changed -= OnAudioOptionsChanged;

        mAudioListener = null;
        mAudioSource = null;
        GameObject.Destroy(mSoundSourceGO);

        mInitilized = false;
    }

    public static void PlayAudioClip(string iClipName, float iVolumeScale = 1f) {
        if(mInitilized == false)
            return;

        // Check Audio Options
        if(audioOptions == null || audioOptions.sfxEnabled == false || audioOptions.sfxVolume < 0.001f)
            return;

        // Get audioClip
        AudioClip audioClip = Database.Sound.GetAudioClip(iClipName);
        if(audioClip == null) {
            Debug.LogError("Unable to play AudioClip " + iClipName + " Unable to get audioclip.");
            return;
        }

        StartAudioClip(audioClip, iVolumeScale);
    }

    public static void PlayAudioClipGroup(string iGroupName, float iVolumeScale = 1f) {
        if(mInitilized == false)
            return;

        // Check Audio Options
        if(audioOptions == null || audioOptions.sfxEnabled == false || audioOptions.sfxVolume < 0.001f)
            return;

        // Get audioClip
        AudioClip audioClip = Database.Sound.GetAudioClipInGroup(iGroupName);
        if(audioClip == null) {
            Debug.LogError("Unable to play AudioClip.  Unable to get audioclip in Group (" + iGroupName + ").");
            return;
        }

        StartAudioClip(audioClip, iVolumeScale);
    }

    public static void PlayAudioClipGroup(string iGroupName, string iSubGroup, float iVolumeScale = 1f) {
        if(mInitilized == false)
            return;

        // Check Audio Options
        if(audioOptions == null || audioOptions.sfxEnabled == false || audioOptions.sfxVolume < 0.001f)
            return;

        // Get audioClip
        AudioClip audioClip = Database.Sound.GetAudioClipInGroup(iGroupName, iSubGroup);
        if(audioClip == null) {
            Debug.LogError("Unable to play AudioClip.  Unable to get audioclip in Group (" + iGroupName + ") and SubGroup (" + iSubGroup + ").");
            return;
        }
        
        StartAudioClip(audioClip, iVolumeScale);
    }

    public static void StartMusic() {
        if(mInitilized == false)
            return;

        // Check Audio Options
        if( audioOptions == null || audioOptions.musicEnabled == false || audioOptions.musicVolume < 0.001f ) {
            return;
        }

        // Get audioClip
        AudioClip audioClip = Database.Sound.GetAudioClipInGroup(MusicGroup);
        if(audioClip == null) {
            Debug.LogError("Unable to play AudioClip.  Unable to get audioclip in Group (Music).");
            return;
        }

        // Play
        mMusicSource.loop = true;
        mMusicSource.volume = 0.3f; // Right now we don't have the volume control 
        mMusicSource.clip = audioClip;
        mMusicSource.Play();
    }

    public static void StopMusic() {
        mMusicSource.Stop();
    }

    /// <summary>
    /// Runs on every option write. Music starts only when it is enabled, not already playing and
    /// the game is in RunSession, and it stops whenever music is disabled. A volume change alone
    /// does not alter playing music, whose volume is fixed in StartMusic.
    /// </summary>
    private static void OnAudioOptionsChanged() {
        // Start playing music if it hasn't been started yet
        if( 
            audioOptions.musicEnabled && mMusicSource.isPlaying == false && mGameManger.currentGameState == GameManager.GameState.RunSession ) {
            StartMusic();
        }

        // Stop playing current song
        if(audioOptions.musicEnabled == false && mMusicSource.isPlaying) {
            StopMusic();
        }
    }

    /// <summary>
    /// Pitch follows time scale up to 1, then rises slowly. A scale of 0.5 gives 0.5, a scale of 3
    /// gives Lerp(1, 2, 0.4) = 1.4, and scales of 6 and above reach 2 because Mathf.Lerp clamps its
    /// factor.
    /// </summary>
    private static void UpdatePitch() {
        float timeScale = RootGameScript.TimeScale;

        if(timeScale <= 1) {
            mAudioSource.pitch = timeScale;
        }
        else {
            mAudioSource.pitch = Mathf.Lerp(1, 2, (timeScale - 1) * 0.2f);
        }
    }

    private static void StartAudioClip(AudioClip iAudioClip, float iValume) {
        // The per-call scale multiplies the option volume and the product is clamped to 0..1, so
        // sfxVolume 0.8 with a scale of 1.5 plays at 1.0.
        float volume = Mathf.Clamp01(audioOptions.sfxVolume * iValume);

        // Pitch is refreshed just before each effect so it reflects the current time scale.
        UpdatePitch();

        mAudioSource.PlayOneShot(iAudioClip, volume);
    }

    private static void InitializeSoundSource() {
        // The listener and effect source share one root object. Music gets a child object with its
        // own source, so its loop and volume settings stay separate.
        mSoundSourceGO = new GameObject("SoundSystem");

        mAudioListener = mSoundSourceGO.AddComponent<AudioListener>();
        mAudioSource = mSoundSourceGO.AddComponent<AudioSource>();


        mMusicSourceGO = new GameObject("Music Source");
        mMusicSourceGO.transform.parent = mSoundSourceGO.transform;
        mMusicSource = mMusicSourceGO.AddComponent<AudioSource>();
    }
}
