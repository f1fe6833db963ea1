/*
 * Sends the menu and battle clips from the serialized AudioClips settings to the MusicManager
 * singleton. Menu music starts as soon as this component starts.
 */
using UnityEngine;

/// <summary>
/// Unified access to the game audio resources.
/// </summary>
public class GameAudio : SingletonComponent<GameAudio> {

    // ********************************** FIELDS *********************************

    [SerializeField]
    private Balance.AudioClips audioClips;

    private bool firstProfileUpdate = true;

    // ******************************* PROPERTIES *******************************

    private Balance.AudioClips audioSettings { get { return audioClips; } }

    // ***************************** METHODS *****************************

    protected override void AwakeSingleton()
    {
    }

    void Start()
    {
        // The startup call passes 0 for both trailing arguments, whereas PlayMenuMusic passes 1
        // and the configured start position, so the two calls are not the same.
        SingletonComponent<MusicManager>.Instance.PlayMusic(audioSettings.menuMusic, 0f, 0f);
    }

    /// <summary>
    /// Starts the menu music 
    /// </summary>
    public void PlayMenuMusic()
    {
        SingletonComponent<MusicManager>
            .Instance
            .PlayMusic(
                audioSettings.menuMusic, 
                1f,
                audioSettings.menuMusicStartPosition);
    }

    /// <summary>
    /// Same call as PlayMenuMusic, with the battle clip and its own start position.
    /// </summary>
    public void PlayBattleMusic()
    {
        SingletonComponent<MusicManager>
            .Instance
            .PlayMusic(
                audioSettings.battleMusic, 
                1f,
                audioSettings.battleMusicStartPosition);
    }
}
