/*
 * Bundles a current grid coordinate with a coordinate-keyed map of RoomSaveData.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public struct SaveRoomArgument {
    public Vector2Int currentCoordinate;
    public Dictionary<Vector2Int, RoomSaveData> gridDictionary;
}
