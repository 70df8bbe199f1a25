using System;

/// <summary>
/// The saved state of one room. A new room is locked; GridManager.Awake unlocks only the first cell.
/// </summary>
[Serializable]
public class RoomSaveData
{
    public bool locked = true;
    public int latestWinIndex;
    public bool[] winsCompleted;
}
