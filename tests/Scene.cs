/*
 * Test scaffolding that builds scenes the way the engine loads them. Each Scene resets the engine,
 * points persistent data at a fresh temp folder and resets SaveManager. It then collects objects
 * under an inactive root and a never-active prefab holder. GameScene wires the full game scene and
 * returns its parts as a World. Play activates the root, and static helpers drive input and
 * inspect audio by clip name. The order is fixed: build everything, then Play, then run frames,
 * since objects added under the inactive root do not wake before then.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds a scene for a test as the engine would load one: objects under an inactive root, fields set,
/// then Play() activates it. Prefab templates live under a holder that is never active.
/// </summary>
public sealed class Scene
{
    /// <summary>
    /// The file name is relative to the persistent data path. Both SaveManager and Utility get it.
    /// </summary>
    public const string SavePath = "save.json";
    public readonly GameObject root = new GameObject("Scene");
    public readonly GameObject prefabs = new GameObject("Prefabs");

    public Scene()
    {
        Engine.Reset();
        // A new GUID folder per Scene keeps one test's save file from being read by the next. "N"
        // formats the GUID without dashes.
        string dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Engine.SetPersistentDataPath(dir);
        // The save state is reset against the new folder before any scene object exists.
        SaveManager.ResetData(SavePath);
        root = new GameObject("Scene");
        // Objects added under root stay asleep until Play.
        root.SetActive(false);
        prefabs = new GameObject("Prefabs");
        // The holder is never activated, so templates never wake. Only clones made from them do.
        prefabs.SetActive(false);
    }

    public string SaveFile => Path.Combine(Application.persistentDataPath, SavePath);

    /// <summary>The save file's text as it is on disk now.</summary>
    public static string SavedText => File.ReadAllText(Path.Combine(Application.persistentDataPath, SavePath));

    /// <summary>A new object under the parent (the scene root when none is given).</summary>
    public GameObject Obj(string name, GameObject parent = null, Vector3 position = default)
    {
        var g = new GameObject(name);
        // Passing false keeps local values on parenting. The position is then set in world space,
        // not relative to the parent.
        g.transform.SetParent((parent ?? root).transform, false);
        g.transform.position = position;
        return g;
    }

    /// <summary>
    /// The name defaults to the type name, so for example Add&lt;PickupManager&gt;() is named
    /// "PickupManager".
    /// </summary>
    public T Add<T>(string name = null, GameObject parent = null, Vector3 position = default) where T : Component =>
        Obj(name ?? typeof(T).Name, parent, position).AddComponent<T>();

    /// <summary>A prefab template: its clones wake, it never does.</summary>
    public GameObject Prefab(string name) => Obj(name, prefabs);

    /// <summary>
    /// Activation runs Awake and OnEnable for everything under root. Start follows on the next
    /// frame, which is why callers run frames afterwards.
    /// </summary>
    public void Play() => root.SetActive(true);

    public static void Frames(int count = 1) => Engine.Frames(count);

    /// <summary>Presses and releases a key over two frames.</summary>
    public static void Tap(KeyCode key)
    {
        // The key is held for one frame and released in the next, so code that checks for a press
        // or a release each sees one frame.
        Engine.PressKey(key);
        Engine.Frame();
        Engine.ReleaseKey(key);
        Engine.Frame();
    }

    /// <summary>
    /// The texture is 100 pixels square at 100 pixels per unit, and the rect is 100 times units on
    /// a side. Units of 0.8 therefore gives a 0.8-unit sprite, pivoted at its centre.
    /// </summary>
    public static Sprite Sprite(float units = 1f) => UnityEngine.Sprite.Create(new Texture2D(100, 100), new Rect(0, 0, 100 * units, 100 * units), new Vector2(0.5f, 0.5f), 100f);

    /// <summary>
    /// One second of mono audio at 44100 Hz with no data written. The name is what the audio checks
    /// match on.
    /// </summary>
    public static AudioClip Clip(string name) => AudioClip.Create(name, 44100, 1, 44100, false);

    /// <summary>The scene's sounds and loops, each with one blank clip.</summary>
    public void Audio(string[] sounds, params (string name, LoopCategory category)[] loops)
    {
        // Builds one group of one-shot sounds, each with a single clip.
        var audio = Add<AudioManager>();
        var group = ScriptableObject.CreateInstance<SoundGroup>();
        group.sounds = Array.ConvertAll(sounds, n => new Sound { name = n, clips = new[] { Clip(n) }, volume = 1f, pitch = 1f });
        audio.soundGroups = new[] { group };
        var looping = Add<LoopingAudioManager>();
        var loopGroup = ScriptableObject.CreateInstance<LoopingSoundGroup>();
        // Loops keep the category passed in. GameScene passes the music loops as LOOP_MUSIC.
        loopGroup.sounds = Array.ConvertAll(loops, l => new LoopingSound { name = l.name, clip = Clip(l.name), volume = 1f, category = l.category });
        looping.loopingSoundGroups = new[] { loopGroup };
    }

    /// <summary>Adds sounds and loops, each with one blank clip, to the scene's audio groups.</summary>
    public void MoreAudio(string[] sounds, params string[] loops)
    {
        // Must follow Audio or GameScene, since it extends their first groups. The lookup includes
        // inactive objects because root is still inactive.
        var g = root.GetComponentInChildren<AudioManager>(true).soundGroups[0];
        g.sounds = g.sounds.Concat(sounds.Select(n => new Sound { name = n, clips = new[] { Clip(n) }, volume = 1, pitch = 1 })).ToArray();
        var l = root.GetComponentInChildren<LoopingAudioManager>(true).loopingSoundGroups[0];
        // Loops added here keep the default category.
        l.sounds = l.sounds.Concat(loops.Select(n => new LoopingSound { name = n, clip = Clip(n), volume = 1 })).ToArray();
    }

    /// <summary>The main camera, with CameraMovement, at z = -10.</summary>
    public Camera MainCamera()
    {
        var cam = Add<Camera>("Main Camera", null, new Vector3(0, 0, -10));
        // The tag makes Camera.main find it once the scene is active. MouseAt and CloseShutter
        // rely on that.
        cam.tag = "MainCamera";
        cam.gameObject.AddComponent<CameraMovement>();
        cam.gameObject.AddComponent<Animator>();
        return cam;
    }

    /// <summary>Loops that are playing, by clip name.</summary>
    public static bool LoopPlaying(string name)
    {
        foreach (var s in UnityEngine.Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None))
            if (s.loop && s.isPlaying && s.clip != null && s.clip.name == name && s.volume > 0f) return true;
        return false;
    }

    /// <summary>Whether a one-shot sound with this clip name is playing.</summary>
    public static bool SoundPlayed(string name)
    {
        foreach (var s in UnityEngine.Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None))
            if (!s.loop && s.isPlaying && s.clip != null && s.clip.name == name) return true;
        return false;
    }

    /// <summary>The game scene's pieces, as GameScene() wires them.</summary>
    public sealed class World
    {
        public Utility utility;
        public Camera camera;
        public CameraMovement cameraMovement;
        public MusicManager music;
        public GridManager grid;
        public GeneratedMap map;
        public GameMenuManager menu;
        public WinStars stars;
        public PickupManager pickups;
        public SpriteRenderer background;
        public GameObject leftArrow, rightArrow, cursor;
        public Slider volumeSlider, musicSlider, mapSlider;
        public GameObject[] cursorChildren, settingsElements;
        public GameObject vSyncOn, vSyncOff, fullscreenOn, fullscreenOff;
    }

    /// <summary>
    /// These are the one-shot names every game scene gets. The pickup and button tests expect
    /// Pickup and UI_Blip among them.
    /// </summary>
    public static readonly string[] GameSounds = { "UI_Blip", "UI_Map_Propogate", "CameraZoomClick", "ShutterStart", "ShutterEnd", "Pickup", "Place" };
    /// <summary>
    /// Nine music loops, one for each of the nine layer flags in the music profiles below.
    /// </summary>
    public static readonly string[] MusicLoops = { "Music0", "Music1", "Music2", "Music3", "Music4", "Music5", "Music6", "Music7", "Music8" };

    /// <summary>
    /// The game scene: Utility, the main camera (CameraMovement, Animator, MusicManager), the grid with one
    /// cell a room prefab in a row from x = 0, the map with its marker prefab, the menus and cursor, the win
    /// stars, the audio managers and PickupManager. Screen, render texture and canvas are 1920x1080, so a
    /// screen pixel maps straight onto the main camera.
    /// </summary>
    public World GameScene(params GameObject[] roomPrefabs)
    {
        var w = new World();
        UnityEngine.SceneManagement.SceneManager.LoadScene("GameScene");   // MusicManager reads the scene's name
        var sounds = new System.Collections.Generic.List<string>(GameSounds);
        // Every music loop is tagged as music.
        var loops = Array.ConvertAll(MusicLoops, n => (n, LoopCategory.LOOP_MUSIC));
        Audio(sounds.ToArray(), loops);

        w.utility = Add<Utility>();
        w.utility.savePath = SavePath;
        w.utility.cameraTexture = new RenderTexture(1920, 1080, 0);
        var canvas = Obj("Canvas").AddComponent<RectTransform>();
        // The canvas is 1920 by 1080, matching the render texture. The output rect stretches to
        // fill it, with anchors at 0 and 1 and no size offset.
        canvas.sizeDelta = new Vector2(1920, 1080);
        w.utility.canvas = canvas;
        var output = Obj("Output", canvas.gameObject).AddComponent<RectTransform>();
        output.anchorMin = Vector2.zero;
        output.anchorMax = Vector2.one;
        output.sizeDelta = Vector2.zero;
        w.utility.outputRect = output;
        w.utility.roomTypes = ScriptableObject.CreateInstance<RoomTypes>();
        // Four room types whose colours step by index over four. For example, type 2 has a centre
        // colour of (0.5, 0, 0) and a background of (0, 0, 0.5).
        w.utility.roomTypes.types = new RoomTypes.RoomType[4];
        for (int i = 0; i < 4; i++)
            w.utility.roomTypes.types[i] = new RoomTypes.RoomType { mapCenter = new Color(i / 4f, 0, 0), mapCenter_hovered = new Color(i / 4f, 1, 0), mapBackground = new Color(0, 0, i / 4f), mapBackground_hovered = new Color(0, 1, i / 4f) };
        w.utility.mapMarkerColourPool = new[]
        {
            new Utility.ColourPair { center_mainCol = Color.green, center_highlightCol = Color.white, mainCol = Color.blue, highlightCol = Color.white },
            new Utility.ColourPair { center_mainCol = Color.red, center_highlightCol = Color.white, mainCol = Color.black, highlightCol = Color.white },
        };

        w.camera = MainCamera();
        w.cameraMovement = w.camera.GetComponent<CameraMovement>();
        w.music = w.camera.gameObject.AddComponent<MusicManager>();
        // The names are cloned so that changes to the manager's array cannot reach the shared
        // static list.
        w.music.loopNames = (string[])MusicLoops.Clone();
        // With the menu open, only the first loop's layer is on. Zoomed in, only the second is on.
        w.music.profileWhenMenuOpen.layers = new[] { true, false, false, false, false, false, false, false, false };
        w.music.zoomedInProfile.layers = new[] { false, true, false, false, false, false, false, false, false };

        w.grid = Add<GridManager>("Grid");
        w.grid.roomTypes = w.utility.roomTypes;
        w.grid.worldGridParent = Obj("World").transform;
        // Cells sit one unit apart, one per room prefab, at x equal to their index.
        w.grid.roomSpacing = Vector2.one;
        w.background = Add<SpriteRenderer>("Background");
        w.grid.roomBackgroundColourToChange = w.background;
        w.grid.leftRoomArrow = w.leftArrow = Obj("LeftArrow");
        w.grid.rightRoomArrow = w.rightArrow = Obj("RightArrow");
        for (int i = 0; i < roomPrefabs.Length; i++)
            Add<GridCell>("Cell" + i, w.grid.gameObject, new Vector3(i, 0, 0)).roomPrefab = roomPrefabs[i];

        w.map = Add<GeneratedMap>("Map");
        w.map.cellSpacing = 2f;
        w.map.popInSpeed = 2f;
        w.map.popInDelay = 0.2f;
        // Map nodes sit at y 100, the same height as the MapView camera position set on the menu.
        w.map.generatedMapNodesParent = Obj("MapNodes", null, new Vector3(0, 100, 0)).transform;
        w.map.currentRoomWhiteBackground = Obj("CurrentRoom", w.map.generatedMapNodesParent.gameObject).transform;
        w.mapSlider = Add<Slider>("MapSlider");
        w.map.mapSlider = w.mapSlider;
        w.map.disableWhenMapOpen = new[] { w.grid.worldGridParent.gameObject };
        w.map.enableWhenMapOpen = new[] { Obj("MenuBackdrop") };
        var marker = Prefab("MapMarker");
        var node = marker.AddComponent<MapNode>();
        // The circle and background renderers hang off a child transform, so the node can move
        // that child without moving its collider.
        node.positionToModulate = Obj("Bob", marker).transform;
        node.circleSr = Obj("Circle", node.positionToModulate.gameObject).AddComponent<SpriteRenderer>();
        node.backgroundSr = Obj("Back", node.positionToModulate.gameObject).AddComponent<SpriteRenderer>();
        marker.AddComponent<BoxCollider2D>();
        var markerButton = marker.AddComponent<WorldUIButton>();
        markerButton.targets = new[] { new WorldUIButtonTarget { sr = node.circleSr }, new WorldUIButtonTarget { sr = node.backgroundSr } };
        // Pressing a marker calls TraverseToRoom on its node. Enter calls that method directly
        // instead.
        markerButton.onPress.AddPersistentListener(node, nameof(MapNode.TraverseToRoom));
        w.map.mapMarkerPrefab = marker;

        w.menu = Add<GameMenuManager>("Menu");
        var menuObj = w.menu.gameObject;
        w.cursor = Obj("Cursor", menuObj);
        // The order is Pointing, Reaching, Grabbing. Tests index cursorChildren by position to
        // check which one is shown.
        w.cursorChildren = new[] { Obj("Pointing", w.cursor), Obj("Reaching", w.cursor), Obj("Grabbing", w.cursor) };
        w.menu.cursorChildArray = w.cursorChildren;
        // The title, map and settings views sit at y 50, 100 and 150.
        w.menu.menuScreenCameraPositions = new[] { Obj("TitleView", menuObj, new Vector3(0, 50)).transform, Obj("MapView", menuObj, new Vector3(0, 100)).transform, Obj("SettingsView", menuObj, new Vector3(0, 150)).transform };
        w.volumeSlider = Add<Slider>("VolumeSlider", menuObj);
        // Slider changes reach the menu through persistent listeners, as a scene file would store
        // them.
        w.volumeSlider.onValueChanged.AddPersistentListener(w.menu, nameof(GameMenuManager.SliderVolume_ChangeValue));
        w.musicSlider = Add<Slider>("MusicSlider", menuObj);
        w.musicSlider.onValueChanged.AddPersistentListener(w.menu, nameof(GameMenuManager.SliderMusic_ChangeValue));
        w.menu.onlyEnableOnMap = new[] { Obj("MapOnly", menuObj) };
        w.menu.onlyEnableOnSettings = new[] { Obj("SettingsOnly", menuObj) };
        w.settingsElements = new[] { Obj("Setting0", menuObj), Obj("Setting1", menuObj) };
        w.menu.settingsMenuElementsReference = w.settingsElements;
        w.menu.vSyncOnText = w.vSyncOn = Obj("VSyncOn", menuObj);
        w.menu.vSyncOffText = w.vSyncOff = Obj("VSyncOff", menuObj);
        w.menu.fullscreenOnText = w.fullscreenOn = Obj("FullscreenOn", menuObj);
        w.menu.fullscreenOffText = w.fullscreenOff = Obj("FullscreenOff", menuObj);
        w.menu.vSyncJolt = Add<Animator>("VSyncJolt", menuObj);
        w.menu.fullscreenJolt = Add<Animator>("FullscreenJolt", menuObj);
        // These three fields are private on the menu, so reflection sets them.
        SetField(w.menu, "cursor", w.cursor);
        SetField(w.menu, "volumeSlider", w.volumeSlider);
        SetField(w.menu, "musicSlider", w.musicSlider);

        w.stars = Add<WinStars>("WinStars");
        // Four star animators, each given a RectTransform.
        w.stars.winStars = new Animator[4];
        for (int i = 0; i < 4; i++)
        {
            var star = Obj("Star" + i, w.stars.gameObject);
            star.AddComponent<RectTransform>();
            w.stars.winStars[i] = star.AddComponent<Animator>();
        }
        w.stars.onCompleteAnimator = Add<Animator>("Complete", w.stars.gameObject);
        w.stars.middlePanel = Obj("Panel", w.stars.gameObject).AddComponent<RectTransform>();
        w.stars.spritePadding = 50f;

        w.pickups = Add<PickupManager>();
        return w;
    }

    /// <summary>Sets a private serialized field, as the scene file would.</summary>
    public static void SetField(object target, string field, object value) =>
        target.GetType().GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance).SetValue(target, value);

    /// <summary>Moves the mouse onto a world point as the main camera sees it.</summary>
    public static void MouseAt(Vector3 world) => Engine.MoveMouse(Camera.main.WorldToScreenPoint(world));

    /// <summary>A left click at a world point: pressed in one frame, released in the next.</summary>
    public static void Click(Vector3 world)
    {
        MouseAt(world);
        // The mouse is moved and pressed in the same frame, so hover and press arrive together.
        Engine.PressMouse();
        Engine.Frame();
        Engine.ReleaseMouse();
        Engine.Frame();
    }

    /// <summary>A room prefab with its RoomConfiguration.</summary>
    public GameObject Room(string name, Color background = default)
    {
        var room = Prefab(name);
        // Each room prefab carries a RoomConfiguration holding its background colour.
        room.AddComponent<RoomConfiguration>().backgroundColour = background;
        return room;
    }

    /// <summary>Fires the shutter's animation event once it has been triggered, as the engine's animator would.</summary>
    public static void CloseShutter()
    {
        // The shutter's animation event is stood in for by sending its camera update message
        // directly. The frame after it lets the move take effect.
        Camera.main.SendMessage("UpdateCameraPosition");
        Engine.Frame();
    }
}
