/*
 * Tests dragging pieces with the mouse in the game scene. Piece, Spot and Case build pickups, lock
 * spots and win configurations inside a room prefab. World and Enter set up the game scene and
 * move into room 0 through its map marker. Live then finds the spawned copies by name, because the
 * prefab templates stay inactive. Grab and Drop drive the mouse position and button over frames.
 * Tests read the held piece from PickupManager, along with positions, cursor children, sounds, the
 * save file and event triggers.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class PickupTests
{
    /// <summary>A lockable piece, 0.8 wide, with a sprite.</summary>
    public static Pickup Piece(Scene s, GameObject parent, int index, float x, float y = 0, string name = null)
    {
        // The name defaults to "Piece" plus the index, for example "Piece1", which is the name
        // Live looks up.
        var p = s.Add<Pickup>(name ?? "Piece" + index, parent, new Vector3(x, y));
        p.index = index;
        p.lockable = true;
        // The collider and sprite are both 0.8 units, so a piece is grabbed anywhere over what is
        // drawn.
        p.gameObject.AddComponent<BoxCollider2D>().size = Vector2.one * 0.8f;
        p.gameObject.AddComponent<SpriteRenderer>().sprite = Scene.Sprite(0.8f);
        return p;
    }

    public static LockSpot Spot(Scene s, GameObject parent, float x, params int[] accept)
    {
        // The name is "Spot" plus x, so spots at 2, -2 and 0 become "Spot2", "Spot-2" and "Spot0",
        // the names the tests look up.
        var l = s.Add<LockSpot>("Spot" + x, parent, new Vector3(x, 0));
        l.gameObject.AddComponent<BoxCollider2D>();
        // With no indices given, the spot accepts any piece. With indices, only those piece
        // indices are accepted.
        l.onlyAcceptSpecificPickups = accept.Length > 0;
        l.pickupIndiciesToAccept = accept;
        return l;
    }

    /// <summary>
    /// Builds one configuration holding one fill-lock-spots case. Each (spot, index) pair becomes a
    /// requirement that the spot hold the piece with that index. The win event is empty.
    /// </summary>
    public static WinConfiguration Case(WinConditionRequirements type, string achievement, params (LockSpot spot, int index)[] needs) =>
        new WinConfiguration { onWinFunction = new UnityEngine.Events.UnityEvent(), cases = new[] { new WinCondition_FillLockspots { winTriggerType = type, achievementIdToUnlock = achievement,
            requirements = System.Array.ConvertAll(needs, n => new LockSpotWinCondition { lockSpot = n.spot, pickupIndex = n.index }) } } };

    /// <summary>The game scene; held pieces may roam the camera's view.</summary>
    internal static Scene.World World(Scene s, params GameObject[] rooms)
    {
        var w = s.GameScene(rooms);
        // Held pieces may roam within this 8 by 4 region.
        w.cameraMovement.pickupBounds = new Vector2(8, 4);
        return w;
    }

    /// <summary>Starts the scene and travels into room 0 through its map marker.</summary>
    internal static Scene.World Enter(Scene s, Scene.World w)
    {
        s.Play();
        // Two frames let the scene wake and the map build its marker nodes before one is used.
        Scene.Frames(2);
        // The press is skipped and the first marker's travel method is called directly. The
        // shutter step is then stood in for by hand.
        w.map.generatedMapNodesParent.GetComponentInChildren<MapNode>().TraverseToRoom();
        Scene.CloseShutter();
        return w;
    }

    /// <summary>The live copy, in the loaded room, of a prefab's object.</summary>
    public static T Live<T>(string name) where T : Component =>
        System.Array.Find(Object.FindObjectsByType<T>(FindObjectsSortMode.None), c => c.name == name);

    internal static void Grab(Vector3 at)
    {
        Scene.MouseAt(at);
        // One frame with the mouse in place lets hover register before the button goes down. The
        // next frame lets the grab happen.
        Engine.Frame();
        Engine.PressMouse();
        Engine.Frame();
    }

    /// <summary>Drags the held piece to a point, lets go and waits a frame for the win check.</summary>
    internal static void Drop(Vector3 at)
    {
        Scene.MouseAt(at);
        // Three seconds lets the held piece catch up with the mouse before release.
        Engine.Run(3);
        Engine.ReleaseMouse();
        Engine.Frames(2);
    }

    [Fact]
    public void APieceIsGrabbedDraggedAndDroppedIntoASpotWhichWinsTheRoom()
    {
        var s = new Scene();
        var room = s.Room("Room0");
        // The spot is a child of a moving surface. After the win, the placed piece ends up
        // parented to that surface.
        var belt = s.Add<SpriteRenderer>("Belt", room).gameObject.AddComponent<MovingSurface>();
        // The spot at x 2 accepts only piece index 1.
        var spot = Spot(s, belt.gameObject, 2, 1);
        Piece(s, room, 1, -2).pickupSound = "Pickup";
        // The second piece sits at (-2, 2) and may still be moved after the room is won.
        Piece(s, room, 2, -2, 2).canMoveAfterStageWin = true;
        // The room is won when the spot at x 2 holds piece 1. The achievement id is left blank.
        s.Add<WinConfigurations>("Win", room).winConditions = new[] { Case(WinConditionRequirements.Win_SPECIFIC_LOCKSPOTS, "", (spot, 1)) };
        var w = Enter(s, World(s, room));
        var piece = Live<Pickup>("Piece1");
        spot = Live<LockSpot>("Spot2");

        Scene.MouseAt(new Vector3(-2, 0));
        Engine.Frame();
        // Hovering a piece shows the second cursor child, Reaching, instead of Pointing.
        Assert.True(w.cursorChildren[1].activeSelf && !w.cursorChildren[0].activeSelf);   // Reaching
        Engine.PressMouse();
        Engine.Frame();
        Assert.True(Scene.SoundPlayed("Pickup"));
        Scene.MouseAt(new Vector3(2, 0.3f));
        Engine.Run(3);
        Assert.Same(piece, w.pickups.targetPickup);
        Assert.True(w.cursorChildren[2].activeSelf);                                       // Grabbing
        Assert.True(Vector3.Distance(piece.transform.position, new Vector3(2, 0.3f)) < 0.05f);
        // The piece has followed the mouse to (2, 0.3) and is drawn slightly enlarged while held.
        Assert.True(piece.transform.localScale.x > 1.02f);

        Engine.ReleaseMouse();
        Engine.Frame();
        // Release attaches the piece to the spot at once.
        Assert.Same(piece, spot.attachedPickup);
        Engine.Run(4);
        // Four seconds later the piece has settled exactly on the spot's position.
        Assert.Equal(spot.transform.position, piece.transform.position);
        Assert.True(w.stars.GetHasWon());
        Assert.Contains("Complete", w.stars.winStars[0].triggers);
        // The save file on disk records the room's win.
        Assert.Contains("\"winsCompleted\":[true", File.ReadAllText(s.SaveFile));
        Assert.Same(Live<MovingSurface>("Belt").transform, piece.transform.parent);
        Grab(new Vector3(2, 0));      // a won room keeps its pieces
        Assert.Null(w.pickups.targetPickup);
        Engine.ReleaseMouse();
        Grab(new Vector3(-2, 2));     // unless they may move
        Assert.Same(Live<Pickup>("Piece2"), w.pickups.targetPickup);
    }

    [Fact]
    public void ASpotThatRefusesLeavesThePieceWhereItFellAndOneThatCannotBeUnlockedKeepsIt()
    {
        var s = new Scene();
        var room = s.Room("Room0");
        // This spot at x 2 only takes index 2, so piece 1 is refused there.
        Spot(s, room, 2, 2);
        var full = Spot(s, room, -2);
        full.acceptsMultiplePickups = true;
        full.multiplePickupCapacity = 1;
        // The spot at -2 has a capacity of one and already holds piece 5, so it is full.
        Piece(s, full.gameObject, 5, -2);
        // Piece 1 starts at (0, 2) and rotates when set down where it is not accepted.
        Piece(s, room, 1, 0, 2).rotateOnIncorrectPlace = true;
        // A piece placed in the spot at x 0 stays there and cannot be taken back out.
        Spot(s, room, 0).cannotBeUnlocked = true;
        var w = Enter(s, World(s, room));
        var piece = Live<Pickup>("Piece1");

        Grab(new Vector3(0, 2));
        Drop(new Vector3(2, 0.2f));   // wrong index
        Engine.Run(3);
        Assert.Null(piece.attachedLockSpot);
        Assert.True(Vector3.Distance(piece.transform.position, new Vector3(2, 0.2f)) < 0.05f);
        // A refused piece stays where it was released and is turned 10 degrees.
        Assert.Equal(10f, piece.transform.eulerAngles.z, 1);
        Grab(piece.transform.position);
        Drop(new Vector3(-2, 0.2f));  // full
        Assert.Null(piece.attachedLockSpot);
        // The full spot keeps only its original piece.
        Assert.Single(Live<LockSpot>("Spot-2").multipleAttachedPickups);
        Grab(piece.transform.position);
        Drop(new Vector3(0, 0.2f));   // taken for good
        Assert.NotNull(piece.attachedLockSpot);
        Grab(Vector3.zero);
        // Pressing on the locked piece at the origin grabs nothing.
        Assert.Null(w.pickups.targetPickup);
    }

    [Fact]
    public void APiecePulledFarEnoughSnapsToTheOtherEnd()
    {
        var s = new Scene();
        var room = s.Room("Room0");
        var lever = Piece(s, room, 1, 0, -1);
        // The lever moves along x only and snaps to one end or the other.
        lever.snapsBetweenMinAndMaxBounds = lever.disableYAxis = true;
        lever.boundsMin = new Vector2(-2, -1);
        lever.boundsMax = new Vector2(2, -1);
        lever.snapMinSound = "Place";
        var w = World(s, room);
        // This must be set before Enter starts the scene. A pull of 0.3 units is enough to trigger
        // a snap.
        w.utility.pickupDrawPullDistanceRequired = 0.3f;
        Enter(s, w);
        lever = Live<Pickup>("Piece1");
        // The lever starts at boundsMax.
        Assert.Equal(new Vector3(2, -1), lever.transform.position);

        Grab(new Vector3(2, -1));
        Scene.MouseAt(new Vector3(0.5f, 0));
        Engine.Frame();
        // Pulling past the required distance takes the lever out of the hand, plays the min-snap
        // sound, and sends it to boundsMin.
        Assert.Null(w.pickups.targetPickup);
        Assert.True(Scene.SoundPlayed("Place"));
        Engine.Run(2);
        Assert.Equal(new Vector3(-2, -1), lever.transform.position);
    }

    [Fact]
    public void ARowOpensAGapForAHeldPieceItAcceptsAndTellsARightOrder()
    {
        var s = new Scene();
        var room = s.Room("Room0");
        // A row at x 0, four units wide, accepting pieces 1, 2 and 3 and holding several at once.
        var spot = Spot(s, room, 0, 1, 2, 3);
        spot.acceptsMultiplePickups = true;
        spot.GetComponent<BoxCollider2D>().size = new Vector2(4, 1);
        // The row counts as correct only with indices 1, 2, 3 in that order.
        spot.gameObject.AddComponent<OrderedRegion>().correctConfigurations = new[] { new OrderedRegion.OrderedIndicies { indicies = new[] { 1, 2, 3 } } };
        Piece(s, spot.gameObject, 1, -1);
        // The row starts holding pieces 1 and 3. Pieces 2 and 4 wait above it at y 2.
        Piece(s, spot.gameObject, 3, 1);
        Piece(s, room, 2, 0, 2);
        Piece(s, room, 4, 2, 2);
        Enter(s, World(s, room));
        var row = Live<OrderedRegion>("Spot0");
        Transform one = Live<Pickup>("Piece1").transform, two = Live<Pickup>("Piece2").transform;
        Engine.Run(4);
        // The two pieces settle around the centre, with piece 1 at about -0.525. That is not yet
        // the right order, since piece 2 is missing.
        Assert.Equal(-0.525f, one.position.x, 0.05);
        Assert.False(row.IsCorrect());

        // Piece 4 is not in the accepted list, so hovering it over the row leaves the spacing
        // unchanged.
        Grab(new Vector3(2, 2));      // refused: no gap
        Scene.MouseAt(new Vector3(0, 0.2f));
        Engine.Run(4);
        Assert.Equal(-0.525f, one.position.x, 0.05);
        // Piece 4 is put down off to the side so that piece 2 can be picked up next.
        Drop(new Vector3(3, 2));
        Grab(new Vector3(0, 2));
        Scene.MouseAt(new Vector3(0, 0.2f));
        Engine.Run(4);
        // Holding piece 2 over the row pushes piece 1 out to about -1.05, opening a middle gap.
        Assert.Equal(-1.05f, one.position.x, 0.05);
        Engine.ReleaseMouse();
        Engine.Run(4);
        // Released into the gap, piece 2 becomes a child of the row, centred at x 0, and the row
        // reads 1, 2, 3.
        Assert.Same(row.transform, two.parent);
        Assert.Equal(0f, two.position.x, 0.05);
        Assert.True(row.IsCorrect());
    }

    [Fact]
    public void FillingAndEmptyingTheListedSpotsFiresTheEvent()
    {
        var s = new Scene();
        var room = s.Room("Room0");
        var ev = s.Add<LockSpotUpdated_Event>("Event", room);
        // The event listens to a single spot at x 2 that takes any piece.
        ev.lockSpots = new[] { Spot(s, room, 2) };
        ev.animationEvent.animator = s.Add<Animator>("Door", room);
        ev.animationEvent.trueTrigger = "Open";
        ev.animationEvent.falseTrigger = "Close";
        ev.setActiveEvent.objectsToToggle = new[] { s.Obj("Light", room) };
        // The light starts off, so the toggle on fill can be seen.
        ev.setActiveEvent.objectsToToggle[0].SetActive(false);
        Piece(s, room, 1, -2);
        var w = Enter(s, World(s, room));
        ev = Live<LockSpotUpdated_Event>("Event");
        var spot = ev.lockSpots[0];

        Grab(new Vector3(-2, 0));
        Drop(new Vector3(2, 0.2f));
        // Filling the spot fires the true trigger and switches the light on.
        Assert.Equal(new[] { "Open" }, ev.animationEvent.animator.triggers);
        Assert.True(ev.setActiveEvent.objectsToToggle[0].activeSelf);
        Grab(new Vector3(2, 0));      // taken out through the spot
        Assert.Same(w.pickups.targetPickup, Live<Pickup>("Piece1"));
        Assert.Null(spot.attachedPickup);
        // Emptying the spot fires the false trigger and switches the light off again.
        Assert.Equal(new[] { "Open", "Close" }, ev.animationEvent.animator.triggers);
        Assert.False(ev.setActiveEvent.objectsToToggle[0].activeSelf);
    }

    [Fact]
    public void AWorldButtonIsLitWhileHoveredAndPressedOncePerClick()
    {
        var s = new Scene();
        var w = World(s, s.Room("Room0"));
        // With a null parent the button goes under the scene root, at (3, 3).
        var button = s.Add<WorldUIButton>("Button", null, new Vector3(3, 3));
        button.gameObject.AddComponent<BoxCollider2D>();
        var sr = button.gameObject.AddComponent<SpriteRenderer>();
        var tint = s.Add<SpriteRenderer>("Tint", button.gameObject);
        // The first target takes full colours. The tint-only target starts at half white.
        button.targets = new[] { new WorldUIButtonTarget { sr = sr, restColour = Color.black, hoverColour = Color.white, disabledColour = Color.red },
            new WorldUIButtonTarget { sr = tint, onlyTint = true, restColour = Color.white * .5f, hoverColour = Color.white, disabledColour = Color.red } };
        // The press calls ToggleMap on the game scene's map as a persistent listener.
        button.onPress.AddPersistentListener(w.map, nameof(GeneratedMap.ToggleMap));
        Enter(s, w);
        // Before any hover, the button shows its rest colour.
        Assert.Equal(Color.black, sr.color);

        Scene.MouseAt(new Vector3(3, 3));
        Engine.Frame();
        Assert.Equal(Color.white, sr.color);
        // Hovering the button shows the hover colour and the Reaching cursor.
        Assert.True(w.cursorChildren[1].activeSelf);
        Engine.PressMouse();
        // The button is held for five frames but fires once, opening the map with the UI blip.
        Engine.Frames(5);
        Assert.True(w.map.mapOpen);
        Assert.True(Scene.SoundPlayed("UI_Blip"));
        Engine.ReleaseMouse();
        Engine.Frame();
        Engine.PressMouse();
        Engine.Frame();
        // A second separate click closes the map again.
        Assert.False(w.map.mapOpen);
        Engine.ReleaseMouse();
        button.disabled = true;
        Engine.Frame();
        Engine.PressMouse();
        Engine.Frame();
        Assert.False(w.map.mapOpen);
        // A disabled button ignores the press and shows its disabled colour.
        Assert.Equal(Color.red, sr.color);
        Scene.MouseAt(Vector3.zero);
        Engine.Frame();
        // Moving off the button returns the cursor to Pointing.
        Assert.True(w.cursorChildren[0].activeSelf);

        // Shown again, a tint-only sprite still tints its own colour, not the disabled tint.
        button.gameObject.SetActive(false);
        // Reactivating the object runs its enable path again before the colour check.
        button.gameObject.SetActive(true);
        button.disabled = false;
        Engine.Frame();
        Assert.True(tint.color == Color.white * .5f);
    }
}
