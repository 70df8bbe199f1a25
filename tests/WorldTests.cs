/*
 * Drives the whole game scene through menus, travel, the map and saving, checking camera
 * positions, UI state and the JSON save file. Build wires seven menu buttons onto the camera so a
 * test clicks them by index, and Saved reads the save file back through JsonUtility so persisted
 * settings are checked apart from the live SaveManager. Each test starts from a new Scene; the
 * start test builds a second one over the first's saved JSON to play a later session.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

public class WorldTests
{
    /// <summary>The save file's rooms and settings, read back.</summary>
    [Serializable]
    class SavedFile { public List<SaveRoomMapEntry> rooms; public float soundVolume, musicVolume; public bool vSyncOn, fullscreen; }

    static SavedFile Saved(Scene s) => JsonUtility.FromJson<SavedFile>(File.ReadAllText(s.SaveFile));
    /// <summary>
    /// Looks a room up by the x of its key, since the save stores rooms as a list of entries.
    /// </summary>
    static RoomSaveData SavedRoom(Scene s, int x) => Saved(s).rooms.Find(r => r.key.x == x).value;

    /// <summary>A world button on g calling target.method (with a fixed int if given), as the scene wires it.</summary>
    static GameObject Button(GameObject g, UnityEngine.Object target, string method, int arg = -1)
    {
        g.AddComponent<BoxCollider2D>();
        var b = g.AddComponent<WorldUIButton>();
        b.targets = new[] { new WorldUIButtonTarget { sr = g.AddComponent<SpriteRenderer>() } };
        // A negative arg means a parameterless listener; 0 and above bind that int as a fixed
        // argument.
        if (arg < 0) b.onPress.AddPersistentListener(target, method); else b.onPress.AddPersistentListener(target, method, arg);
        return g;
    }

    /// <summary>The game scene with its menu buttons on the camera: Title, Map, Settings, VSync, Fullscreen, Reset, ToggleMap.</summary>
    static (Scene.World, GameObject[]) Build(Scene s, params GameObject[] rooms)
    {
        var w = s.GameScene(rooms);
        var m = w.menu;
        var calls = new (UnityEngine.Object, string, int)[] { (m, "Button_MenuTitle", -1), (m, "Button_MenuMap", -1), (m, "Button_MenuSettings", -1),
            (m, "Button_ToggleVSync", 0), (m, "Button_ToggleFullscreen", 1), (m, "Button_ResetSave", -1), (w.map, "ToggleMap", -1) };
        // Button i sits at x = 2i - 8, y = 4 under the camera, so the seven span x = -8 to 4 and
        // move with it; the array keeps that order, b[0] Title through b[6] ToggleMap.
        return (w, calls.Select((c, i) => Button(s.Obj(c.Item2, w.camera.gameObject, new Vector3(2 * i - 8, 4)), c.Item1, c.Item2, c.Item3)).ToArray());
    }

    /// <summary>
    /// x indexes markers in hierarchy order.
    /// </summary>
    static GameObject Marker(Scene.World w, int x) => w.map.generatedMapNodesParent.GetComponentsInChildren<MapNode>()[x].gameObject;

    /// <summary>
    /// Counts sources playing a clip of that name; the null-conditional keeps sources with no clip
    /// out of the count.
    /// </summary>
    static int Playing(string clip) => UnityEngine.Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None).Count(a => a.isPlaying && a.clip?.name == clip);

    [Fact]
    public void StartWritesAFreshSaveOrResumesFromOne()
    {
        var s = new Scene();
        var w = s.GameScene(s.Room("R0"), s.Room("R1"), s.Room("R2"));
        s.Play();
        Scene.Frames();
        // A fresh save leaves only the first room unlocked.
        Assert.Equal(new[] { false, true, true }, Saved(s).rooms.OrderBy(r => r.key.x).Select(r => r.value.locked));
        Assert.Equal(3, w.map.generatedMapNodesParent.GetComponentsInChildren<MapNode>().Length);
        Assert.Equal(CurrentMenu.Title, w.menu.GetCurrentMenu());
        Assert.Equal(new Vector3(0, 50, -10), w.camera.transform.position);
        Assert.True(w.vSyncOn.activeSelf && w.fullscreenOn.activeSelf && w.volumeSlider.value == 1f);

        // The save a later session leaves: column 2 unlocked, a win, a key and changed settings.
        w.grid.gridDictionary[new Vector2Int(2, 0)].saveData.locked = false;
        w.grid.gridDictionary[Vector2Int.zero].saveData.winsCompleted[1] = true;
        SaveManager.keyPhone = true;
        SaveManager.musicVolume = .4f;
        SaveManager.vSyncOn = SaveManager.fullscreen = false;
        SaveManager.SaveNow();
        string json = File.ReadAllText(s.SaveFile);
        // A new Scene given the saved JSON plays the later session from it.
        s = new Scene();
        File.WriteAllText(s.SaveFile, json);
        w = s.GameScene(s.Room("R0"), s.Room("R1"), s.Room("R2"));
        s.Play();
        Scene.Frames();
        // The session resumes in the unlocked column 2; the map highlight at x = 4 is 2 units per
        // column, as column 1 gives x = 2 in the travel test.
        Assert.Equal(new Vector2Int(2, 0), w.grid.currentRoomCoordinate);
        Assert.Equal(new Vector3(4, 0), w.map.currentRoomWhiteBackground.localPosition);
        Assert.True(w.grid.gridDictionary[Vector2Int.zero].saveData.winsCompleted[1] && SaveManager.keyPhone);
        Assert.Equal(.4f, w.musicSlider.value);
        // The saved vSync and fullscreen settings reach QualitySettings and Screen as well as the
        // toggles.
        Assert.True(QualitySettings.vSyncCount == 0 && w.vSyncOff.activeSelf && w.fullscreenOff.activeSelf && !Screen.fullScreen);
        Assert.Equal(1829, Screen.width);
    }

    [Fact]
    public void TravelSwapsRoomsBehindTheShutterAndRebuildsAWonRoomSolved()
    {
        var s = new Scene();
        var r0 = s.Room("R0", Color.blue);
        var spot = s.Obj("Spot", r0, new Vector3(2, 0)).AddComponent<LockSpot>();
        s.Obj("Piece", r0, new Vector3(-3, -2)).AddComponent<Pickup>().index = 3;
        // Requires the index-3 piece on the spot; listed twice so stars 0 and 1 both show and star
        // 2 stays hidden.
        var win = new WinConfiguration { cases = new[] { new WinCondition_FillLockspots { requirements = new[] { new LockSpotWinCondition { lockSpot = spot, pickupIndex = 3 } } } }, onWinFunction = new UnityEvent() };
        s.Obj("Win", r0).AddComponent<WinConfigurations>().winConditions = new[] { win, win };
        var (w, b) = Build(s, r0, s.Room("R1", Color.red), s.Room("R2"));
        w.utility.DEBUG_MODE = true;
        w.rightArrow.transform.position = new Vector3(7, 0);
        var travel = w.rightArrow.AddComponent<WorldUIFunctions>();
        Button(w.rightArrow, travel, "Button_TravelRight");
        var reset = Button(s.Obj("Reset", null, new Vector3(7, 3)), travel, "Button_ResetRoom");
        s.Play();
        Scene.Frames();

        Scene.Click(b[1].transform.position);   // the map menu, then a map node
        Engine.Run(1f);
        // Clicking marker 0 starts the shutter; CloseShutter completes it so the room is loaded.
        Scene.Click(Marker(w, 0).transform.position);
        Assert.Contains("Shutter", w.camera.GetComponent<Animator>().triggers);
        Scene.CloseShutter();
        var first = w.grid.gridDictionary[Vector2Int.zero].loadedObject;
        Assert.Same(w.grid.worldGridParent, first.transform.parent);
        Assert.Equal(Color.blue, w.background.color);
        // Column 0 has no left neighbour, so only the right arrow shows.
        Assert.True(!w.leftArrow.activeSelf && w.rightArrow.activeSelf && w.grid.worldGridParent.gameObject.activeSelf);
        Assert.True(w.stars.winStars[1].gameObject.activeSelf && !w.stars.winStars[2].gameObject.activeSelf);
        Assert.Equal("InstantLock", w.stars.winStars[0].triggers.Last());

        Scene.Tap(KeyCode.Return);   // debug win: saved, with the next room unlocked
        // Winning column 0 unlocks column 1 only.
        Assert.True(SavedRoom(s, 0).winsCompleted[0] && !SavedRoom(s, 1).locked && SavedRoom(s, 2).locked);

        Scene.Click(w.rightArrow.transform.position);
        Scene.CloseShutter();
        // Leaving destroys the previous room's object.
        Assert.True(first == null);
        Assert.Equal(Color.red, w.background.color);
        Assert.True(w.leftArrow.activeSelf && w.rightArrow.activeSelf && !w.stars.winStars[0].gameObject.activeSelf);
        Assert.Equal(new Vector3(2, 0), w.map.currentRoomWhiteBackground.localPosition);

        Scene.Tap(KeyCode.LeftArrow);   // debug travel back: the won room is rebuilt solved a frame later
        Camera.main.SendMessage("UpdateCameraPosition");
        var spot0 = w.grid.gridDictionary[Vector2Int.zero].loadedObject.GetComponentInChildren<LockSpot>();
        // Just after the rebuild the spot is still empty; the solved state appears on the next
        // frame.
        Assert.Null(spot0.attachedPickup);
        Engine.Frame();
        Assert.Equal(3, spot0.attachedPickup.index);
        Assert.True(w.stars.onCompleteAnimator.GetBool("CompleteInstant"));
        Assert.Equal("InstantUnlock", w.stars.winStars[0].triggers.Last());

        Scene.Click(reset.transform.position);   // the reset button rebuilds it unsolved
        Scene.CloseShutter();
        Assert.Null(w.grid.gridDictionary[Vector2Int.zero].loadedObject.GetComponentInChildren<LockSpot>().attachedPickup);
        Assert.False(w.stars.onCompleteAnimator.GetBool("Complete"));
    }

    [Fact]
    public void MapMarkersShowRoomStateAndTheMapPansWithARubberBand()
    {
        var s = new Scene();
        var r = s.Room("R");
        var (w, b) = Build(s, r, r, r, r, r, r);
        // At 4 units per column the six markers sit at x = 0, 4, ..., 20, so m[2] is at 8.
        w.map.cellSpacing = 4f;
        w.grid.transform.GetChild(1).GetComponent<GridCell>().roomType = RoomTypeEnum.RTYPE_Workshop;
        // Disabled colour is set to white, so the locked room 2's marker background reads white.
        foreach (var t in w.map.mapMarkerPrefab.GetComponent<WorldUIButton>().targets) t.disabledColour = Color.white;
        s.Play();
        // Changed before the next frame: room 0 won and room 1 unlocked, which the markers then
        // show.
        w.grid.gridDictionary[Vector2Int.zero].saveData.winsCompleted[0] = true;
        w.grid.gridDictionary[Vector2Int.right].saveData.locked = false;
        Scene.Frames();
        var m = w.map.generatedMapNodesParent.GetComponentsInChildren<MapNode>();
        Assert.Equal(new Vector3(8, 0), m[2].transform.localPosition);
        // A won room shows green; the workshop room takes its room-type colour.
        Assert.Equal(Color.green, m[0].circleSr.color);
        Assert.Equal(w.utility.roomTypes.types[2].mapCenter, m[1].circleSr.color);
        Assert.Equal(Color.white, m[2].backgroundSr.color);

        Scene.Click(b[6].transform.position);
        // ToggleMap flips between the room grid and the map-only objects.
        Assert.True(w.grid.worldGridParent.gameObject.activeSelf && !w.map.enableWhenMapOpen[0].activeSelf);
        Scene.Click(b[6].transform.position);
        Assert.True(!w.grid.worldGridParent.gameObject.activeSelf && w.map.enableWhenMapOpen[0].activeSelf);

        Scene.Click(b[1].transform.position);   // the map menu: each neighbour pops in with its sound, once
        Engine.Run(.6f);
        // Five propagation sounds play together at 0.6 s and none remain after 2.1 s, each marker
        // then at full scale.
        Assert.Equal(5, Playing("UI_Map_Propogate"));
        Engine.Run(1.5f);
        Assert.Equal(0, Playing("UI_Map_Propogate"));
        Assert.Equal(Vector3.one, m[5].transform.localScale);

        Scene.Click(Camera.main.ScreenToWorldPoint(new Vector3(960, 850)));   // a first click lets the map take the mouse
        Engine.Run(1f);
        // The camera's x is bounded to -2 + 8.89 = 6.89 and 22 - 8.89 = 13.11; it starts at the
        // lower bound.
        Assert.Equal(6.89f, w.camera.transform.position.x, 2);   // content -2..22, half view 8.89
        Engine.PressMouse();
        Engine.Frame();
        // A 1000 px drag left would put the camera at 6.89 + 9.26 = 16.15; the rubber band holds
        // it between 14.5 and 14.8 while the slider clamps at 1.
        Engine.MoveMouse(new Vector3(-40, 850));   // 9.26 units right, past the end at 13.11
        Engine.Frame();
        Assert.InRange(w.camera.transform.position.x, 14.5f, 14.8f);
        Assert.Equal(1f, w.mapSlider.value);
        Engine.ReleaseMouse();
        Engine.Run(1f);
        // Once released, it springs back to the bound 13.11.
        Assert.Equal(13.11f, w.camera.transform.position.x, 2);
        w.mapSlider.value = .5f;
        // Slider 0.5 maps to the middle of 6.89..13.11, which is 10.
        Assert.Equal(10f, w.camera.transform.position.x, 2);
    }

    [Fact]
    public void MenusMoveTheCameraSettingsAreSavedAndResetClearsThem()
    {
        var s = new Scene();
        var r0 = s.Room("R0");
        var piece = s.Obj("Piece", r0, new Vector3(3, 0)).AddComponent<Pickup>();
        piece.gameObject.AddComponent<BoxCollider2D>();
        piece.disableYAxis = true;
        var (w, b) = Build(s, r0, s.Room("R1"));
        Scene.SetField(w.menu, "cursorTransitionSpeed", 20f);
        s.Play();
        Scene.Frames();

        Scene.Click(b[1].transform.position);
        // The map menu puts the camera at y = 100; settings use 150 and the title 50.
        Assert.Equal(new Vector2(0, 100), (Vector2)w.camera.transform.position);
        Assert.True(w.menu.onlyEnableOnMap[0].activeSelf && !w.menu.onlyEnableOnSettings[0].activeSelf);
        Engine.Run(1f);
        Scene.Click(Marker(w, 0).transform.position);
        Scene.Click(b[0].transform.position);   // refused during the transition
        Assert.Equal(CurrentMenu.Map, w.menu.GetCurrentMenu());
        Scene.CloseShutter();

        // The software cursor: follows, shows its state, sits on a held piece and eases back.
        Scene.MouseAt(new Vector3(-4, 1));
        Engine.Frame();
        Assert.Equal(-4f, w.cursor.transform.position.x, 2);
        Assert.True(w.cursorChildren[0].activeSelf && !w.cursorChildren[1].activeSelf);
        Scene.MouseAt(new Vector3(3, 0));
        Engine.PressMouse();
        Engine.Frame();
        // Pressing on the piece at (3,0) swaps to the holding cursor child.
        Assert.True(w.cursorChildren[2].activeSelf && !w.cursorChildren[0].activeSelf);
        Scene.MouseAt(new Vector3(3, -3));
        Engine.Run(1f);
        // The piece has disableYAxis set, so while held the cursor stays at its y of 0 though the
        // mouse is at -3.
        Assert.Equal(0f, w.cursor.transform.position.y, 2);
        Scene.MouseAt(new Vector3(-4, 1));
        Engine.ReleaseMouse();
        Engine.Frame();
        // One frame after release the cursor lies between the piece and the mouse, easing rather
        // than jumping.
        Assert.InRange(w.cursor.transform.position.x, -3.9f, 2.9f);
        Engine.Run(1f);
        Assert.Equal(1f, w.cursor.transform.position.y, 2);
        w.cameraMovement.EnableZoomedMode(1f, Vector3.zero, null);
        Engine.Frame();
        // At orthographic size 1 the cursor is scaled to 0.2, a fifth of its scale at the normal
        // size 5.
        Assert.Equal(.2f, w.cursor.transform.localScale.x, 3);
        w.cameraMovement.DisableZoomedMode();

        Scene.Click(b[2].transform.position);   // settings pop in one after another
        Assert.Equal(new Vector2(0, 150), (Vector2)w.camera.transform.position);
        // Only the first element has begun to grow; the second is still at 0.
        Assert.True(w.settingsElements[0].transform.localScale.y > 0f && w.settingsElements[1].transform.localScale.y == 0f);
        Engine.Run(1f);
        Assert.Equal(1f, w.settingsElements[1].transform.localScale.y, 3);
        w.volumeSlider.value = .25f;
        w.musicSlider.value = .5f;
        Scene.Click(b[3].transform.position);
        Scene.Click(b[4].transform.position);
        Assert.True(w.vSyncOff.activeSelf && QualitySettings.vSyncCount == 0 && w.menu.vSyncJolt.triggers.Contains("Left"));
        Assert.True(w.fullscreenOff.activeSelf && !Screen.fullScreen && w.menu.fullscreenJolt.triggers.Contains("Right"));
        var f = Saved(s);
        // The volumes and toggles are read back from the file itself, not from SaveManager.
        Assert.True(f.soundVolume == .25f && f.musicVolume == .5f && !f.vSyncOn && !f.fullscreen);
        UnityEngine.Object.Destroy(w.map.gameObject);   // with no generated map the settings show at once
        Scene.Click(b[0].transform.position);
        Scene.Click(b[2].transform.position);
        Assert.Equal(1f, w.settingsElements[1].transform.localScale.y, 3);

        Scene.Click(b[0].transform.position);
        Assert.True(w.camera.transform.position.y == 50f && !w.menu.onlyEnableOnSettings[0].activeSelf);
        Scene.Click(b[5].transform.position);
        // Reset deletes the save file and restores default settings before the shutter loads
        // IntroScene.
        Assert.True(!File.Exists(s.SaveFile) && SaveManager.soundVolume == 1f && SaveManager.vSyncOn && SaveManager.fullscreen);
        Scene.CloseShutter();
        Assert.Equal("IntroScene", Engine.ActiveSceneName);
    }
}
