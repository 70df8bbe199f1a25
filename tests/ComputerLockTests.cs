/*
 * Checks the computer monitor's lock levels end to end. A saved level index picks which lock
 * prefab is spawned on Enter, and a player entering a ComputerGameRoom moves the monitor camera
 * there. Keyboard taps then enter a wrong code and afterwards the right one. Solving the last
 * level wraps the saved index to zero and spawns the first lock.
 */
using UnityEngine;
using Xunit;

public class ComputerLockTests
{
    [Fact]
    public void SavedLevelSpawnsAWrongCodeBlocksAndARightOneWrapsToTheFirst()
    {
        var s = new Scene();
        s.GameScene(s.Room("Room0"));
        s.MoreAudio(new string[0], "Computer_Locked");
        var m = s.Add<ComputerMonitor>("Computer");
        m.gameplayObject = s.Obj("Gameplay", m.gameObject);
        m.worldUiButton = s.Obj("Button", m.gameObject);
        m.camera = s.Obj("MonitorCamera", m.gameplayObject).transform;
        m.levelSpawnPoint = s.Obj("Spawn", m.gameplayObject).transform;
        m.cameraSize = 1f;
        m.levels = new GameObject[2];
        // Both levels are identical prefabs whose buttons each sit under their own animated
        // holder. Every sprite renderer also gets an animator so the Shake and Unlock triggers can
        // be read back.
        for (int l = 0; l < 2; l++)
        {
            // A 2x2 lock with code 0, 3.
            var level = m.levels[l] = s.Prefab("Level" + l);
            var nav = level.AddComponent<ComputerLockNavigation>();
            level.AddComponent<Animator>();
            nav.buttons = new SpriteRenderer[4];
            for (int i = 0; i < 4; i++)
                nav.buttons[i] = s.Obj("Button", s.Add<Animator>("Holder", level).gameObject).AddComponent<SpriteRenderer>();
            nav.entryChips = new[] { s.Add<SpriteRenderer>("Chip", level), s.Add<SpriteRenderer>("Chip", level) };
            nav.lockSr = s.Add<SpriteRenderer>("Lock", level);
            foreach (var sr in level.GetComponentsInChildren<SpriteRenderer>(true)) sr.gameObject.AddComponent<Animator>();
            (nav.unlockSprite, nav.correctCode, nav.resetTime, nav.wrongColour) = (Scene.Sprite(), new[] { 0, 3 }, 1, Color.red);
        }
        // Starting at index 1, the last of two levels, means solving it must wrap the index to 0.
        SaveManager.computerLevelIndex = 1;
        s.Play();
        Scene.Frames(2);
        m.Enter();
        Scene.Frames();
        var last = m.levelSpawnPoint.GetComponentInChildren<ComputerLockNavigation>();
        Assert.Equal("Level1(Clone)", last.name);

        var room = s.Add<ComputerGameRoom>("GameRoom", last.gameObject, new Vector3(5, 3));
        var player = s.Add<BoxCollider2D>("Player", last.gameObject);
        // The player carries a disabled GameboyPlayer, and the trigger message alone must move the
        // camera to the room's (5, 3).
        player.gameObject.AddComponent<GameboyPlayer>().enabled = false;
        room.SendMessage("OnTriggerEnter2D", player);
        Assert.Equal(new Vector2(5, 3), (Vector2)m.camera.position);

        // Two Space taps enter a two-entry wrong code, so the lock shakes. After the next tap the
        // first chip shows wrongColour, and the one-second resetTime returns it to offColour.
        Scene.Tap(KeyCode.Space);
        Scene.Tap(KeyCode.Space);
        Assert.Contains("Shake", last.GetComponent<Animator>().triggers);
        Scene.Tap(KeyCode.Space);
        Assert.Equal(Color.red, last.entryChips[0].color);
        Engine.Run(1f);
        Assert.Equal(last.offColour, last.entryChips[0].color);

        // Space, S, D and Z then enter the correct code 0, 3 and fire the Unlock trigger, and the
        // UnlockSprite message swaps in the unlocked sprite.
        Scene.Tap(KeyCode.Space);
        Scene.Tap(KeyCode.S);
        Scene.Tap(KeyCode.D);
        Scene.Tap(KeyCode.Z);
        Assert.Contains("Unlock", last.lockSr.GetComponent<Animator>().triggers);
        last.SendMessage("UnlockSprite");
        Assert.Same(last.unlockSprite, last.lockSr.sprite);

        // Three seconds later the index must be saved as 0. After 0.2 s more the solved lock is
        // gone, replaced by Level0 with its locked hum.
        Engine.Run(3f);
        Assert.Equal(0, SaveManager.computerLevelIndex);
        Assert.Contains("\"computerLevelIndex\":0", Scene.SavedText);
        Engine.Run(0.2f);
        Assert.True(Scene.LoopPlaying("Computer_Locked"));   // the next lock hums
        Assert.True(last == null);
        Assert.Equal("Level0(Clone)", m.levelSpawnPoint.GetComponentInChildren<ComputerLockNavigation>().name);
    }
}
