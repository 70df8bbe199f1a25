using UnityEngine;
using Xunit;

public class ComputerLockTests
{
    /// <summary>A computer with two levels, each a 2x2 lock with code 0, 3.</summary>
    static (ComputerMonitor monitor, Scene.World world) Computer(Scene scene)
    {
        var world = scene.GameScene(scene.Room("Room0"));
        var monitor = scene.Add<ComputerMonitor>("Computer");
        monitor.gameplayObject = scene.Obj("Gameplay", monitor.gameObject);
        monitor.worldUiButton = scene.Obj("Button", monitor.gameObject);
        monitor.camera = scene.Obj("MonitorCamera", monitor.gameplayObject).transform;
        monitor.levelSpawnPoint = scene.Obj("Spawn", monitor.gameplayObject).transform;
        monitor.cameraSize = 1f;
        monitor.levels = new GameObject[2];
        for (int l = 0; l < 2; l++)
        {
            var level = scene.Prefab("Level" + l);
            var nav = level.AddComponent<ComputerLockNavigation>();
            level.AddComponent<Animator>();
            nav.buttons = new SpriteRenderer[4];
            for (int i = 0; i < 4; i++)
            {
                var holder = scene.Obj("Holder" + i, level);
                holder.AddComponent<Animator>();
                nav.buttons[i] = scene.Obj("Button" + i, holder).AddComponent<SpriteRenderer>();
                nav.buttons[i].gameObject.AddComponent<Animator>();
            }
            nav.entryChips = new SpriteRenderer[2];
            for (int i = 0; i < 2; i++)
            {
                nav.entryChips[i] = scene.Obj("Chip" + i, level).AddComponent<SpriteRenderer>();
                nav.entryChips[i].gameObject.AddComponent<Animator>();
            }
            nav.lockSr = scene.Obj("Lock", level).AddComponent<SpriteRenderer>();
            nav.lockSr.gameObject.AddComponent<Animator>();
            nav.unlockSprite = Scene.Sprite();
            nav.correctCode = new[] { 0, 3 };
            nav.resetTime = 1;
            nav.wrongColour = Color.red;
            nav.onColour = Color.green;
            nav.offColour = Color.black;
            monitor.levels[l] = level;
        }
        scene.Play();
        Scene.Frames(2);
        return (monitor, world);
    }

    static ComputerLockNavigation Lock(ComputerMonitor monitor) => monitor.levelSpawnPoint.GetComponentInChildren<ComputerLockNavigation>();

    [Fact]
    public void RightCodeFromTheKeyboardUnlocksAndLoadsTheNextLevel()
    {
        var scene = new Scene();
        var (monitor, world) = Computer(scene);
        monitor.Enter();
        Scene.Frames();
        var first = Lock(monitor);
        Assert.Equal(monitor.levels[0].name + "(Clone)", first.name);

        Scene.Tap(KeyCode.Space);   // 0
        Scene.Tap(KeyCode.S);       // to 2
        Scene.Tap(KeyCode.D);       // to 3
        Scene.Tap(KeyCode.Z);       // 3
        Assert.Contains("Unlock", first.lockSr.GetComponent<Animator>().triggers);
        first.UnlockSprite();
        Assert.Same(first.unlockSprite, first.lockSr.sprite);

        Engine.Run(3f);
        Assert.Equal(1, SaveManager.computerLevelIndex);
        Assert.True(first == null);
        Assert.Equal(monitor.levels[1].name + "(Clone)", Lock(monitor).name);
    }
}
