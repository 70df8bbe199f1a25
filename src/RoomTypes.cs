using System;
using UnityEngine;

/// <summary>
/// The map colours of each room type; types is indexed by (int)RoomTypeEnum.
/// </summary>
[CreateAssetMenu(menuName = "Custom Objects/Room Types")]
public class RoomTypes : ScriptableObject
{
    [Serializable]
    public class RoomType
    {
        public Color mapCenter;
        public Color mapCenter_hovered;
        public Color mapBackground;
        public Color mapBackground_hovered;
    }

    public RoomType[] types;
}
