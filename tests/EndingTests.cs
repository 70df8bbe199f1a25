/*
 * Exercises the game's ending paths, using Steamworks achievements and reloads of the SaveManager
 * file as evidence. The light switch loads the credit scene and saves the four key flags. The
 * credit scene animates each key slot by whether that key was collected and then returns to the
 * game scene. Destroying the ending cutscene stops its loops and records the secret ending.
 * CreditScene builds the shared credit objects under an inactive root, so none of them runs until
 * a test activates it.
 */
using Steamworks;
using UnityEngine;
using Xunit;

public class EndingTests
{
    /// <summary>
    /// This is true only when the stats call succeeds and reports the achievement as set.
    /// </summary>
    static bool Achieved(string id) => SteamUserStats.GetAchievement(id, out bool done) && done;

    /// <summary>The credit scene under its own inactive holder: four key slots, the lock and three items.</summary>
    static (GameObject root, Keys keys, Credits credits) CreditScene(Scene scene)
    {
        // The achievement is cleared first so that a Game_Complete seen later must come from this
        // run.
        SteamUserStats.ClearAchievement("Game_Complete");
        scene.Audio(new[] { "LightSwitch", "KeyJangle", "CreditsClick" }, ("Crickets", LoopCategory.LOOP_AMBIENCE));
        var root = scene.Obj("CreditScene");
        root.SetActive(false);
        var keys = scene.Add<Keys>("Keys", root);
        keys.keys = new Animator[4];
        for (int i = 0; i < 4; i++)
            keys.keys[i] = scene.Add<Animator>("Key" + i, scene.Obj("Slot" + i, root));
        // Every key slot starts hidden.
        foreach (var k in keys.keys) k.transform.parent.gameObject.SetActive(false);
        keys.largeLock = scene.Add<Animator>("Lock", root);
        // Both the initial delay and the per-key pop-in delay are half a second.
        keys.initalDelay = keys.keyPopInDelaySeconds = 0.5f;
        var credits = scene.Add<Credits>("Credits", root);
        credits.initalDurationSeconds = 1f;
        credits.creditElements = new Credits.CreditItem[3];
        for (int i = 0; i < 3; i++)
        {
            credits.creditElements[i] = new Credits.CreditItem { gameobject = scene.Obj("Item" + i, root), durationSeconds = 1f };
            credits.creditElements[i].gameobject.SetActive(false);
        }
        return (root, keys, credits);
    }

    [Fact]
    public void LightSwitchToCreditsWithAllFourKeysMarksTheGameComplete()
    {
        var scene = new Scene();
        var (root, keys, credits) = CreditScene(scene);
        var lightSwitch = scene.Add<LightSwitch>();
        scene.Play();
        // Loading before the switch gives the run a save file. Clearing keyPhone in memory and
        // reloading then shows the switch wrote it.
        SaveManager.Load(Scene.SavePath);
        SaveManager.keyGameboy = SaveManager.keyRobot = SaveManager.keyComputer = SaveManager.keyPhone = true;
        lightSwitch.SwitchLightSwitch();
        Assert.Equal("CreditScene", Engine.ActiveSceneName);
        SaveManager.keyPhone = false;
        SaveManager.Load(Scene.SavePath);
        Assert.True(SaveManager.keyPhone);

        root.SetActive(true);
        // At 3.5 s the crickets ambience must be playing, each key must have triggered Unlock
        // exactly once, and the large lock must have triggered Open.
        Engine.Run(3.5f);
        Assert.True(Scene.LoopPlaying("Crickets"));
        Assert.All(keys.keys, k => Assert.Equal(new[] { "Unlock" }, k.triggers));
        Assert.Contains("Open", keys.largeLock.triggers);
        // By 11 s the first credit shows and every key has gone on to Exit_Collected as its second
        // trigger.
        Engine.Run(7.5f);
        Assert.True(credits.creditElements[0].gameobject.activeSelf);
        Assert.All(keys.keys, k => Assert.Equal("Exit_Collected", k.triggers[1]));
        // By 12.5 s the second credit shows, Game_Complete is granted and reachedCredits survives
        // a reload; 7 s more returns to GameScene.
        Engine.Run(1.5f);
        Assert.True(credits.creditElements[1].gameobject.activeSelf);
        Assert.True(Achieved("Game_Complete"));
        SaveManager.reachedCredits = false;
        SaveManager.Load(Scene.SavePath);
        Assert.True(SaveManager.reachedCredits);
        Engine.Run(7f);
        Assert.Equal("GameScene", Engine.ActiveSceneName);
    }

    [Fact]
    public void CreditsWithFewerKeysUnlockThoseAndReturnToTheGameScene()
    {
        var scene = new Scene();
        var (root, keys, credits) = CreditScene(scene);
        SaveManager.Load(Scene.SavePath);
        // With only two keys, slot 1 must unlock and then exit collected, slot 2 must only exit,
        // and the lock must fade away instead of opening.
        SaveManager.keyGameboy = SaveManager.keyPhone = true;
        scene.Play();
        root.SetActive(true);
        Engine.Run(6f);
        Assert.Equal(new[] { "Unlock", "Exit_Collected" }, keys.keys[1].triggers);
        Assert.Equal(new[] { "Exit" }, keys.keys[2].triggers);
        Assert.Equal(new[] { "FadeAway" }, keys.largeLock.triggers);
        // At 6 s no scene has been loaded yet. Three seconds later the game scene has, the second
        // credit never showed and Game_Complete was not granted.
        Assert.Equal("", Engine.ActiveSceneName);
        Engine.Run(3f);
        Assert.Equal("GameScene", Engine.ActiveSceneName);
        Assert.False(credits.creditElements[1].gameobject.activeSelf);
        Assert.False(Achieved("Game_Complete"));
    }

    [Fact]
    public void EndingCutsceneLoopsThenSavesTheSecretEndingWhenItGoes()
    {
        var scene = new Scene();
        // The achievement is cleared first so a later Bad_Hardware must come from this run.
        SteamUserStats.ClearAchievement("Bad_Hardware");
        scene.Audio(new string[0], ("Ending_Garden", LoopCategory.LOOP_AMBIENCE), ("Ending_Fan", LoopCategory.LOOP_AMBIENCE));
        var ending = scene.Add<EndingCutscene>();
        SaveManager.Load(Scene.SavePath);
        scene.Play();
        Engine.Run(2f);
        Assert.True(Scene.LoopPlaying("Ending_Garden") && Scene.LoopPlaying("Ending_Fan"));
        // Destroying the cutscene ends it: within 0.1 s both loops must stop, Bad_Hardware must be
        // granted and secretEnding must survive a reload after being cleared in memory.
        Object.Destroy(ending.gameObject);
        Engine.Run(0.1f);
        Assert.False(Scene.LoopPlaying("Ending_Garden") || Scene.LoopPlaying("Ending_Fan"));
        Assert.True(Achieved("Bad_Hardware"));
        SaveManager.secretEnding = false;
        SaveManager.Load(Scene.SavePath);
        Assert.True(SaveManager.secretEnding);
    }
}
