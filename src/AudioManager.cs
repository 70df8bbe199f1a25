using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the scene's sound effects by name. Each play takes an AudioSource that is not playing, or
/// adds one, so sounds started close together overlap.
/// </summary>
public class AudioManager : MonoBehaviour
{
    public SoundGroup[] soundGroups;

    public static AudioManager Singleton;
    private List<AudioSource> sources = new List<AudioSource>();

    private void Awake()
    {
        Singleton = this;
    }

    public void Play(string name)
    {
        Play(name, Vector3.zero, 1f, 1f);
    }

    public void Play(string name, Vector3 position)
    {
        Play(name, position, 1f, 1f);
    }

    /// <summary>
    /// Plays one of the sound's clips at random. The sources sit on this object and play without
    /// position, so position is not used.
    /// </summary>
    public void Play(string name, Vector3 position, float volume, float pitch)
    {
        Sound sound = FindSound(name);
        if (sound == null)
        {
            Debug.LogWarning("AudioManager: no sound named " + name);
            return;
        }

        AudioSource source = GetFreeSource();
        source.clip = sound.clips[Random.Range(0, sound.clips.Length)];
        source.volume = sound.volume * volume * SaveManager.soundVolume;
        // The variation scales the pitch, so even the lowest pitch stays above zero.
        source.pitch = sound.pitch * pitch * (1f + Random.Range(-sound.pitch_variation, sound.pitch_variation));
        source.Play();
    }

    private Sound FindSound(string name)
    {
        foreach (SoundGroup group in soundGroups)
        {
            foreach (Sound sound in group.sounds)
            {
                if (sound.name == name)
                {
                    return sound;
                }
            }
        }
        return null;
    }

    private AudioSource GetFreeSource()
    {
        foreach (AudioSource source in sources)
        {
            if (!source.isPlaying)
            {
                return source;
            }
        }
        AudioSource added = gameObject.AddComponent<AudioSource>();
        sources.Add(added);
        return added;
    }
}
