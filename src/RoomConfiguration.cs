using UnityEngine;

/// <summary>
/// Sits on each room prefab: the background colour GridManager shows and the music MusicManager plays
/// while the room is current.
/// </summary>
public class RoomConfiguration : MonoBehaviour
{
    public Color backgroundColour;
    public MusicManager.MusicProfile musicProfile = new MusicManager.MusicProfile();
}
