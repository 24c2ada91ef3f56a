/*
 * Loads the five volumes from PlayerPrefs once in Awake, defaulting to 1, and afterwards serves
 * and changes only its in-memory copies. The Set methods never touch PlayerPrefs, so the GetSaved
 * methods keep returning the last saved values until SaveAudioSettings writes all five and flushes
 * them. Instance points at whichever AudioManager woke last.
 */
using UnityEngine;

/// <summary>
/// Keeps the five volumes (0..1). The live ones change at once; PlayerPrefs holds the saved ones.
/// </summary>
public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance { get; private set; }

    const string MasterKey = "MasterVolume";
    const string SFXKey = "SFXVolume";
    const string UIKey = "UIVolume";
    const string BackgroundKey = "BackgroundVolume";
    const string MusicKey = "MusicVolume";

    private float master, sfx, ui, background, music;

    public float MasterVolume => master;
    public float SFXVolume => sfx;

    private void Awake()
    {
        // Each Awake overwrites Instance, so with two AudioManagers in a scene the later one wins.
        Instance = this;

        // Unsaved volumes start at 1.
        master     = GetSavedMasterVolume();
        sfx        = GetSavedSFXVolume();
        ui         = GetSavedUIVolume();
        background = GetSavedBackgroundVolume();
        music      = GetSavedMusicVolume();
    }

    public float GetSavedMasterVolume()     => PlayerPrefs.GetFloat(MasterKey, 1f);
    public float GetSavedSFXVolume()        => PlayerPrefs.GetFloat(SFXKey, 1f);
    public float GetSavedUIVolume()         => PlayerPrefs.GetFloat(UIKey, 1f);
    public float GetSavedBackgroundVolume() => PlayerPrefs.GetFloat(BackgroundKey, 1f);
    public float GetSavedMusicVolume()      => PlayerPrefs.GetFloat(MusicKey, 1f);

    /// <summary>
    /// Stored as given, with no clamp, so a value outside 0..1 is kept and later saved as is.
    /// </summary>
    public void SetMasterVolume(float value)     => master = value;
    public void SetSFXVolume(float value)        => sfx = value;
    public void SetUIVolume(float value)         => ui = value;
    public void SetBackgroundVolume(float value) => background = value;
    public void SetMusicVolume(float value)      => music = value;

    public void SaveAudioSettings()
    {
        PlayerPrefs.SetFloat(MasterKey, master);
        PlayerPrefs.SetFloat(SFXKey, sfx);
        PlayerPrefs.SetFloat(UIKey, ui);
        PlayerPrefs.SetFloat(BackgroundKey, background);
        PlayerPrefs.SetFloat(MusicKey, music);
        // Writes the preferences to disk now rather than when the application quits.
        PlayerPrefs.Save();
    }
}
