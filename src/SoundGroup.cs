using UnityEngine;

// Makes SoundGroup a new custom object for us in Assets Folder.

[CreateAssetMenu(menuName = "Custom Objects/Sound Group")]
public class SoundGroup : ScriptableObject
{
    public Sound[] sounds;
}
