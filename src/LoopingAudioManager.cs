using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the scene's loops, each on its own looping AudioSource, and fades them in and out by name.
/// </summary>
public class LoopingAudioManager : MonoBehaviour
{
    public LoopingSoundGroup[] loopingSoundGroups;

    public static LoopingAudioManager Singleton;

    private class Loop
    {
        public LoopingSound sound;
        public AudioSource source;
        // The fade's level and where it is going, before the loop's volume and its setting.
        public float level;
        public float target;
        public float speed;
    }

    private List<Loop> loops;

    private void Awake()
    {
        Singleton = this;
        loops = new List<Loop>();
        foreach (LoopingSoundGroup group in loopingSoundGroups)
        {
            foreach (LoopingSound sound in group.sounds)
            {
                Loop loop = new Loop();
                loop.sound = sound;
                loop.source = gameObject.AddComponent<AudioSource>();
                loop.source.clip = sound.clip;
                loop.source.loop = true;
                loop.source.volume = 0f;
                loops.Add(loop);
            }
        }
    }

    /// <summary>
    /// Starts the loop if it is silent and fades it to volume over fadeIn seconds; a fade time of zero
    /// or less sets it at once.
    /// </summary>
    public void EnableLoop(string name, float fadeIn, float volume = 1f)
    {
        Loop loop = FindLoop(name);
        if (loop == null)
        {
            return;
        }
        if (!loop.source.isPlaying)
        {
            loop.level = 0f;
            loop.source.volume = 0f;
            loop.source.Play();
        }
        StartFade(loop, volume, fadeIn);
    }

    /// <summary>
    /// Fades the loop out over fadeOut seconds and stops it; a fade time of zero or less stops it at
    /// once.
    /// </summary>
    public void DisableLoop(string name, float fadeOut)
    {
        Loop loop = FindLoop(name);
        if (loop == null)
        {
            return;
        }
        StartFade(loop, 0f, fadeOut);
    }

    private void Update()
    {
        foreach (Loop loop in loops)
        {
            if (loop.source.isPlaying)
            {
                loop.level = Mathf.MoveTowards(loop.level, loop.target, loop.speed * Time.deltaTime);
                ApplyVolume(loop);
            }
        }
    }

    // A new fade starts from the current level, so a fade in progress turns around where it is; a call
    // repeating the fade under way (callers that ask every frame) keeps its pace.
    private void StartFade(Loop loop, float target, float fadeTime)
    {
        if (fadeTime > 0f && target == loop.target)
        {
            return;
        }
        loop.target = target;
        if (fadeTime <= 0f)
        {
            loop.level = target;
            ApplyVolume(loop);
        }
        else
        {
            loop.speed = Mathf.Abs(target - loop.level) / fadeTime;
        }
    }

    private void ApplyVolume(Loop loop)
    {
        float setting = loop.sound.category == LoopCategory.LOOP_MUSIC ? SaveManager.musicVolume : SaveManager.soundVolume;
        loop.source.volume = loop.level * loop.sound.volume * setting;
        if (loop.level <= 0f && loop.target <= 0f)
        {
            loop.source.Stop();
        }
    }

    private Loop FindLoop(string name)
    {
        foreach (Loop loop in loops)
        {
            if (loop.sound.name == name)
            {
                return loop;
            }
        }
        Debug.LogWarning("LoopingAudioManager: no loop named " + name);
        return null;
    }
}
