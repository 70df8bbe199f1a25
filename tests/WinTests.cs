/*
 * Tests win configurations using the PickupTests helpers. Filling lock spots triggers a win that
 * records an achievement, animates the stars, fires its event and saves; an ordered region gates
 * an any-spots win on piece order; and a custom rule over rows of tiles is evaluated directly.
 * Each test builds a room, enters the world, then drives it with Grab and Drop or by editing tile
 * fields.
 */
using Steamworks;
using UnityEngine;
using Xunit;
using static PickupTests;

public class WinTests
{
    [Fact]
    public void AWinUnlocksItsAchievementRunsItsFunctionAndUnlocksTheRoomTwoColumnsRight()
    {
        var s = new Scene();
        var room = s.Room("Room0");
        var spot = Spot(s, room, 2, 1);
        Piece(s, room, 1, -2);
        var monitor = s.Add<ComputerMonitor>("Monitor", room);
        monitor.gameplayObject = s.Obj("Gameplay", room);
        monitor.worldUiButton = s.Obj("Screen", room);
        // The same configuration is listed twice: the first star plays Complete and the second,
        // already satisfied, InstantLock.
        var win = Case(WinConditionRequirements.Win_SPECIFIC_LOCKSPOTS, "WIN_ROOM0", (spot, 1));
        win.onWinFunction.AddPersistentListener(monitor, nameof(ComputerMonitor.EnableFunctionality));
        s.Add<WinConfigurations>("Win", room).winConditions = new[] { win, win };
        var w = World(s, room, s.Room("Room2"));
        // Moving Cell1 to column 2 makes it the room two columns right that the win must unlock in
        // the save.
        w.grid.transform.Find("Cell1").localPosition = new Vector3(2, 0);
        Enter(s, w);

        Grab(new Vector3(-2, 0));
        Drop(new Vector3(2, 0.2f));
        Assert.True(SteamUserStats.GetAchievement("WIN_ROOM0", out bool got) && got);
        Assert.Contains("Complete", w.stars.winStars[0].triggers);
        Assert.Contains("InstantLock", w.stars.winStars[1].triggers);
        Assert.True(Live<ComputerMonitor>("Monitor").worldUiButton.activeSelf);
        var saved = SaveManager.Load(Scene.SavePath).gridDictionary;
        Assert.True(saved[Vector2Int.zero].winsCompleted[0]);
        Assert.Equal(0, saved[Vector2Int.zero].latestWinIndex);
        Assert.False(saved[new Vector2Int(2, 0)].locked);
    }

    /// <summary>A row at y holding tiles (index, colour) laid out left to right.</summary>
    static OrderedRegion Row(Scene s, GameObject room, float y, params (int n, int c)[] tiles)
    {
        // Tiles sit at x = i - 1.5, so a four-tile row spans -1.5, -0.5, 0.5 and 1.5; each tile's
        // colour goes into secondaryIndex.
        var row = s.Add<OrderedRegion>("Row" + y, room, new Vector3(0, y));
        for (int i = 0; i < tiles.Length; i++)
            Piece(s, row.gameObject, tiles[i].n, i - 1.5f, y, "Tile" + y + i).secondaryIndex = tiles[i].c;
        return row;
    }

    [Fact]
    public void AnySpotsWinOnlyWithEveryRowInARightOrder()
    {
        var s = new Scene();
        var room = s.Room("Room0");
        var spot = Spot(s, room, 2, 3);
        var rowSpot = Spot(s, room, -1);
        rowSpot.acceptsMultiplePickups = true;
        rowSpot.GetComponent<BoxCollider2D>().size = new Vector2(3, 1);
        // The multi-pickup spot accepts the order 1 then 2 only; its two pieces start in the order
        // 2, 1.
        rowSpot.gameObject.AddComponent<OrderedRegion>().correctConfigurations = new[] { new OrderedRegion.OrderedIndicies { indicies = new[] { 1, 2 } } };
        Piece(s, rowSpot.gameObject, 2, -1.5f);
        Piece(s, rowSpot.gameObject, 1, -0.5f);
        Piece(s, room, 3, 2, 2);
        s.Add<WinConfigurations>("Win", room).winConditions = new[] { Case(WinConditionRequirements.Win_ANY_LOCKSPOTS, "") };
        var w = Enter(s, World(s, room));

        Grab(new Vector3(2, 2));
        Drop(new Vector3(2, 0.2f));
        // The index-3 spot is filled, but the row still reads 2, 1, so there is no win yet.
        Assert.False(w.stars.GetHasWon());
        Grab(Live<Pickup>("Piece1").transform.position);
        // Dropping piece 1 at x = -2.3, left of piece 2 at -1.5, makes the row read 1, 2.
        Drop(new Vector3(-2.3f, 0.2f));
        Assert.True(w.stars.GetHasWon());
    }

    [Fact]
    public void TheRowsOfTilesRuleTellsColourRunsFromNumberRuns()
    {
        var s = new Scene();
        var room = s.Room("Room0");
        var rule = s.Add<CustomWinCondition_Rummikub>("Rule", room);
        rule.rows = new[]
        {
            Row(s, room, 1, (5, 0), (5, 1), (5, 2), (5, 3)).gameObject,
            Row(s, room, -1, (7, 0), (7, 1), (7, 2), (7, 3)).gameObject,
        };
        var win = Case(WinConditionRequirements.Win_CUSTOM_AndFillAllLockspots, "");
        win.cases[0].customWinCondition = rule;
        s.Add<WinConfigurations>("Win", room).winConditions = new[] { win };
        var w = Enter(s, World(s, room));
        rule = Live<CustomWinCondition_Rummikub>("Rule");
        // Set relies on instance-ID order matching creation order: indices 0-3 are the first row,
        // 4-7 the second.
        Pickup[] tiles = Object.FindObjectsByType<Pickup>(FindObjectsSortMode.InstanceID);
        void Set(int from, params (int n, int c)[] t) { for (int i = 0; i < t.Length; i++) (tiles[from + i].index, tiles[from + i].secondaryIndex) = t[i]; }

        Assert.True(w.stars.GetHasWon());
        // Traced results: both rows of one number in four colours give 0; both rows as
        // single-colour sequences, ascending or descending, give 1; one of each gives -1; after
        // the first row loses a tile, -1 even with both rows single-colour sequences.
        Assert.Equal(0, rule.Evaluate());
        Set(0, (1, 0), (2, 0), (3, 0), (4, 0));
        Set(4, (8, 2), (7, 2), (6, 2), (5, 2));
        Assert.Equal(1, rule.Evaluate());
        Set(4, (7, 0), (7, 1), (7, 2), (7, 3));
        Assert.Equal(-1, rule.Evaluate());
        Set(4, (9, 0), (10, 0), (11, 0), (12, 0));
        Object.Destroy(tiles[0].gameObject);
        // The frame lets the destruction take effect before the rule is evaluated again.
        Engine.Frame();
        Assert.Equal(-1, rule.Evaluate());
    }
}
