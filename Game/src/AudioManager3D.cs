using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays one-shot sound effects at world positions, one clip per SfxType.
/// </summary>
public class AudioManager3D : MonoBehaviour
{
    [Serializable]
    public struct SfxClip
    {
        public SfxType type;
        public AudioClip clip;
    }

    public static AudioManager3D Instance { get; private set; }

    [SerializeField] private SfxClip[] clips = new SfxClip[0];

    private readonly Dictionary<SfxType, AudioClip> table = new();
    private AudioSource source;

    // True once the clip table is built.
    public bool Ready { get; private set; }

    private void Awake()
    {
        Instance = this;
        source = new GameObject("SFX Source").AddComponent<AudioSource>();
        foreach (var c in clips)
            if (c.clip != null) table[c.type] = c.clip;
        Ready = true;
    }

    /// <summary>
    /// A volume or pitch below 0 means 1. The volume is scaled by the master and SFX volumes. NONE, or a
    /// type with no clip, plays nothing.
    /// </summary>
    public void Play(SfxType type, Vector3 position, float volume, float pitch)
    {
        if (type == SfxType.NONE || !table.TryGetValue(type, out var clip)) return;

        var mixer = AudioManager.Instance;
        float scale = mixer != null ? mixer.MasterVolume * mixer.SFXVolume : 1f;

        source.transform.position = position;
        source.pitch = pitch < 0f ? 1f : pitch;
        source.PlayOneShot(clip, (volume < 0f ? 1f : volume) * scale);
    }
}
