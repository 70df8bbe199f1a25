/*
 * Computer-screen apps are driven through the shared Scene and Engine test helpers. Each test
 * builds its objects on a game scene and wires WorldUIButton onPress events as persistent
 * listeners. It then starts play, drives clicks, key presses and simulated time, and checks the
 * resulting visibility, colours, sounds, loops, animator triggers and saved text. New supplies the
 * scene with the extra sounds and loops a test listens for. Button gives any object a collider and
 * a button so Scene.Click can reach it. Watch reads a colour-memory sequence off the buttons'
 * colours while it plays.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Tilemaps;
using Xunit;

public class ComputerAppTests
{
    /// <summary>The game scene, whose audio managers also hold these sounds and loops.</summary>
    static Scene New(string[] sounds, params string[] loops)
    {
        var s = new Scene();
        // The game scene is built on one room named Room0, and MoreAudio then adds the requested
        // names to its audio managers.
        s.GameScene(s.Room("Room0"));
        s.MoreAudio(sounds, loops);
        return s;
    }

    static UnityEvent Button(GameObject g)
    {
        // The collider is what Scene.Click hits, and the returned onPress event is where each test
        // adds its persistent listener.
        g.AddComponent<BoxCollider2D>();
        return g.AddComponent<WorldUIButton>().onPress;
    }

    [Fact]
    public void OneAppShowsAtATimeWithItsMusicAndABackButton()
    {
        // There are no one-shot sounds and two loops, Pad for the home app and Bass for the files
        // app.
        var s = New(new string[0], "Pad", "Bass");
        s.Add<FadeCRTOnZoom>();
        var m = s.Add<ComputerAppManager>();
        (m.musicLayerPad, m.musicLayerBass) = ("Pad", "Bass");
        // Both apps are children of the manager object, and home is set as the parentApp of files.
        var home = s.Add<AppData>("Home", m.gameObject);
        var files = s.Add<AppData>("Files", m.gameObject);
        (home.musicPad, files.musicBass, files.parentApp) = (true, true, home);
        m.apps = new[] { home, files };
        m.backButton = s.Obj("Back", null, new Vector3(3, 0));
        // The back button calls LoadParentApp on the files app, so pressing it while files shows
        // is expected to bring home back.
        Button(m.backButton).AddPersistentListener(files, nameof(AppData.LoadParentApp));
        var icon = s.Obj("Icon", home.gameObject, new Vector3(-3, 0));
        // The icon sits on the home app and passes the files app as the LoadApp argument.
        Button(icon).AddPersistentListener(m, nameof(m.LoadApp), files);
        s.Play();
        // Thirty frames let the start-up app show and its Pad loop begin, while files and the back
        // button are expected to start hidden.
        Scene.Frames(30);
        Assert.True(Scene.LoopPlaying("Pad"));
        Assert.False(files.gameObject.activeSelf || m.backButton.activeSelf);

        Scene.Click(icon.transform.position);
        // Half a second lets the loop switch finish: Pad must be off and Bass on, with only files
        // and the back button showing.
        Engine.Run(0.5f);
        Assert.True(files.gameObject.activeSelf && m.backButton.activeSelf && Scene.LoopPlaying("Bass"));
        Assert.False(home.gameObject.activeSelf || Scene.LoopPlaying("Pad"));

        Scene.Click(m.backButton.transform.position);
        // Back is checked without running any time, so home must be active on the click itself and
        // the back button hidden again.
        Assert.True(home.gameObject.activeSelf);
        Assert.False(files.gameObject.activeSelf || m.backButton.activeSelf);
    }

    [Fact]
    public void SequencerTogglesCellsAndThePlayheadPlaysTheirRows()
    {
        // Row 0 plays Kick and row 1 Snare, and no loops are passed.
        var s = New(new[] { "Kick", "Snare" });
        var app = s.Add<App_Music>();
        app.rows = new App_Music.MusicRow[2];
        for (int r = 0; r < 2; r++)
        {
            app.rows[r] = new App_Music.MusicRow { row = s.Obj("Row", app.gameObject), soundName = r == 0 ? "Kick" : "Snare" };
            // Each row gets eight cells at x 0..7 and y equal to the row, and the toggle index is
            // row * 8 + cell, so row 1 cell 3 sends 11.
            for (int i = 0; i < 8; i++)
                Button(s.Add<SpriteRenderer>("Cell", app.rows[r].row, new Vector3(i, r)).gameObject).AddPersistentListener(app, nameof(app.ToggleCell), r * 8 + i);
        }
        (app.stepSpeed, app.onColor, app.activeOnColour) = (10, Color.green, Color.white);
        s.Play();
        // After one frame the test reads rowElements, the cells the app holds for row 0.
        Scene.Frames();
        var cell = app.rows[0].rowElements[1];
        Scene.Click(cell.transform.position);
        // A toggled-on cell must show onColor at once, before any step runs.
        Assert.Equal(Color.green, cell.color);

        // With stepSpeed 10, the 0.1 s run is expected to bring the playhead onto cell 1. Only row
        // 0 has a lit cell there, so only Kick sounds, and that cell takes activeOnColour.
        Engine.Run(0.1f);
        Assert.True(Scene.SoundPlayed("Kick") && !Scene.SoundPlayed("Snare"));
        Assert.Equal(Color.white, cell.color);
    }

    /// <summary>The buttons lit while the sequence shows, until input opens.</summary>
    static List<int> Watch(App_SimonSays app)
    {
        var seen = new List<int>();
        // The loop steps frames until button 0 shows onSprite and records each index whose colour
        // differs from offColour along the way.
        for (Engine.Frame(); app.buttons[0].sprite != app.onSprite; Engine.Frame())
        {
            int lit = System.Array.FindIndex(app.buttons, b => b.color != app.offColour);
            // An index equal to the last recorded one is skipped, so a flash spanning many frames
            // counts once. A lit value of -1 means no button is lit and is never recorded.
            if (lit >= 0 && (seen.Count == 0 || seen[^1] != lit)) seen.Add(lit);
        }
        return seen;
    }

    [Fact]
    public void ColourMemoryResetsOnAMistakeAndAWinBreaksTheCageForTheKey()
    {
        // Only the lose and key sounds are listened for, and every button uses beep index 0 from
        // the zeroed array.
        var s = New(new[] { "ColourBlip_Lose", "KeyCollect" });
        var app = s.Add<App_SimonSays>();
        app.buttons = new SpriteRenderer[3];
        for (int i = 0; i < 3; i++)
        {
            app.buttons[i] = s.Add<SpriteRenderer>("Colour", app.gameObject, new Vector3(i * 2, 0));
            // Button i calls PressButton(i), so a click at x = 2i presses colour i.
            Button(app.buttons[i].gameObject).AddPersistentListener(app, nameof(app.PressButton), i);
        }
        app.buttonColours = new[] { Color.red, Color.green, Color.blue };
        app.buttonBeepSoundIndex = new int[3];
        (app.onSprite, app.offSprite, app.flashLength, app.maxCorrectSets) = (Scene.Sprite(), Scene.Sprite(), 0.1f, 1);
        // The same animator is used as both shakeAnimator and cageAnimator, so the Shake trigger
        // and the Shaking and Broken bools are all read from it.
        app.cageShakeLength = 0.5f;
        app.shakeAnimator = app.cageAnimator = s.Add<Animator>("Cage");
        app.barToScale = s.Obj("Bar").transform;
        var key = s.Add<CollectKey>("Key", null, new Vector3(0, 3));
        key.keyType = CollectKey.KeyType.KEY_Computer;
        // The key's own button calls Collect, and before the cage breaks that click must leave the
        // key active.
        Button(key.gameObject).AddPersistentListener(key, nameof(key.Collect));
        s.Play();
        Scene.Frames();
        Scene.Click(key.transform.position);
        Assert.True(key.gameObject.activeSelf);

        // Pressing button 0 makes a sequence show, which Watch waits out; the following press of
        // button 1 is expected to be a mistake that plays the lose blip and shakes the cage.
        Scene.Click(app.buttons[0].transform.position);
        Watch(app);
        Scene.Click(app.buttons[1].transform.position);
        Assert.True(Scene.SoundPlayed("ColourBlip_Lose"));
        Assert.Contains("Shake", app.cageAnimator.triggers);

        // Pressing button 0 again restarts the game. Rounds two and three must show two and three
        // lit buttons, and the test replays each sequence exactly as it was shown.
        Scene.Click(app.buttons[0].transform.position);
        for (int round = 2; round <= 3; round++)
        {
            var sequence = Watch(app);
            Assert.Equal(round, sequence.Count);
            foreach (int b in sequence) Scene.Click(app.buttons[b].transform.position);
        }
        // After the last correct round the cage is shaking, and since cageShakeLength is 0.5 s it
        // must be broken and saved 0.6 s later.
        Assert.True(app.cageAnimator.GetBool("Shaking"));
        Engine.Run(0.6f);
        Assert.True(SaveManager.keyCageBrokenComputer && app.cageAnimator.GetBool("Broken"));
        Assert.Contains("\"keyCageBrokenComputer\":true", Scene.SavedText);
        // Only after the break does a click collect the computer key, hide it and save
        // keyComputer.
        Scene.Click(key.transform.position);
        Assert.True(SaveManager.keyComputer);
        Assert.Contains("\"keyComputer\":true", Scene.SavedText);
        Assert.False(key.gameObject.activeSelf);
    }

    [Fact]
    public void BrickGameKeepsTheBallAndBreaksTheStoneInThreeHits()
    {
        // Two one-shot sounds and two music layers are loaded: layer 0 must play from the start
        // and layer 1 once a brick breaks.
        var s = New(new[] { "Gameboy_Death", "Breakout_BreakStone" }, "Breakout_Layer0", "Breakout_Layer1");
        // The whole game is a prefab that App_Breakout instantiates, so the test later reaches the
        // live copies through activeBreakoutGame.
        var prefab = s.Prefab("Breakout");
        var game = prefab.AddComponent<BreakoutGame>();
        game.paddle = s.Add<Rigidbody2D>("Paddle", prefab, new Vector3(0, -9));
        game.paddleSpeed = 20;
        game.ball = s.Add<Rigidbody2D>("Ball", prefab, new Vector3(0, -8)).gameObject;
        game.ball.AddComponent<Animator>();
        var look = s.Add<SimpleSinWave>("Look", game.ball);
        look.gameObject.AddComponent<Rotator>();
        // The same tilemap is given to both the game and the ball's BreakoutBall.
        game.breakableTilemap = game.ball.AddComponent<BreakoutBall>().breakableTilemap = s.Add<Tilemap>("Bricks", prefab);
        game.breakableTilemap.gameObject.AddComponent<BoxCollider2D>();
        // This creates four fresh Tile assets for the game's rowTiles.
        game.rowTiles = new Tile[4].Select(_ => ScriptableObject.CreateInstance<Tile>()).ToArray();
        var stone = s.Add<StoneBlocker>("Stone", prefab, new Vector3(0, 6));
        stone.gameObject.AddComponent<BoxCollider2D>();
        stone.gameObject.AddComponent<Animator>();
        stone.spriteRenderer = stone.gameObject.AddComponent<SpriteRenderer>();
        stone.crackedSprites = new[] { Scene.Sprite(), Scene.Sprite(), Scene.Sprite() };
        stone.objectUnderneath = s.Obj("Under", prefab);
        stone.destroyParticles = s.Prefab("Dust");
        // The launch button at y -12 calls StartGame.
        Button(s.Obj("Launch", prefab, new Vector3(0, -12))).AddPersistentListener(game, nameof(game.StartGame));
        var app = s.Add<App_Breakout>();
        app.breakoutPrefab = prefab;
        s.Play();
        Scene.Frames(10);
        // Every reference from here on is taken from the instantiated game, not the prefab.
        var g = app.activeBreakoutGame.GetComponent<BreakoutGame>();
        var rb = g.ball.GetComponent<Rigidbody2D>();
        var bricks = g.breakableTilemap;
        var cell = new Vector3Int(0, 1, 0);
        var launch = g.GetComponentInChildren<WorldUIButton>();
        // Hit delivers a hand-built collision to the ball by message instead of waiting for
        // physics contacts.
        void Hit(Collision2D c) => g.ball.SendMessage("OnCollisionEnter2D", c);
        Assert.True(Scene.LoopPlaying("Breakout_Layer0"));
        look = g.GetComponentInChildren<SimpleSinWave>();
        // Before launch the ball's look object must be off its rest height, which shows the sine
        // bob is running.
        Assert.NotEqual(0f, look.transform.localPosition.y);

        // Holding D for one second must move the paddle right to a pinned x, checked to three
        // decimal places.
        Engine.PressKey(KeyCode.D);
        Engine.Run(1f);
        Engine.ReleaseKey(KeyCode.D);
        Assert.Equal(6.91f, g.paddle.transform.localPosition.x, 3);

        Scene.Click(launch.transform.position);
        // Launch speed must be 5, with the sideways part between 0.2 and 0.4 times the upward
        // part. The bob must be switched off and the rotator must have turned the look.
        Assert.Equal(5f, rb.linearVelocity.magnitude, 3);
        Assert.InRange(Mathf.Abs(rb.linearVelocity.x / rb.linearVelocity.y), 0.2f, 0.4f);
        Assert.False(look.enabled);
        Assert.NotEqual(0f, look.transform.eulerAngles.z);
        // A nearly flat velocity is set, and one frame later its vertical part must read 0.981.
        rb.linearVelocity = new Vector2(5, 0.1f);
        Engine.Frame();
        Assert.Equal(0.981f, rb.linearVelocity.y, 3);

        // A contact at (0.5, 1) with a downward normal must clear the tile in cell (0, 1) and
        // bring in music layer 1.
        Hit(new Collision2D { collider = bricks.GetComponent<Collider2D>(), contacts = new[] { new ContactPoint2D { point = new Vector2(0.5f, 1), normal = Vector2.down } } });
        Engine.Frame();
        Assert.Null(bricks.GetTile(cell));
        Assert.True(Scene.LoopPlaying("Breakout_Layer1"));
        stone = g.GetComponentInChildren<StoneBlocker>();
        var hit = new Collision2D { collider = stone.GetComponent<Collider2D>() };
        Hit(hit);   // counts toward the break after the ball is lost

        // Sending the ball straight down for a second loses it. The test then expects the death
        // sound, the ball back at (0, -8) and stopped, the look unrotated, the broken brick
        // restored and layer 1 off.
        rb.linearVelocity = Vector2.down;
        Engine.Run(1f);
        Assert.True(Scene.SoundPlayed("Gameboy_Death"));
        Assert.Equal(new Vector2(0, -8), (Vector2)g.ball.transform.position);
        Assert.Equal(Vector2.zero, rb.linearVelocity);
        Assert.Equal(0f, look.transform.eulerAngles.z);
        Assert.NotNull(bricks.GetTile(cell));
        Assert.False(Scene.LoopPlaying("Breakout_Layer1"));

        // After a fresh launch the second stone hit must show crackedSprites[2] without breaking
        // the stone. The third hit breaks it, saves the flag, plays the break sound, removes the
        // ball and reveals objectUnderneath.
        Scene.Click(launch.transform.position);
        Hit(hit);
        Assert.Same(stone.crackedSprites[2], stone.spriteRenderer.sprite);
        Assert.False(SaveManager.computerBreakoutStoneBroken);
        Hit(hit);
        Engine.Frame();
        Assert.True(SaveManager.computerBreakoutStoneBroken && Scene.SoundPlayed("Breakout_BreakStone"));
        Assert.Contains("\"computerBreakoutStoneBroken\":true", Scene.SavedText);
        Assert.True(g.ball == null && stone.objectUnderneath.activeSelf);

        // After the app object is toggled off and on, the stone under activeBreakoutGame must have
        // its collider disabled, matching the saved broken state.
        app.gameObject.SetActive(false);
        app.gameObject.SetActive(true);
        Engine.Frame();
        Assert.False(app.activeBreakoutGame.GetComponentInChildren<StoneBlocker>().GetComponent<Collider2D>().enabled);
    }

    [Fact]
    public void LittlePeopleChantInPlaceOrWander()
    {
        var s = New(new string[0]);
        var app = s.Add<App_LittlePerson>();
        (app.boundsMinX, app.boundsMaxX, app.littlePersonMoveSpeed) = (-3, 3, 2);
        // Sixteen people, each with an animator, are placed under an app whose x bounds are -3..3.
        for (int i = 0; i < 16; i++) s.Add<LittlePerson>("Person", app.gameObject).gameObject.AddComponent<Animator>();
        // A fixed random seed makes the split between the two behaviours repeatable from run to
        // run.
        Random.InitState(1);
        s.Play();
        Engine.Run(2f);
        // kinds collects bit 1 for a person whose animator played LittleManChant and bit 2 for one
        // whose animator did not, so 3 means both cases appeared among the sixteen.
        int kinds = 0;
        foreach (var p in app.GetComponentsInChildren<LittlePerson>())
        {
            // When the animator played LittleManChant the person must be off x = 0; otherwise it
            // must still sit at 0. Either way it must stay inside the bounds.
            bool wanders = p.GetComponent<Animator>().played.Contains("LittleManChant");
            Assert.Equal(wanders, p.transform.localPosition.x != 0);
            Assert.InRange(p.transform.localPosition.x, -3, 3);
            kinds |= wanders ? 1 : 2;
        }
        Assert.Equal(3, kinds);
    }
}
