/*
 * Builds small game scenes and checks what the game's sound code does to the AudioSource objects
 * it leaves in them. The sound volume, pitch and music settings are set on SaveManager, and the
 * tests then check four things: one-shot sounds played through AudioManager, warnings for names
 * that do not exist, looping tracks started by ComputerLoggedIn, and the music layers heard as the
 * map, room, zoom and scene change. Each test builds a Scene, calls Play, moves time forward with
 * Scene.Frames or Engine.Run, and then reads volume, pitch and isPlaying.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class AudioTests
{
    /// <summary>
    /// Returns every AudioSource in the scene, whether or not it is playing; Source takes the first
    /// one whose clip has the given name, and First throws if there is none.
    /// </summary>
    static AudioSource[] Sources() => UnityEngine.Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None);
    static AudioSource Source(string clip) => Sources().First(s => s.clip != null && s.clip.name == clip);

    [Fact]
    public void PlayPicksAClipAtItsVolumeAndPitchScaledByTheSoundSetting()
    {
        var scene = new Scene();
        scene.Audio(new[] { "Hit" });
        scene.Play();
        var sound = AudioManager.Singleton.soundGroups[0].sounds[0];
        sound.clips = new[] { Scene.Clip("a"), Scene.Clip("b") };
        sound.volume = 0.5f;
        sound.pitch_variation = 0.1f;
        SaveManager.soundVolume = 0.5f;
        AudioManager.Singleton.Play("Hit", Vector3.zero, 0.8f, 2f);
        AudioManager.Singleton.Play("Hit", Vector3.one);
        Scene.Frames();
        var s = Sources().Where(x => x.isPlaying).ToArray();
        Assert.Equal(2, s.Length);
        Assert.Contains(s[0].clip, sound.clips);
        // A sound volume of 0.5, times the 0.5 setting, times the 0.8 passed in, gives 0.2; a
        // pitch of 2 with 0.1 variation has to land between 1.8 and 2.2.
        Assert.Equal(0.2f, s[0].volume, 4);
        Assert.InRange(s[0].pitch, 1.8f, 2.2f);
        // Without the extra arguments the volume is the sound's 0.5 times the 0.5 setting, which
        // is 0.25.
        Assert.Equal(0.25f, s[1].volume, 4);
    }

    [Fact]
    public void UnknownNamesWarnAndPlayNothing()
    {
        var scene = new Scene();
        scene.Audio(new[] { "Hit" }, ("Wind", LoopCategory.LOOP_AMBIENCE));
        scene.Play();
        var log = new StringWriter();
        var stdout = Console.Out;
        // Debug.LogWarning writes to Console, so this redirect collects both warnings; the old
        // writer is put back before any frames run.
        Console.SetOut(log);
        AudioManager.Singleton.Play("Nope");
        LoopingAudioManager.Singleton.EnableLoop("Nope", 1f);
        Console.SetOut(stdout);
        Scene.Frames();
        // Splitting on Warning and subtracting one counts the warnings, and there is one for each
        // unknown name.
        Assert.Equal(2, log.ToString().Split("Warning").Length - 1);
        Assert.DoesNotContain(Sources(), s => s.isPlaying);
    }

    [Fact]
    public void LoopsFadeInFollowTheirSettingTurnAroundAndFadeOut()
    {
        var scene = new Scene();
        scene.Audio(new string[0], ("Pad", LoopCategory.LOOP_MUSIC), ("Hum", LoopCategory.LOOP_AMBIENCE));
        var loggedIn = scene.Add<ComputerLoggedIn>();
        loggedIn.audioLoopsToPlay = new[] { new ComputerLoggedIn.AudioLoop { loopName = "Pad", fadeInTime = 1, fadeOutTime = 1 }, new ComputerLoggedIn.AudioLoop { loopName = "Hum" } };
        SaveManager.musicVolume = 0.5f;
        SaveManager.soundVolume = 0.25f;
        scene.Play();
        AudioSource pad = Source("Pad"), hum = Source("Hum");
        // The ambience loop takes the 0.25 sound setting at once, with no fade.
        Assert.Equal(0.25f, hum.volume);
        Engine.Run(0.5f);
        // Halfway through its one-second fade-in, the music loop is at half of the 0.5 music
        // setting; after 1.1 seconds it reaches 0.5, and it follows the setting when that is
        // raised to 1.
        Assert.Equal(0.25f, pad.volume, 2);
        Engine.Run(0.6f);
        Assert.Equal(0.5f, pad.volume, 2);
        SaveManager.musicVolume = 1f;
        Scene.Frames();
        Assert.Equal(1f, pad.volume, 2);

        loggedIn.gameObject.SetActive(false);
        // Turning the object off stops the ambience at once, but the music fades: it drops from 1
        // to 0.5 in 0.5 seconds, climbs to 0.75 after being turned back on, and stops after a full
        // fade-out.
        Assert.False(hum.isPlaying);
        Engine.Run(0.5f);
        Assert.Equal(0.5f, pad.volume, 2);
        loggedIn.gameObject.SetActive(true);
        Engine.Run(0.5f);
        Assert.Equal(0.75f, pad.volume, 2);
        loggedIn.gameObject.SetActive(false);
        Engine.Run(1.1f);
        Assert.False(pad.isPlaying);
    }

    static void Heard(params int[] layers)
    {
        // Passes only when Music0 to Music8 are each playing exactly when their number is listed.
        for (int i = 0; i < 9; i++)
            Assert.True(Scene.LoopPlaying("Music" + i) == layers.Contains(i), "Music" + i);
    }

    [Fact]
    public void MusicManagerSwitchesLayersByMapRoomZoomAndScene()
    {
        var scene = new Scene();
        var room = scene.Room("Room0");
        room.GetComponent<RoomConfiguration>().musicProfile.layers = new[] { false, false, true, false, false, false, false, false, true };
        var w = scene.GameScene(room);
        SceneManager.LoadScene("GameScene");
        scene.Play();
        Scene.Frames(2);
        // Layer 0 plays at the start, then the room's layers 2 and 8 after travelling there by the
        // map; layer 1 plays while zoomed and in CreditScene, and layer 0 again once the map is
        // toggled back in GameScene.
        Heard(0);

        w.menu.Button_MenuMap();
        UnityEngine.Object.FindFirstObjectByType<MapNode>().TraverseToRoom();
        Scene.CloseShutter();
        Engine.Run(4.1f);
        Heard(2, 8);

        w.cameraMovement.EnableZoomedMode(1f, Vector3.zero, null);
        Engine.Run(0.1f);
        Heard(1);
        w.cameraMovement.DisableZoomedMode();
        Engine.Run(4.1f);
        Heard(2, 8);

        SceneManager.LoadScene("CreditScene");
        Engine.Run(0.1f);
        Heard(1);
        SceneManager.LoadScene("GameScene");
        w.map.ToggleMap();
        Engine.Run(1.1f);
        Heard(0);
    }
}
