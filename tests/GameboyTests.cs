/*
 * Tests the handheld minigame from boot to exit. Handheld adds the handheld's sounds and loops to
 * the game scene's audio, then wires a Gameboy, a boot animation, a player prefab and three nearly
 * identical level prefabs. It seeds the saved level index and plays the scene. Boot enters the
 * handheld and waits until the boot has ended and a player exists. Tests then drive the player
 * with keys, frames and sent trigger messages, and read back sounds, loops, saved text, tiles and
 * positions. Input is engine state, so a key held before a helper call stays held through it until
 * it is released.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;
using static UnityEngine.Object;

public class GameboyTests
{
    /// <summary>The game scene and the handheld, its levels alike: ground x -2..3 and 6.05..9 below y 0, spikes,
    /// a breaking tile at (1,-1), a toggling tile at (-2,0), a switch, a hammer, a star (the last level's a key).</summary>
    static Gameboy Handheld(Scene s, int savedLevel)
    {
        // GameScene must run first, because it creates the AudioManager and LoopingAudioManager
        // whose first groups are extended below.
        s.GameScene(s.Room("Room0"));
        // The root stays inactive until Play, so the lookup must include inactive objects or it
        // would find nothing.
        var sg = s.root.GetComponentInChildren<AudioManager>(true).soundGroups[0];
        // The names are appended so the game scene's own sounds stay. Each new sound gets one
        // blank clip of the same name, which is what SoundPlayed matches on.
        sg.sounds = sg.sounds.Concat(new[] { "Gameboy_Step", "Gameboy_Jump", "Gameboy_Death", "Gameboy_RockCrumble", "Gameboy_ToggleBlock", "Gameboy_BlockSwitch", "Gameboy_Star", "KeyCollect" }
            .Select(n => new Sound { name = n, clips = new[] { Scene.Clip(n) }, volume = 1f, pitch = 1f })).ToArray();
        // The loop names match the music layer fields set on the Gameboy below, and LoopPlaying
        // finds them by clip name.
        var lg = s.root.GetComponentInChildren<LoopingAudioManager>(true).loopingSoundGroups[0];
        lg.sounds = lg.sounds.Concat(new[] { "Wind", "JumpingJim_MildBlips", "Pad", "Bass", "Blips", "Magic" }
            .Select(n => new LoopingSound { name = n, clip = Scene.Clip(n), volume = 1f })).ToArray();
        // brk is shared by every level's breaking tilemap and is the tile the breaking test
        // compares by identity. on and off serve as the toggling tilemap's active and inactive
        // tiles.
        Tile brk = T(), on = T(), off = T();

        var g = s.Add<Gameboy>();
        // The first test expects the main camera's orthographic size to be 2 after boot and 5
        // again after exit.
        g.cameraSize = 2f;
        // The spawn point, progress bar, title and boot sequence all hang under this object, which
        // the exit check expects to be inactive.
        g.gameplayObject = s.Obj("Gameplay", g.gameObject);
        g.gameboyGridLevelSpawn = s.Obj("LevelSpawn", g.gameplayObject).transform;
        g.worldUiButton = s.Obj("Button", g.gameObject);
        g.levelProgressBar = s.Obj("Bar", g.gameplayObject);
        // With saved level 1 of three levels, the first test expects this transform's x scale to
        // be 2/3 after boot.
        g.levelProgressToScale = s.Obj("Fill", g.levelProgressBar).transform;
        g.titleScreen = s.Obj("Title", g.gameplayObject);
        var boot = s.Add<AnimatedSequence>("Boot", g.gameplayObject);
        // The boot sequence starts hidden. After boot, the tests expect it hidden again, with its
        // last sprite showing.
        boot.gameObject.SetActive(false);
        boot.target = boot.gameObject.AddComponent<SpriteRenderer>();
        boot.sprites = new[] { Scene.Sprite(), Scene.Sprite(), Scene.Sprite() };
        boot.sequence = new[] { 0, 1, 2 };
        // There are three frames, shown in order 0, 1, 2, with a one-second delay between them.
        // The first test expects sprites[2] on the target once Boot's 4.5 seconds have run.
        boot.invokeDelay = 1f;
        // The Animator sits on the same object as the AnimatedSequence, so tests reach the
        // sequence through bootUpSequence.GetComponent.
        g.bootUpSequence = boot.gameObject.AddComponent<Animator>();
        (g.musicLayerPad, g.musicLayerBass, g.musicLayerBlips, g.musicLayerMagic) = ("Pad", "Bass", "Blips", "Magic");

        var p = s.Prefab("Player");
        // The player's collider is a 0.8 square, so its edges sit 0.4 from its centre. The coyote
        // test relies on this: the player leaves the ledge at x 3 once its centre passes 3.4.
        p.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.8f);
        p.AddComponent<Animator>();
        var pl = p.AddComponent<GameboyPlayer>();
        (pl.groundMask, pl.spikeLayer, pl.groundCheckDis, pl.stepAnimationTime) = (1 << 8, 1 << 9, 0.05f, 0.1f);
        (pl.sprite_idle, pl.sprite_inAir, pl.sprite_step1, pl.sprite_step2) = (Scene.Sprite(), Scene.Sprite(), Scene.Sprite(), Scene.Sprite());
        // The sprite renderer is a child. GhostTrail sits on that child, and its copies are what
        // Alphas reads.
        pl.sr = s.Add<SpriteRenderer>("Sprite", p);
        var trail = pl.sr.gameObject.AddComponent<GhostTrail>();
        (trail.trailTint, trail.useTintAsMainColour) = (Color.white, true);
        g.playerPrefab = p;

        // There are three levels. Only the last one's star carries CollectKey.
        g.levels = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            var l = g.levels[i] = s.Prefab("Level" + i);
            // Level 0 uses bass; level 1 uses pad and magic; level 2 uses blips. The first test
            // checks level 1's loops and the switch to level 2's.
            var j = l.AddComponent<JumpingJimLevel>();
            (j.musicLayerBass, j.musicLayerPad, j.musicLayerMagic, j.musicLayerBlips) = (i == 0, i == 1, i == 1, i == 2);
            // The player returns to this tagged point on respawn, which is why the tests walk out
            // from near x 0.
            s.Obj("Respawn", l, new Vector3(0, 0.45f)).tag = "gameboy_respawn";
            // Each tuple gives centre x, width and layer. The first ground spans -2..3 and the
            // second spans 6.05..9. The layer 9 box spans x -3.5..-2.5. Layer 8 matches groundMask
            // (1 << 8) and layer 9 matches spikeLayer (1 << 9).
            foreach (var (x, w, layer) in new[] { (0.5f, 5f, 8), (7.55f, 3f, 8), (-3f, 1f, 9) })
            {
                // Ground boxes are centred at y -0.5, so their tops are at y 0. The spike box sits
                // one unit higher, on top of the ground line.
                var box = s.Add<BoxCollider2D>("Box", l, new Vector3(x, layer == 8 ? -0.5f : 0.5f));
                (box.size, box.gameObject.layer) = (new Vector2(w, 1f), layer);
            }
            var bt = s.Add<Tilemap>("Breaking", l);
            // The breaking tile sits in the ground's top row at x 1. The breaking test reaches it
            // by walking right to 0.75.
            bt.SetTile(new Vector3Int(1, -1, 0), brk);
            var bb = bt.gameObject.AddComponent<BreakingBlockTilemap>();
            (bb.breakingBlockTile, bb.breakingBlockTileCrack, bb.breakingBlockTileCrumble) = (brk, T(), T());
            var tt = s.Add<Tilemap>("Toggling", l);
            // The toggling tile is painted with the active tile at (-2, 0). The tests expect its
            // state to be false once the level starts.
            tt.SetTile(new Vector3Int(-2, 0, 0), on);
            var tb = tt.gameObject.AddComponent<TogglingBlockTilemap>();
            (tb.activeTile, tb.inactiveTile, tb.inactiveTilemap) = (on, off, s.Add<Tilemap>("Inactive", l));
            // The switch starts on. Touching it once flips the blocks and turns it off.
            s.Add<SpriteRenderer>("Switch", l, new Vector3(-4, 0.5f)).gameObject.AddComponent<ManualToggle>().on = true;
            // The first test expects the hammer, once touched, to settle half a unit left of and
            // half a unit above the player.
            var h = s.Add<Hammer>("Hammer", l, new Vector3(4, 2));
            (h.moveSpeed, h.playerOffsetX, h.playerOffsetY) = (10f, 0.5f, 0.5f);
            // The star sits over the second ground. Tests reach it with Touch instead of walking
            // the gap.
            var star = s.Add<GameboyStar>("Star", l, new Vector3(8, 0.5f));
            if (i == 2) star.gameObject.AddComponent<CollectKey>();
        }
        // The saved index is set before Play, so the Gameboy sees it when it boots.
        SaveManager.gameboyLevelIndex = savedLevel;
        s.Play();
        // Two frames let the newly active objects run their Awake, OnEnable and Start.
        Scene.Frames(2);
        return g;
    }

    /// <summary>
    /// Each call creates a new Tile, so Assert.Same can tell the crack and crumble tiles from the
    /// base tile.
    /// </summary>
    static Tile T() => ScriptableObject.CreateInstance<Tile>();

    static GameboyPlayer Boot(Gameboy g)
    {
        g.EnterGameboy();
        // 4.5 seconds covers the boot sequence, which takes three frames at one-second delays, and
        // the level spawn.
        Engine.Run(4.5f);
        // FindFirstObjectByType skips inactive objects, so this finds the spawned clone rather
        // than the prefab template.
        return FindFirstObjectByType<GameboyPlayer>();
    }

    /// <summary>
    /// The trigger message goes straight to the named object, with no physics overlap needed.
    /// GameObject.Find only sees active objects, so a hidden or destroyed target makes this throw.
    /// </summary>
    static void Touch(string name, GameboyPlayer p) => GameObject.Find(name).SendMessage("OnTriggerEnter2D", p.GetComponent<Collider2D>());

    /// <summary>
    /// The check uses the absolute value of x, so it works when walking left too. It has no frame
    /// limit and only returns once the player gets that far.
    /// </summary>
    static void WalkTo(GameboyPlayer p, float x) { while (Mathf.Abs(p.transform.position.x) < x) Engine.Frame(); }

    /// <summary>
    /// Space is held for exactly one frame, which is one jump press.
    /// </summary>
    static void Jump() { Engine.PressKey(KeyCode.Space); Engine.Frame(); Engine.ReleaseKey(KeyCode.Space); }

    [Fact]
    public void BootsTheSavedLevelWalksCompletesItWithAStarAndExits()
    {
        var g = Handheld(new Scene(), 1);
        // Turning on the functionality shows the world button before the handheld is entered.
        g.EnableGameboyFunctionality();
        Assert.True(g.worldUiButton.activeSelf);
        var p = Boot(g);
        Assert.Equal(2f, Camera.main.orthographicSize);
        var boot = g.bootUpSequence.GetComponent<AnimatedSequence>();
        Assert.Same(boot.sprites[2], boot.target.sprite);
        Assert.False(boot.gameObject.activeSelf || g.worldUiButton.activeSelf);
        // Saved level 1 out of three levels gives 2/3.
        Assert.Equal(2f / 3f, g.levelProgressToScale.localScale.x, 3);
        Assert.Equal("Level1(Clone)", FindFirstObjectByType<JumpingJimLevel>().name);
        // The mild blips loop plays alongside level 1's pad and magic layers.
        Assert.True(Scene.LoopPlaying("Pad") && Scene.LoopPlaying("Magic") && Scene.LoopPlaying("JumpingJim_MildBlips"));
        Assert.False(Scene.LoopPlaying("Bass") || Scene.LoopPlaying("Blips"));

        Engine.PressKey(KeyCode.D);
        // D stays pressed until the player's centre reaches x 2, which is still on the first
        // ground.
        WalkTo(p, 2f);
        Engine.ReleaseKey(KeyCode.D);
        Assert.True(Scene.SoundPlayed("Gameboy_Step"));

        var hammer = FindFirstObjectByType<Hammer>().transform;
        Assert.Equal(new Vector3(4, 2), hammer.position);
        // The hammer only starts following after this trigger. It moves at speed 10, so one second
        // is enough for it to settle.
        Touch("Hammer", p);
        Engine.Run(1f);
        Assert.True(Vector3.Distance(p.transform.position + new Vector3(-0.5f, 0.5f), hammer.position) < 0.1f);
        Jump();
        Assert.True(Scene.SoundPlayed("Gameboy_Jump"));

        // Touching the star advances the level. Within 0.2 seconds, the new index is in memory,
        // written to the save file, and level 2 has spawned.
        Touch("Star", p);
        Engine.Run(0.2f);
        Assert.True(Scene.SoundPlayed("Gameboy_Star"));
        Assert.Equal(2, SaveManager.gameboyLevelIndex);
        Assert.Contains("\"gameboyLevelIndex\":2", Scene.SavedText);
        Assert.Equal("Level2(Clone)", FindFirstObjectByType<JumpingJimLevel>().name);
        // Level 2 sets only the blips layer, so magic from level 1 has stopped.
        Assert.True(Scene.LoopPlaying("Blips") && !Scene.LoopPlaying("Magic"));

        // Escape leaves the handheld. The spawned level goes, the world button returns, gameplay
        // hides and the camera size goes back.
        Scene.Tap(KeyCode.Escape);
        Assert.Equal(0, g.gameboyGridLevelSpawn.childCount);
        Assert.True(g.worldUiButton.activeSelf && !g.gameplayObject.activeSelf);
        Assert.Equal(5f, Camera.main.orthographicSize);
        // Loops may fade out. LoopPlaying ignores a loop at zero volume, so half a second is
        // allowed before the check.
        Engine.Run(0.5f);
        Assert.False(new[] { "Bass", "Pad", "Magic", "Blips", "JumpingJim_MildBlips" }.Any(Scene.LoopPlaying));
    }

    [Fact]
    public void JumpsFromTheBufferOnLandingAndWithinCoyoteTime()
    {
        var p = Boot(Handheld(new Scene(), 0));
        var rb = p.GetComponent<Rigidbody2D>();
        // The player jumps from the ground, rises for nine frames, and is then set falling at the
        // jump speed so that it lands within a few frames.
        Jump();
        Scene.Frames(9);
        rb.linearVelocity = new Vector2(0f, -p.jumpForce);   // falling back, as gravity would have it
        Scene.Frames(6);
        Jump();             // two frames before landing
        Scene.Frames(2);
        // The jump pressed while still in the air was buffered and applied on landing, so the
        // upward speed equals jumpForce again.
        Assert.Equal(p.jumpForce, rb.linearVelocity.y);

        p.Respawn();
        // D stays held through both respawns below.
        Engine.PressKey(KeyCode.D);
        WalkTo(p, 3.55f);   // off the ledge at 3.4 two frames ago
        Jump();
        Assert.Equal(p.jumpForce, rb.linearVelocity.y);
        p.Respawn();
        WalkTo(p, 4.5f);    // in the air for longer than coyote time
        Jump();
        // Well past coyote time, a press gives no jump, and the test expects zero vertical speed.
        Assert.Equal(0f, rb.linearVelocity.y);
    }

    [Fact]
    public void DiesOnSpikesAndOnASwitchedBlockAndRespawnsInARebuiltLevel()
    {
        var p = Boot(Handheld(new Scene(), 0));
        var level = FindFirstObjectByType<JumpingJimLevel>();
        // The collider found at (-3, 0.5) on the layer 9 mask is the spike box. It is passed in a
        // hand-built Collision2D.
        p.SendMessage("OnCollisionEnter2D", new Collision2D { collider = Physics2D.OverlapPoint(new Vector2(-3f, 0.5f), 1 << 9) });
        Scene.Frames();
        // A destroyed level compares equal to null under Unity's object equality, which is how the
        // test sees that the level was torn down.
        Assert.True(Scene.SoundPlayed("Gameboy_Death") && level == null);

        // A fresh level has been spawned, with its own toggling tilemap and state.
        level = FindFirstObjectByType<JumpingJimLevel>();
        var blocks = FindFirstObjectByType<TogglingBlockTilemap>();
        var cell = new Vector2Int(-2, 0);
        Assert.False(blocks.tileToggleStates[cell]);    // painted on, flipped at start
        Touch("Switch", p);
        // The first touch flips the cell on, plays the switch sound and turns the switch itself
        // off.
        Assert.True(blocks.tileToggleStates[cell] && Scene.SoundPlayed("Gameboy_BlockSwitch"));
        Assert.False(GameObject.Find("Switch").GetComponent<ManualToggle>().on);
        Touch("Switch", p);     // an off switch does nothing
        Assert.True(blocks.tileToggleStates[cell]);

        Engine.PressKey(KeyCode.A);
        Scene.Frames(15);       // onto the block at x -1.5, and back at the start
        Assert.True(p.transform.position.x > -1f && level == null);
        // The rebuilt level's toggling cell is back to its starting state of false.
        Assert.False(FindFirstObjectByType<TogglingBlockTilemap>().tileToggleStates[cell]);
    }

    [Fact]
    public void BreakingBlocksCrackCrumbleAndGoAndTogglingBlocksFlipOnTheirTimer()
    {
        var p = Boot(Handheld(new Scene(), 0));
        // The dictionary belongs to this level instance. It stays valid here because the player
        // never dies in this test.
        var blocks = FindFirstObjectByType<TogglingBlockTilemap>().tileToggleStates;
        var breaking = FindFirstObjectByType<BreakingBlockTilemap>();
        var map = breaking.GetComponent<Tilemap>();
        var cell = new Vector3Int(1, -1, 0);
        Engine.PressKey(KeyCode.D);
        WalkTo(p, 0.75f);       // the right foot reaches the breaking block
        Engine.ReleaseKey(KeyCode.D);
        // The tile is unchanged at the moment the foot arrives. Changes come on a timer.
        Assert.Same(breaking.breakingBlockTile, map.GetTile(cell));
        Engine.Run(0.2f);
        // After 0.2 seconds the tile shows the crack, and the crumble sound starts.
        Assert.Same(breaking.breakingBlockTileCrack, map.GetTile(cell));
        Assert.True(Scene.SoundPlayed("Gameboy_RockCrumble"));
        Engine.Run(0.15f);
        // By 0.35 seconds in total it shows the crumble tile, and by 0.45 seconds the cell is
        // empty.
        Assert.Same(breaking.breakingBlockTileCrumble, map.GetTile(cell));
        Engine.Run(0.1f);
        Assert.Null(map.GetTile(cell));

        // The toggling block is still off and has made no sound.
        Assert.False(blocks[new Vector2Int(-2, 0)] || Scene.SoundPlayed("Gameboy_ToggleBlock"));
        Engine.Run(1.5f);
        // 1.5 seconds later it has flipped on its own timer, with its sound.
        Assert.True(blocks[new Vector2Int(-2, 0)] && Scene.SoundPlayed("Gameboy_ToggleBlock"));
    }

    [Fact]
    public void TheKeyStarCollectsTheKeyWithItsAchievementAndWind()
    {
        // Saved level 2 is the last level, whose star carries CollectKey.
        var g = Handheld(new Scene(), 2);
        var p = Boot(g);
        Touch("Star", p);
        Engine.Run(0.5f);
        // The achievement is read back through Steamworks' user stats.
        Steamworks.SteamUserStats.GetAchievement("Jumping_Jim", out bool achieved);
        // The key flag is set in memory and written to the save file.
        Assert.True(SaveManager.keyGameboy && achieved);
        Assert.Contains("\"keyGameboy\":true", Scene.SavedText);
        Assert.True(Scene.SoundPlayed("KeyCollect") && Scene.LoopPlaying("Wind"));
        // The key star plays the key sound and wind instead of the usual star sound.
        Assert.False(Scene.SoundPlayed("Gameboy_Star"));
        // The blips loop is faded to near silence. First throws if no looping Blips source exists.
        Assert.True(FindObjectsByType<AudioSource>(FindObjectsSortMode.None).First(a => a.loop && a.clip.name == "Blips").volume < 0.01f);
        // A null GameObject converts to false, so this asserts that the star object is gone.
        Assert.False(GameObject.Find("Star"));

        Scene.Tap(KeyCode.Escape);
        Engine.Run(0.5f);
        // Leaving the handheld stops the wind.
        Assert.False(Scene.LoopPlaying("Wind"));
        Boot(g);
        // Booting again spawns level 2 without its star, because the key is already collected.
        Assert.Null(GameObject.Find("Star"));   // a collected key no longer shows
    }

    /// <summary>
    /// GetComponentsInChildren lists the renderer's own component first, so Skip(1) leaves only the
    /// trail copies. Alphas are rounded to three places so float noise does not fail the
    /// comparison.
    /// </summary>
    static float[] Alphas(GameboyPlayer p) => p.sr.GetComponentsInChildren<SpriteRenderer>().Skip(1).Select(r => (float)System.Math.Round(r.color.a, 3)).ToArray();

    [Fact]
    public void GhostTrailCopiesKeepTheirFadeAfterFixedSteps()
    {
        var p = Boot(Handheld(new Scene(), 0));
        // The three copies fade out as 0.5, 0.3 and 0.1.
        Assert.Equal(new[] { 0.5f, 0.3f, 0.1f }, Alphas(p));
        p.sr.GetComponent<GhostTrail>().useTintAsMainColour = false;
        // With the tint flag off and the main colour changed, the copies' alpha still must not
        // change after a frame.
        p.sr.color = Color.red;
        Scene.Frames();
        Assert.Equal(new[] { 0.5f, 0.3f, 0.1f }, Alphas(p));
    }
}
