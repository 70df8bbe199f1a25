/// <summary>
/// Four room type values, garden to blue house, numbered 0 to 3.
/// </summary>
public enum RoomTypeEnum
{
    RTYPE_Garden,
    RTYPE_HouseRed,
    RTYPE_Workshop,
    RTYPE_HouseBlue
}
