/*
 * Holds one Vector2Int key with its RoomSaveData, matching one gridDictionary entry.
 */
using System;
using UnityEngine;

[Serializable]
public struct SaveRoomMapEntry {
    public Vector2Int key;
    public RoomSaveData value;
}
