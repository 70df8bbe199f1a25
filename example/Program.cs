/*
 * Drives the game scene by hand and prints what the game's own components did. BuildGameScene and
 * Room build every object under inactive parents and fill in their fields. Main then activates the
 * scene and plays a fixed sequence of inputs. Each input goes through MouseAt or Click and is
 * followed by Frames, which steps the engine and records every sound source that starts. Report
 * reads the state of the game's singletons after each step, and the started list and save
 * timestamp carry over from one report to the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Does the engine's part for the game scene, then plays a short session on it with the mouse:
/// builds the scene from the game's own components under an inactive root, sets their fields as
/// the scene file would, activates it and runs the frame loop. Art and sound clips are blank
/// placeholders; everything the game does, its own classes do.
/// </summary>
static class Program
{
    /// <summary>
    /// Every object made by Obj without a parent goes under root. Prefabs stays inactive, so the
    /// room and map-marker templates under it never run themselves; only their instances do.
    /// </summary>
    static GameObject root, prefabs;
    /// <summary>
    /// Names of clips started since the last Report, filled by Frames and cleared by Report.
    /// </summary>
    static readonly List<string> started = new List<string>();
    /// <summary>
    /// Each source that was playing at the end of the last frame, with its clip, so a source
    /// switching to a new clip counts as a new start.
    /// </summary>
    static readonly Dictionary<AudioSource, AudioClip> playing = new Dictionary<AudioSource, AudioClip>();
    static string saveFile;
    /// <summary>
    /// File.GetLastWriteTimeUtc returns 1601-01-01 UTC for a missing file, and Report relies on
    /// that value to tell a newly created save from an overwritten one.
    /// </summary>
    static DateTime saveWritten;

    static void Main()
    {
        // Three directories up from the build output, into a "save" folder.
        string saveDir = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "save"));
        Engine.SetPersistentDataPath(saveDir);
        // Utility.savePath is given the bare name "save.json" in BuildGameScene, so this is the
        // path this code reads back.
        saveFile = Path.Combine(saveDir, "save.json");
        saveWritten = File.GetLastWriteTimeUtc(saveFile);
        Console.WriteLine("Save file: " + saveFile + (File.Exists(saveFile) ? " (found: play resumes from it)" : " (none yet)"));

        BuildGameScene();
        SceneManager.LoadScene("GameScene");
        // Activation runs the deferred Awake of every component, after all their fields were set.
        // The two frames then let the Start methods run, among them GridManager's save load.
        root.SetActive(true);
        Frames(2);
        Report("The game scene has started");

        Click(GameObject.Find("MapButton").transform.position);
        Frames(60);
        Report("Map button clicked");

        var grid = GridManager.Singleton;
        var map = GeneratedMap.Singleton;
        // Aims where this code expects the current room's marker: the nodes parent plus x times
        // cellSpacing. For room x = 2 with spacing 2, that is (4, 100).
        Click(map.generatedMapNodesParent.position + new Vector3(grid.currentRoomCoordinate.x * map.cellSpacing, 0));
        // Shutter only plays if the click triggered the camera's Shutter trigger.
        Shutter();
        Report("The current room's map marker clicked");

        // Room builds exactly one Pickup and one LockSpot into each room, so these lookups find
        // the only ones.
        var room = grid.gridDictionary[grid.currentRoomCoordinate].loadedObject;
        var piece = room.GetComponentInChildren<Pickup>();
        var spot = room.GetComponentInChildren<LockSpot>();
        Vector3 from = piece.transform.position;
        MouseAt(from);
        // One frame with the mouse over the piece before the press, so hovering is seen first.
        Frames(1);
        Engine.PressMouse();
        Frames(5);
        Report("The piece grabbed");
        // Thirty steps of i / 30 move from 1/30 of the way up to exactly 1, so the last step lands
        // on the spot.
        for (int i = 1; i <= 30; i++)
        {
            MouseAt(Vector3.Lerp(from, spot.transform.position, i / 30f));
            Frames(1);
        }
        // The piece is held still over the spot for 120 frames before release, then 240 frames
        // pass for whatever follows the drop.
        Frames(120);
        Engine.ReleaseMouse();
        Frames(240);
        Report("The piece dropped on its spot");

        Click(grid.rightRoomArrow.transform.position);
        Shutter();
        Report("The right arrow clicked");

        Console.WriteLine("\nThe save file, " + saveFile + ":\n" + File.ReadAllText(saveFile));
        Console.WriteLine("\nRun it again to resume from this save; delete " + Path.GetDirectoryName(saveFile) + " to start over.");
    }

    // ---- the engine's side: frames, input, the shutter animation's events ----

    /// <summary>Runs frames, noting each sound or loop a source starts.</summary>
    static void Frames(int count)
    {
        // Every AudioSource is checked after each frame, so a sound that starts and ends within
        // one frame is not seen.
        for (int i = 0; i < count; i++)
        {
            Engine.Frame();
            foreach (var source in Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None))
            {
                bool on = source.isPlaying;
                // A looping source that keeps the same clip counts once, however many frames it
                // plays.
                if (on && (!playing.TryGetValue(source, out var clip) || clip != source.clip))
                {
                    started.Add(source.clip.name + (source.loop ? " (loop)" : ""));
                }
                // Stopped sources are dropped, so restarting the same clip counts again.
                if (on) playing[source] = source.clip; else playing.Remove(source);
            }
        }
    }

    /// <summary>
    /// The world point goes through the main camera as it stands at that moment, so the camera's
    /// position decides where on screen the mouse lands.
    /// </summary>
    static void MouseAt(Vector3 world) => Engine.MoveMouse(Camera.main.WorldToScreenPoint(world));

    /// <summary>
    /// Move, press and release each get their own frame, so the game sees hover, press and release
    /// as separate frames.
    /// </summary>
    static void Click(Vector3 world)
    {
        MouseAt(world);
        Frames(1);
        Engine.PressMouse();
        Frames(1);
        Engine.ReleaseMouse();
        Frames(1);
    }

    /// <summary>Plays the camera's shutter animation once it is triggered, with its events.</summary>
    static void Shutter()
    {
        var camera = Camera.main;
        // Remove returns false when no Shutter trigger is pending, so nothing plays. Removing it
        // consumes the trigger, so a later call does not replay it.
        if (!camera.GetComponent<Animator>().triggers.Remove("Shutter")) return;
        // The animation's three events are sent in order, with 30 frames before and after the
        // camera moves.
        camera.SendMessage("PlaySound_ShutterStart");
        Frames(30);
        camera.SendMessage("UpdateCameraPosition");
        Frames(1);
        camera.SendMessage("PlaySound_ShutterEnd");
        Frames(30);
    }

    // ---- what the game did ----

    static void Report(string step)
    {
        var grid = GridManager.Singleton;
        var cell = grid.gridDictionary[grid.currentRoomCoordinate];
        Console.WriteLine("\n== " + step);
        Console.WriteLine("   room " + grid.currentRoomCoordinate + ": " + (cell.loadedObject == null ? "not entered" : cell.loadedObject.name)
            + ", menu " + GameMenuManager.Singleton.GetCurrentMenu() + ", map " + (GeneratedMap.Singleton.mapOpen ? "open" : "closed")
            + ", camera at " + Camera.main.transform.position);
        // Lists the x of each unlocked cell, marked "(won)" when any entry of winsCompleted is
        // true.
        Console.WriteLine("   unlocked rooms: " + string.Join(" ", grid.gridDictionary.Where(c => !c.Value.saveData.locked)
            .Select(c => c.Key.x + (c.Value.saveData.winsCompleted.Any(w => w) ? " (won)" : ""))));
        if (cell.loadedObject != null)
        {
            foreach (var p in cell.loadedObject.GetComponentsInChildren<Pickup>())
                Console.WriteLine("   piece " + p.name + " at " + p.transform.position + (p.attachedLockSpot != null ? " in " + p.attachedLockSpot.name
                    : PickupManager.Singleton.targetPickup == p ? " held" : " loose"));
            var stars = WinStars.Singleton.winStars.Where(s => s.gameObject.activeSelf).ToList();
            // Prints the last trigger each shown star received.
            Console.WriteLine("   stars: " + stars.Count + " shown, " + string.Join(", ", stars.Select(s => s.triggers.LastOrDefault()))
                + (WinStars.Singleton.GetHasWon() ? "; room won" : ""));
        }
        Console.WriteLine("   sounds and loops started: " + (started.Count == 0 ? "none" : string.Join(", ", started)));
        // Cleared here, so each report lists only what started since the previous one.
        started.Clear();
        // Only looping sources above zero volume are listed.
        Console.WriteLine("   loops playing: " + string.Join(", ", playing.Keys.Where(s => s.loop && s.volume > 0f).Select(s => s.clip.name + " at volume " + s.volume.ToString("0.00"))));
        // First throws if no cursor child is active.
        Console.WriteLine("   cursor: " + GameMenuManager.Singleton.cursorChildArray.First(c => c.activeSelf).name);
        if (File.GetLastWriteTimeUtc(saveFile) != saveWritten)
        {
            // A year after 1601 means the file already existed at the last check, so it was
            // overwritten rather than created.
            Console.WriteLine(File.Exists(saveFile) && saveWritten.Year > 1601 ? "   save written" : "   save created");
            saveWritten = File.GetLastWriteTimeUtc(saveFile);
        }
    }

    // ---- the scene, as its file would set it up ----

    static GameObject Obj(string name, GameObject parent = null, float x = 0, float y = 0)
    {
        var g = new GameObject(name);
        // The parent is set without keeping world position, and the world position is set after
        // that, so x and y are world coordinates and z is 0.
        g.transform.SetParent((parent ?? root).transform, false);
        g.transform.position = new Vector3(x, y);
        return g;
    }

    /// <summary>A world button with a collider, whose onPress calls target.method; it tints its own sprite
    /// unless other sprites are given.</summary>
    static GameObject Button(GameObject g, Object target, string method, params SpriteRenderer[] sprites)
    {
        var button = g.AddComponent<WorldUIButton>();
        // With no sprites given, the button tints a SpriteRenderer added to its own object.
        if (sprites.Length == 0) sprites = new[] { g.AddComponent<SpriteRenderer>() };
        button.targets = sprites.Select(sr => new WorldUIButtonTarget { sr = sr, restColour = Color.white, hoverColour = Color.green }).ToArray();
        g.AddComponent<BoxCollider2D>();
        button.onPress.AddPersistentListener(target, method);
        return g;
    }

    /// <summary>
    /// Finds only non-public instance fields declared on the object's runtime type. A wrong name
    /// makes GetField return null, and SetValue then throws.
    /// </summary>
    static void SetPrivate(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);

    /// <summary>
    /// One second of mono audio: 44100 samples at 44100 Hz.
    /// </summary>
    static AudioClip Clip(string name) => AudioClip.Create(name, 44100, 1, 44100, false);

    /// <summary>
    /// Nine flags with only index i set. An i outside 0 to 8, such as -1, gives all false. The menu
    /// uses layer 0, and room i uses layer i + 1, so rooms 0 to 2 take layers 1 to 3.
    /// </summary>
    static bool[] Layer(int i) => Enumerable.Range(0, 9).Select(l => l == i).ToArray();

    static void BuildGameScene()
    {
        root = new GameObject("GameScene");
        // Kept inactive so no component's Awake runs before its fields below are filled.
        root.SetActive(false);
        prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);

        var utility = Obj("Utility").AddComponent<Utility>();
        utility.savePath = "save.json";
        utility.cameraTexture = new RenderTexture(1920, 1080, 0);
        utility.canvas = Obj("Canvas").AddComponent<RectTransform>();
        utility.canvas.sizeDelta = new Vector2(1920, 1080);
        utility.outputRect = Obj("Output", utility.canvas.gameObject).AddComponent<RectTransform>();
        utility.outputRect.anchorMin = Vector2.zero;
        utility.outputRect.anchorMax = Vector2.one;
        utility.outputRect.sizeDelta = Vector2.zero;
        utility.roomTypes = ScriptableObject.CreateInstance<RoomTypes>();
        // One RoomType per value of RoomTypeEnum.
        utility.roomTypes.types = Enum.GetValues(typeof(RoomTypeEnum)).Cast<RoomTypeEnum>().Select(t => new RoomTypes.RoomType
            { mapCenter = Color.white, mapCenter_hovered = Color.green, mapBackground = Color.blue, mapBackground_hovered = Color.green }).ToArray();
        utility.mapMarkerColourPool = new[] { new Utility.ColourPair { center_mainCol = Color.green, center_highlightCol = Color.white, mainCol = Color.black, highlightCol = Color.white } };

        var audio = Obj("Audio");
        var sounds = ScriptableObject.CreateInstance<SoundGroup>();
        // The names the game's own code plays by, among them the pieces' Pickup and Place sounds
        // set in Room.
        sounds.sounds = new[] { "UI_Blip", "UI_Map_Propogate", "ShutterStart", "ShutterEnd", "Pickup", "Place" }
            .Select(n => new Sound { name = n, clips = new[] { Clip(n) }, volume = 1f, pitch = 1f }).ToArray();
        audio.AddComponent<AudioManager>().soundGroups = new[] { sounds };
        // Nine loops, Music0 to Music8, one for each of the nine flags Layer builds.
        string[] music = Enumerable.Range(0, 9).Select(i => "Music" + i).ToArray();
        var loops = ScriptableObject.CreateInstance<LoopingSoundGroup>();
        loops.sounds = music.Select(n => new LoopingSound { name = n, clip = Clip(n), volume = 1f, category = LoopCategory.LOOP_MUSIC }).ToArray();
        audio.AddComponent<LoopingAudioManager>().loopingSoundGroups = new[] { loops };

        var camera = Obj("Main Camera");
        // At z = -10 the camera sits in front of every object Obj places at z = 0.
        camera.transform.position = new Vector3(0, 0, -10);
        // The tag is what lets Camera.main find this camera.
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        camera.AddComponent<Animator>();
        camera.AddComponent<CameraMovement>().pickupBounds = new Vector2(8, 4.5f);
        var musicManager = camera.AddComponent<MusicManager>();
        musicManager.loopNames = music;
        musicManager.profileWhenMenuOpen.layers = Layer(0);
        musicManager.zoomedInProfile.layers = Layer(-1);

        var grid = Obj("Grid").AddComponent<GridManager>();
        grid.roomTypes = utility.roomTypes;
        grid.worldGridParent = Obj("World").transform;
        grid.roomSpacing = Vector2.one;
        grid.roomBackgroundColourToChange = Obj("Background").AddComponent<SpriteRenderer>();
        for (int i = 0; i < 3; i++)
            Obj("Cell" + i, grid.gameObject, i, 0).AddComponent<GridCell>().roomPrefab = Room(i);
        var left = Obj("LeftArrow", null, -7, 0);
        grid.leftRoomArrow = Button(left, left.AddComponent<WorldUIFunctions>(), nameof(WorldUIFunctions.Button_TravelLeft));
        var right = Obj("RightArrow", null, 7, 0);
        grid.rightRoomArrow = Button(right, right.AddComponent<WorldUIFunctions>(), nameof(WorldUIFunctions.Button_TravelRight));

        var map = Obj("Map").AddComponent<GeneratedMap>();
        map.cellSpacing = 2f;
        map.popInSpeed = 2f;
        map.popInDelay = 0.2f;
        // At y = 100, level with MapView, the menu's camera position for the map.
        map.generatedMapNodesParent = Obj("MapNodes", null, 0, 100).transform;
        map.currentRoomWhiteBackground = Obj("CurrentRoom", map.generatedMapNodesParent.gameObject).transform;
        map.disableWhenMapOpen = new[] { grid.worldGridParent.gameObject };
        // Made under the inactive prefabs object, so only the copies the map makes are live.
        var marker = Obj("MapMarker", prefabs);
        var node = marker.AddComponent<MapNode>();
        node.positionToModulate = Obj("Bob", marker).transform;
        node.circleSr = Obj("Circle", node.positionToModulate.gameObject).AddComponent<SpriteRenderer>();
        node.backgroundSr = Obj("Back", node.positionToModulate.gameObject).AddComponent<SpriteRenderer>();
        // The marker's button tints its circle and background rather than a sprite of its own.
        Button(marker, node, nameof(MapNode.TraverseToRoom), node.circleSr, node.backgroundSr);
        map.mapMarkerPrefab = marker;

        var menu = Obj("Menu").AddComponent<GameMenuManager>();
        var m = menu.gameObject;
        var cursor = Obj("Cursor", m);
        menu.cursorChildArray = new[] { Obj("Pointing", cursor), Obj("Reaching", cursor), Obj("Grabbing", cursor) };
        // Camera positions for title, map and settings at y = 50, 100 and 150.
        menu.menuScreenCameraPositions = new[] { Obj("TitleView", m, 0, 50).transform, Obj("MapView", m, 0, 100).transform, Obj("SettingsView", m, 0, 150).transform };
        var volume = Obj("VolumeSlider", m).AddComponent<Slider>();
        volume.onValueChanged.AddPersistentListener(menu, nameof(GameMenuManager.SliderVolume_ChangeValue));
        var musicSlider = Obj("MusicSlider", m).AddComponent<Slider>();
        musicSlider.onValueChanged.AddPersistentListener(menu, nameof(GameMenuManager.SliderMusic_ChangeValue));
        menu.vSyncOnText = Obj("VSyncOn", m);
        menu.vSyncOffText = Obj("VSyncOff", m);
        menu.fullscreenOnText = Obj("FullscreenOn", m);
        menu.fullscreenOffText = Obj("FullscreenOff", m);
        // These fields are non-public, so they are set by reflection.
        SetPrivate(menu, "cursor", cursor);
        SetPrivate(menu, "volumeSlider", volume);
        SetPrivate(menu, "musicSlider", musicSlider);
        // At y = 47, just below TitleView at 50.
        Button(Obj("MapButton", m, 0, 47), menu, nameof(GameMenuManager.Button_MenuMap));

        var stars = Obj("WinStars").AddComponent<WinStars>();
        // Four stars, each with a RectTransform and an Animator.
        stars.winStars = Enumerable.Range(0, 4).Select(i =>
        {
            var star = Obj("Star" + i, stars.gameObject);
            star.AddComponent<RectTransform>();
            return star.AddComponent<Animator>();
        }).ToArray();
        stars.onCompleteAnimator = Obj("Complete", stars.gameObject).AddComponent<Animator>();
        stars.middlePanel = Obj("Panel", stars.gameObject).AddComponent<RectTransform>();
        stars.spritePadding = 50f;

        Obj("PickupManager").AddComponent<PickupManager>();
    }

    /// <summary>A room prefab: its configuration, one lock spot, one piece for it and the win case.</summary>
    static GameObject Room(int i)
    {
        // Built under prefabs, so this copy stays inactive; GridManager instantiates it when the
        // room is entered.
        var room = Obj("Room" + i, prefabs);
        var config = room.AddComponent<RoomConfiguration>();
        // Red grows with the index: room 0 gets (0, 0.6, 0.4) and room 2 gets (0.4, 0.6, 0.4).
        config.backgroundColour = new Color(0.2f * i, 0.6f, 0.4f);
        config.musicProfile.layers = Layer(i + 1);
        // The spot sits at x = 3 and the piece at x = -3, so Main drags the piece six units.
        var spot = Obj("Spot", room, 3, 0).AddComponent<LockSpot>();
        spot.gameObject.AddComponent<BoxCollider2D>();
        var piece = Obj("Piece", room, -3, 0).AddComponent<Pickup>();
        piece.lockable = true;
        piece.pickupSound = "Pickup";
        piece.putdownSound = "Place";
        piece.gameObject.AddComponent<SpriteRenderer>().sprite = Sprite.Create(new Texture2D(100, 100), new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f));
        piece.gameObject.AddComponent<BoxCollider2D>();
        // One configuration with one case, whose single requirement names this spot and pickup
        // index 0.
        Obj("Win", room).AddComponent<WinConfigurations>().winConditions = new[]
        {
            new WinConfiguration { cases = new[] { new WinCondition_FillLockspots
            {
                winTriggerType = WinConditionRequirements.Win_SPECIFIC_LOCKSPOTS,
                requirements = new[] { new LockSpotWinCondition { lockSpot = spot, pickupIndex = 0 } },
            } } },
        };
        return room;
    }
}
