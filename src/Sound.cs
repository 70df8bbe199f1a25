/*
 * Serializable per-sound settings: a name, candidate clips, and volume, pitch and pitch-variation
 * values with Inspector ranges.
 */
using UnityEngine;
using System;
[Serializable]
public class Sound 
{
    public string name;
    [Header("General")]
    public AudioClip[] clips;

    [Range(0f, 1f)]
    public float volume;
    [Range(0.1f, 3f)]
    public float pitch;
    [Range(0f, 0.4f)]
    public float pitch_variation;

    

}
