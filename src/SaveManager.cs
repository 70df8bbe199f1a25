using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Keeps progress and settings in a JSON save file under Application.persistentDataPath.
/// </summary>
public static class SaveManager
{
    public static bool keyGameboy;
    public static bool keyRobot;
    public static bool keyComputer;
    public static bool keyPhone;
    public static bool keyCageBrokenComputer;
    public static bool keyStoneHasOpened;
    public static bool computerBreakoutStoneBroken;
    public static bool reachedCredits;
    public static bool secretEnding;

    public static int gameboyLevelIndex;
    public static int computerLevelIndex;

    public static float soundVolume = 1f;
    public static float musicVolume = 1f;
    public static bool vSyncOn = true;
    public static bool fullscreen = true;

    // What was last loaded or saved, for SaveNow. The rooms are the RoomSaveData objects the grid
    // cells hold, so wins recorded since are written too.
    private static string lastPath;
    private static Dictionary<Vector2Int, RoomSaveData> lastRooms = new Dictionary<Vector2Int, RoomSaveData>();
    private static Vector2Int lastCoordinate;

    /// <summary>
    /// The file's contents. JsonUtility skips dictionaries, so the rooms are a list of entries; a new
    /// SaveFile holds the defaults.
    /// </summary>
    [Serializable]
    private class SaveFile
    {
        public Vector2Int currentCoordinate;
        public List<SaveRoomMapEntry> rooms = new List<SaveRoomMapEntry>();

        public bool keyGameboy;
        public bool keyRobot;
        public bool keyComputer;
        public bool keyPhone;
        public bool keyCageBrokenComputer;
        public bool keyStoneHasOpened;
        public bool computerBreakoutStoneBroken;
        public bool reachedCredits;
        public bool secretEnding;

        public int gameboyLevelIndex;
        public int computerLevelIndex;

        public float soundVolume = 1f;
        public float musicVolume = 1f;
        public bool vSyncOn = true;
        public bool fullscreen = true;
    }

    /// <summary>
    /// Reads the save. With no file the dictionary is empty and the static state is left as it is.
    /// </summary>
    public static SaveRoomArgument Load(string path)
    {
        SaveRoomArgument argument = new SaveRoomArgument();
        argument.gridDictionary = new Dictionary<Vector2Int, RoomSaveData>();

        string fullPath = GetFullPath(path);
        if (File.Exists(fullPath))
        {
            SaveFile file = JsonUtility.FromJson<SaveFile>(File.ReadAllText(fullPath));
            argument.currentCoordinate = file.currentCoordinate;
            foreach (SaveRoomMapEntry entry in file.rooms)
            {
                argument.gridDictionary[entry.key] = entry.value;
            }
            SetState(file);
        }

        lastPath = path;
        lastRooms = argument.gridDictionary;
        lastCoordinate = argument.currentCoordinate;
        return argument;
    }

    public static void Save(string path, Dictionary<Vector2Int, GridCell> gridDictionary, Vector2Int currentCoordinate)
    {
        Dictionary<Vector2Int, RoomSaveData> rooms = new Dictionary<Vector2Int, RoomSaveData>();
        foreach (KeyValuePair<Vector2Int, GridCell> cell in gridDictionary)
        {
            rooms[cell.Key] = cell.Value.saveData;
        }
        Write(path, rooms, currentCoordinate);
    }

    /// <summary>
    /// Writes the rooms last loaded or saved and the static state to the path last used. Before any
    /// Load or Save there is no path, and nothing is written.
    /// </summary>
    public static void SaveNow()
    {
        if (lastPath == null)
        {
            return;
        }
        Write(lastPath, lastRooms, lastCoordinate);
    }

    /// <summary>
    /// Deletes the save file and puts the static state back to its defaults. The remembered rooms are
    /// dropped too, so a later SaveNow cannot write the old progress back.
    /// </summary>
    public static void ResetData(string path)
    {
        File.Delete(GetFullPath(path));
        SetState(new SaveFile());
        lastRooms = new Dictionary<Vector2Int, RoomSaveData>();
    }

    private static void Write(string path, Dictionary<Vector2Int, RoomSaveData> rooms, Vector2Int currentCoordinate)
    {
        lastPath = path;
        lastRooms = rooms;
        lastCoordinate = currentCoordinate;

        SaveFile file = new SaveFile();
        file.currentCoordinate = currentCoordinate;
        foreach (KeyValuePair<Vector2Int, RoomSaveData> room in rooms)
        {
            file.rooms.Add(new SaveRoomMapEntry { key = room.Key, value = room.Value });
        }

        file.keyGameboy = keyGameboy;
        file.keyRobot = keyRobot;
        file.keyComputer = keyComputer;
        file.keyPhone = keyPhone;
        file.keyCageBrokenComputer = keyCageBrokenComputer;
        file.keyStoneHasOpened = keyStoneHasOpened;
        file.computerBreakoutStoneBroken = computerBreakoutStoneBroken;
        file.reachedCredits = reachedCredits;
        file.secretEnding = secretEnding;
        file.gameboyLevelIndex = gameboyLevelIndex;
        file.computerLevelIndex = computerLevelIndex;
        file.soundVolume = soundVolume;
        file.musicVolume = musicVolume;
        file.vSyncOn = vSyncOn;
        file.fullscreen = fullscreen;

        File.WriteAllText(GetFullPath(path), JsonUtility.ToJson(file));
    }

    private static void SetState(SaveFile file)
    {
        keyGameboy = file.keyGameboy;
        keyRobot = file.keyRobot;
        keyComputer = file.keyComputer;
        keyPhone = file.keyPhone;
        keyCageBrokenComputer = file.keyCageBrokenComputer;
        keyStoneHasOpened = file.keyStoneHasOpened;
        computerBreakoutStoneBroken = file.computerBreakoutStoneBroken;
        reachedCredits = file.reachedCredits;
        secretEnding = file.secretEnding;
        gameboyLevelIndex = file.gameboyLevelIndex;
        computerLevelIndex = file.computerLevelIndex;
        soundVolume = file.soundVolume;
        musicVolume = file.musicVolume;
        vSyncOn = file.vSyncOn;
        fullscreen = file.fullscreen;
    }

    /// <summary>
    /// The path under Application.persistentDataPath; an absolute path stays as it is.
    /// </summary>
    private static string GetFullPath(string path)
    {
        return Path.Combine(Application.persistentDataPath, path);
    }
}
