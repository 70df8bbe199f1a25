/*
 * Drives the in-room gadgets through clicks, keys and time: the phone column puzzle with its stone
 * and key, and the symbol-copy chip traced through a render-texture screen. It also covers the
 * piano, a piano key carried on a lockable piece, and the laser with a held mirror control. Button
 * wires a half-unit collider and a WorldUIButton onto any object. Playing counts one-shot sources
 * still sounding a clip, and Near compares positions within 0.05. Phone and Piano build their
 * fixtures on a fresh game scene and hand back the parts each test drives.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class GadgetTests
{
    // Adds to the game scene's sounds and loops.
    static GameObject Button(GameObject g, UnityEngine.Object target, string method, int arg = -1)
    {
        // Half-unit colliders keep neighbouring targets apart, such as piano keys 0.6 apart, so a
        // click lands on a single button.
        g.AddComponent<BoxCollider2D>().size = Vector2.one * 0.5f;
        var e = g.AddComponent<WorldUIButton>().onPress;
        // A negative arg means the listener takes no argument, which is the path the default -1
        // takes.
        if (arg < 0) e.AddPersistentListener(target, method);
        else e.AddPersistentListener(target, method, arg);
        return g;
    }

    /// <summary>
    /// Only non-looping sources playing the clip right now are counted, so two overlapping presses
    /// of one key give 2.
    /// </summary>
    static int Playing(string clip) =>
        UnityEngine.Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None).Count(a => !a.loop && a.isPlaying && a.clip.name == clip);

    /// <summary>
    /// The tolerance is 0.05 in distance, for points that are lerped or projected.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 0.05f);

    // Enter button at 0; columns at x -1, 1 (rows y -1..1, right 2, 1); stone (0, 1.6); key (0, -1.6).
    static LinePuzzle_Phone Phone(Scene s)
    {
        // The phone gets its tap, win and spindown sounds plus the outdoor Wind loop and five
        // phone loops, of which the tests check cave and magic.
        s.GameScene(s.Room("Room0"));
        s.MoreAudio(new[] { "PhoneTapRow2", "PhoneWinRow2", "Phone_PressSpindown" },
            "Wind", "Phone_LoopCave", "Phone_LoopMagic", "Phone_LoopLow", "Phone_LoopHigh", "Phone_LoopBass");
        var phone = s.Add<LinePuzzle_Phone>();
        var play = phone.gameplayObject = s.Obj("Gameplay", phone.gameObject);
        phone.worldUiButton = Button(s.Obj("EnterButton", phone.gameObject), phone, "Enter");
        (phone.cameraSize, phone.timeBetweenShowingComplete) = (2, 0.5f);
        (phone.disabledColour, phone.completeColour) = (Color.blue, Color.green);
        // The stone sits above the columns and the key below, both inside the gameplay object.
        var stone = s.Add<StoneJiggle>("Stone", play, new Vector3(0, 1.6f));
        phone.stoneAnimator = stone.gameObject.AddComponent<Animator>();
        Button(stone.gameObject, stone, "JiggleRock");
        var key = s.Add<CollectKey>("Key", play, new Vector3(0, -1.6f));
        key.keyType = CollectKey.KeyType.KEY_Phone;
        Button(key.gameObject, key, "Collect");
        phone.columns = new ToggleColumn[2];
        for (int c = 0; c < 2; c++)
        {
            // The left column (c = 0) is correct on row 2 and the right (c = 1) on row 1. Rows sit
            // at y = r - 1, so the correct cells are at (-1, 1) and (1, 0).
            var col = phone.columns[c] = s.Add<ToggleColumn>("Column", play);
            (col.correctIndex, col.lerpSpeed) = (2 - c, 4);
            col.indicator = s.Add<Animator>("Indicator", col.gameObject, new Vector3(c * 2 - 1, 0)).transform;
            col.indicator.gameObject.AddComponent<SpriteRenderer>();
            col.onSprites = new[] { Scene.Sprite(), Scene.Sprite(), Scene.Sprite() };
            // On and off sprites are the same set, so only indicator colours and positions are
            // checked.
            col.offSprites = col.onSprites;
            // Each row button calls PressColumn with its row index.
            col.srs = Enumerable.Range(0, 3).Select(r => Button(s.Obj("Row", col.gameObject, new Vector3(c * 2 - 1, r - 1)), col, "PressColumn", r).AddComponent<SpriteRenderer>()).ToArray();
        }
        s.Play();
        Scene.Frames(2);
        // EnableFunctionality is called directly once play has run two frames.
        phone.EnableFunctionality();
        return phone;
    }

    static Color Shown(ToggleColumn c) => c.indicator.GetComponent<SpriteRenderer>().color;

    [Fact]
    public void PhoneColumnsRevealOpenTheStoneAndGiveTheKey()
    {
        var s = new Scene();
        var phone = Phone(s);
        var (left, right) = (phone.columns[0], phone.columns[1]);
        // The click at the origin hits the enter button.
        Scene.Click(new Vector3(0, 0));
        Scene.Click(new Vector3(-1, 1)); // left column, row 2
        Assert.True(Scene.SoundPlayed("PhoneTapRow2"));
        Engine.Run(1f);
        // Within a second the left indicator must have lerped to row 2 at y = 1.
        Assert.Equal(1f, left.indicator.position.y, 3);
        Scene.Click(new Vector3(1, 0)); // right column, row 1: all right, so both lock
        Assert.True(Scene.SoundPlayed("Phone_PressSpindown"));
        Assert.False(left.canBeInteractedWith || right.canBeInteractedWith);

        Engine.Run(2.3f); // the first reveal
        // Reveals go one column per timeBetweenShowingComplete of 0.5 s. The left column shows
        // completeColour first while the right keeps disabledColour, and 0.6 s more turns the
        // right one green, opens the stone and saves that.
        Assert.Equal((Color.green, Color.blue), (Shown(left), Shown(right)));
        Assert.True(Scene.SoundPlayed("PhoneWinRow2"));
        Engine.Run(0.6f);
        Assert.Equal(Color.green, Shown(right));
        Assert.Contains("Open", phone.stoneAnimator.triggers);
        Assert.True(SaveManager.keyStoneHasOpened);
        Assert.Contains("\"keyStoneHasOpened\":true", Scene.SavedText);
        // Half a second after the stone opens, the magic loop must be playing, and collecting the
        // key must fade back to Wind.
        Engine.Run(0.5f);
        Assert.True(Scene.LoopPlaying("Phone_LoopMagic"));

        Scene.Click(new Vector3(0, -1.6f)); // the key
        Assert.True(SaveManager.keyPhone && !phone.gameplayObject.transform.Find("Key").gameObject.activeSelf);
        Assert.Contains("\"keyPhone\":true", Scene.SavedText);
        Engine.Run(0.5f);
        Assert.True(Scene.LoopPlaying("Wind") && !Scene.LoopPlaying("Phone_LoopMagic"));
    }

    [Fact]
    public void PhoneKeyWaitsForTheStoneExitSilencesLoopsReentryShowsSolved()
    {
        var s = new Scene();
        var phone = Phone(s);
        Scene.Click(new Vector3(0, 0));
        // Clicking the closed stone only triggers Jiggle.
        Scene.Click(new Vector3(0, 1.6f)); // the stone jiggles
        Assert.Contains("Jiggle", phone.stoneAnimator.triggers);
        Scene.Click(new Vector3(0, -1.6f)); // the key before the stone opened
        // A key taken before the stone has opened must not be collected, and the cave loop keeps
        // playing.
        Assert.False(SaveManager.keyPhone);
        Assert.True(Scene.LoopPlaying("Phone_LoopCave"));

        // Escape leaves the phone, and its cave loop must fade out within 0.2 s.
        Scene.Tap(KeyCode.Escape);
        Engine.Run(0.2f);
        Assert.False(Scene.LoopPlaying("Phone_LoopCave"));

        // With the stone saved as open, re-entering must trigger HasOpened, lock every column on
        // its correct row in completeColour, and let the key be taken.
        SaveManager.keyStoneHasOpened = true;
        Scene.Click(new Vector3(0, 0));
        Assert.Contains("HasOpened", phone.stoneAnimator.triggers);
        Assert.All(phone.columns, c => Assert.True(c.IsCorrectIndex() && !c.canBeInteractedWith && Shown(c) == Color.green));
        Scene.Click(new Vector3(0, -1.6f));
        Assert.True(SaveManager.keyPhone);
    }

    [Fact]
    public void SymbolCopyTracesAlongLinksAdvancesAndBacktracks()
    {
        var s = new Scene();
        s.GameScene(s.Room("Room0"));
        var flash = s.Add<SymbolFlash>();
        flash.gameplayObject = s.Obj("Gameplay", flash.gameObject);
        flash.worldUiButton = s.Obj("Button", flash.gameObject);
        flash.cameraSize = 1;
        // Copies spawn at (100, 0), which the symbol camera frames.
        flash.spawnPoint = s.Obj("Spawn", null, new Vector3(100, 0)).transform;
        // The 2x2 screen at 0 shows the symbol camera's (99..101, -1..1).
        var screen = s.Add<ProjectTextureToCamera>();
        screen.gameObject.AddComponent<SpriteRenderer>().sprite = Scene.Sprite(2);
        screen.surface = screen.GetComponent<SpriteRenderer>();
        // Orthographic size 1 centred on x 100 frames world (99..101, -1..1), so a screen point
        // (x, y) maps to world (100 + x, y).
        var cam = screen.targetCamera = s.Add<Camera>("SymbolCamera", null, new Vector3(100, 0, -10));
        (cam.orthographicSize, cam.targetTexture) = (1, new RenderTexture(100, 100, 0));
        // The test expects clicks on the screen to reach the copy's button through this camera.
        cam.gameObject.AddComponent<CaptureWorldUIHitsOnTexture>();
        var chip = s.Prefab("Chip").AddComponent<WitnessStartChip>();
        Button(chip.gameObject, chip, "StartMoving");
        chip.activeLineRenderer = s.Add<LineRenderer>(null, chip.gameObject);
        chip.activeLineRendererEndPiece = s.Add<LineRenderer>(null, chip.gameObject);
        var a = s.Add<WitnessAnchorChip>("A", chip.gameObject, new Vector3(-0.5f, -0.5f));
        var b = s.Add<WitnessAnchorChip>("B", chip.gameObject, new Vector3(0.5f, -0.5f));
        // Anchors A (-0.5, -0.5), B (0.5, -0.5) and C (0.5, 0.5) sit relative to the chip and are
        // linked A-B and B-C from both ends, with the trace starting at A.
        var c = s.Add<WitnessAnchorChip>("C", chip.gameObject, new Vector3(0.5f, 0.5f));
        (a.rightAnchor, b.leftAnchor, b.upAnchor, c.downAnchor, chip.startAnchor) = (b, a, c, b, a);
        flash.toSpawn = chip.gameObject;
        s.Play();
        Scene.Frames(2);

        flash.Enter();
        Engine.Frame();
        var copy = flash.spawnPoint.GetComponentInChildren<WitnessStartChip>();
        // Two links, A-B and B-C, each set from both ends, must give two drawn Line_ renderers.
        Assert.Equal(2, copy.GetComponentsInChildren<LineRenderer>().Count(l => l.name.StartsWith("Line_")));
        void CursorAt(float x, float y) { Scene.MouseAt(new Vector3(x, y)); Scene.Frames(3); }
        // Screen (0.7, 0.7) maps to world (100.7, 0.7), off the chip, so no trace starts.
        Scene.Click(new Vector3(0.7f, 0.7f)); // on the screen, away from the chip
        CursorAt(0, 0.3f);
        Assert.Equal(0, copy.activeLineRenderer.positionCount);
        // Screen (0, 0) is world (100, 0), where the copy's button sits.
        Scene.Click(new Vector3(0, 0)); // where the screen shows the chip
        CursorAt(0, 0.3f); // along A's only link, right
        // The cursor at world (100, 0.3) projects onto the A-B line at y = -0.5, so the end piece
        // reaches (100, -0.5).
        Near(new Vector3(100, -0.5f), copy.activeLineRendererEndPiece.GetPosition(1));
        CursorAt(0.6f, 0.3f); // reaches B, then up B's link
        // Past B at x 100.5 the trace turns up B's link and follows the cursor's y to (100.5,
        // 0.3).
        Near(new Vector3(100.5f, 0.3f), copy.activeLineRendererEndPiece.GetPosition(1));
        CursorAt(0.5f, 0.6f); // reaches C
        // Reaching C at y 0.5 adds a third point, and moving back below B drops it again, leaving
        // A and B.
        Assert.Equal(3, copy.activeLineRenderer.positionCount);
        CursorAt(0.5f, -0.8f); // back down to B
        Assert.Equal(2, copy.activeLineRenderer.positionCount);
        Near(new Vector3(100.5f, -0.5f), copy.activeLineRenderer.GetPosition(1));

        // Escape must destroy the spawned copy.
        Scene.Tap(KeyCode.Escape);
        Assert.True(copy == null);
    }

    static PianoKey Key(Scene s, GameObject parent, string note, float x, float y = -3)
    {
        var k = s.Add<PianoKey>(note, parent, new Vector3(x, y));
        k.gameObject.AddComponent<SpriteRenderer>();
        (k.noteSound, k.idleSprite, k.pressSprite, k.detachedLayer) = (note, Scene.Sprite(), Scene.Sprite(), 9);
        // Clicking a key calls its Press, which plays noteSound.
        Button(k.gameObject, k, "Press");
        return k;
    }

    // 12 white then 8 black keys from (-5, -3), 0.6 apart, playing their names.
    static (PianoKeyParent, PianoKey[]) Piano(Scene s)
    {
        s.GameScene(s.Room("Room0"));
        // Only W0, W11, B0, B7 and Spot are loaded, which are the keys and the spot the tests
        // listen for.
        s.MoreAudio(new[] { "W0", "W11", "B0", "B7", "Spot" });
        var piano = s.Add<PianoKeyParent>();
        // Key i sits at x = 0.6i - 5, so key 0 is at -5 and key 11 at 1.6, while keys 12..19 are
        // the black keys B0..B7.
        var keys = Enumerable.Range(0, 20).Select(i => Key(s, piano.gameObject, i < 12 ? "W" + i : "B" + (i - 12), i * 0.6f - 5)).ToArray();
        piano.whiteKeys = keys.Take(12).Select(k => k.gameObject).ToArray();
        piano.blackKeys = keys.Skip(12).Select(k => k.gameObject).ToArray();
        return (piano, keys);
    }

    [Fact]
    public void PianoLettersAndNumbersPlayTheirKeysOncePerPress()
    {
        var s = new Scene();
        var (_, keys) = Piano(s);
        s.Play();
        Scene.Frames(2);
        // Q plays white key 0, ] white key 11, 2 black key 0 (index 12) and = black key 7 (index
        // 19). Each must sound once and show pressSprite only while held.
        foreach (var (code, i) in new[] { (KeyCode.Q, 0), (KeyCode.RightBracket, 11), (KeyCode.Alpha2, 12), (KeyCode.Equals, 19) })
        {
            var sr = keys[i].GetComponent<SpriteRenderer>();
            Engine.PressKey(code);
            Scene.Frames(2);
            Assert.Equal(1, Playing(keys[i].noteSound));
            Assert.Same(keys[i].pressSprite, sr.sprite);
            Engine.ReleaseKey(code);
            Scene.Frames(2);
            Assert.Same(keys[i].idleSprite, sr.sprite);
        }
        Scene.Click(new Vector3(-5, -3)); // the mouse on key 0, twice
        Scene.Click(new Vector3(-5, -3));
        Engine.PressKey(KeyCode.Q);
        Scene.Click(new Vector3(-5, -3)); // while the letter holds it: no sound
        // W0 is counted as one sound still playing from Q above, two clicks and the new Q press, 4
        // in all; the click while Q holds adds none.
        Assert.Equal(4, Playing("W0"));
    }

    [Fact]
    public void PianoKeyOnAPiecePlaysItsSpotsSoundAndIsSilentOutOfIt()
    {
        var s = new Scene();
        var (piano, _) = Piano(s);
        var spot = s.Add<LockSpot>("Spot", piano.gameObject, new Vector3(0, 2));
        spot.soundReference = "Spot";
        spot.gameObject.AddComponent<BoxCollider2D>();
        // The spot takes the place of white key 3 in the piano.
        piano.whiteKeys[3] = spot.gameObject;
        var piece = s.Add<Pickup>("Piece", null, new Vector3(0, 2));
        (piece.lockable, piece.doesSwing) = (true, false);
        piece.gameObject.AddComponent<BoxCollider2D>().size = Vector2.one * 0.2f;
        // The piece carries its own piano key one unit above it, at (0, 3).
        Key(s, piece.gameObject, "", 0, 3);
        s.Play();
        Scene.Frames(2);
        Camera.main.GetComponent<CameraMovement>().pickupBounds = new Vector2(8, 4);
        UnityEngine.Object.FindFirstObjectByType<MapNode>().TraverseToRoom(); // into room 0, where held pieces go
        Scene.CloseShutter();
        // With the piece attached, clicking its key and tapping R must each play the spot's sound,
        // 2 in all.
        spot.Attach(piece, true);
        Scene.Click(new Vector3(0, 3));
        Scene.Tap(KeyCode.R);
        Assert.Equal(2, Playing("Spot"));
        Scene.MouseAt(new Vector3(0, 2)); // the piece out of its spot, to the left
        // The sequence is press, move to x -3, wait two seconds for the drag, release, then allow
        // a second for it to settle.
        Engine.PressMouse();
        Engine.Frame();
        Scene.MouseAt(new Vector3(-3, 2));
        Engine.Run(2f);
        Engine.ReleaseMouse();
        Engine.Run(1f);
        // The piece's key now sits at (-3, 3), and neither the click nor R may play the spot's
        // sound.
        Scene.Click(new Vector3(-3, 3));
        Scene.Tap(KeyCode.R);
        Assert.Equal(0, Playing("Spot"));
    }

    [Fact]
    public void LaserReflectsOffMirrorsAndTheHeldControlTurnsOne()
    {
        var s = new Scene();
        s.GameScene(s.Room("Room0"));
        // The laser is at (-6, 0) and fires right, and mirrorLayer 1 << 8 is the mask for layer 8,
        // which Mirror puts each mirror on.
        var laser = s.Add<LaserCanon>("Laser", null, new Vector3(-6, 0));
        (laser.rayOrigin, laser.initialRayDirection, laser.mirrorLayer) = (laser.transform, Vector2.right, 1 << 8);
        GameObject Mirror(float x, float y, float w, float h)
        {
            var m = s.Obj("Mirror", null, new Vector3(x, y));
            m.layer = 8;
            m.AddComponent<BoxCollider2D>().size = new Vector2(w, h);
            // Mirrors start inactive, so the first beam runs unobstructed.
            m.SetActive(false);
            return m;
        }
        var upright = Mirror(0.5f, 0, 1, 4); // faces x = 0
        var floor = Mirror(-1, -4.5f, 6, 1); // faces y = -4
        var control = s.Add<MirrorControl>("Control", null, new Vector3(-6, 3));
        (control.mirror, control.rotateSpeed, control.onSprite, control.offSprite) = (upright.transform, 2700, Scene.Sprite(), Scene.Sprite());
        var g = control.gameObject;
        var sr = g.AddComponent<SpriteRenderer>();
        g.AddComponent<BoxCollider2D>();
        // The control uses onHeld rather than onPress, so Rotate runs while the mouse is held on
        // it.
        g.AddComponent<WorldUIButton>().onHeld.AddPersistentListener(control, "Rotate");
        s.Play();
        Scene.Frames(2);
        var line = laser.GetComponent<LineRenderer>();
        void Beam(params Vector3[] p)
        {
            Engine.Frame();
            Assert.Equal(p.Length, line.positionCount);
            for (int i = 0; i < p.Length; i++) Near(p[i], line.GetPosition(i));
        }
        // Each free segment ends 100 units past its last point. The first runs from o to o + d,
        // and after the upright's face at x = 0 the beam runs back to -d.
        Vector3 o = laser.transform.position, d = new Vector3(100, 0);
        Beam(o, o + d);
        upright.SetActive(true);
        floor.SetActive(true);
        Beam(o, Vector3.zero, -d);

        // Held for one turn of 45 degrees: the beam leaves at a right angle, down to the floor, and
        // comes back up off the same face to leave the way it came.
        Scene.MouseAt(control.transform.position);
        Engine.PressMouse();
        // Up to five frames are allowed for the first turn to register.
        for (int i = 0; i < 5 && upright.transform.eulerAngles.z < 1f; i++) Engine.Frame();
        Assert.Equal(45f, upright.transform.eulerAngles.z, 2);
        Assert.Same(control.onSprite, sr.sprite);
        Engine.ReleaseMouse();
        // The turned face meets y = 0 at x = 0.5 - sqrt(0.5), about -0.207, because the 1-wide
        // mirror is centred at x 0.5; the floor's top face is at y = -4.
        Vector3 h = new Vector3(0.5f - Mathf.Sqrt(0.5f), 0), f = new Vector3(h.x, -4);
        Beam(o, h, f, h, h - d);
        // Two frames after release the control must show offSprite again.
        Scene.Frames(2);
        Assert.Same(control.offSprite, sr.sprite);
    }
}
