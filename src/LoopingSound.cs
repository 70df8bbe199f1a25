using UnityEngine;
using System;

/// <summary>
/// One loop: its clip, its own volume and the category whose volume setting it follows.
/// </summary>
[Serializable]
public class LoopingSound
{
    public string name;
    public AudioClip clip;

    [Range(0f, 1f)]
    public float volume;
    public LoopCategory category;
}
