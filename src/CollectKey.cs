/*
 * Records collection of one of four keys: unlocks its achievement, sets its SaveManager flag,
 * saves, plays a sound and hides the object. Phone and computer keys first need their unlock flag
 * in SaveManager. Awake hides any key already collected, so it does not reappear on reload.
 */
using UnityEngine;

public class CollectKey : MonoBehaviour
{
    public enum KeyType
    {
        KEY_Gameboy,
        KEY_Robot,
        KEY_Computer,
        KEY_Phone
    }

    public KeyType keyType;
    bool collect = false;

    public void Awake()
    {
        CheckCollectState();
    }

    public void Collect()
    {
        switch(keyType)
        {
            case KeyType.KEY_Gameboy:
                SteamIntergration.UnlockAchievement("Jumping_Jim");
                SaveManager.keyGameboy = true;
                break;
            case KeyType.KEY_Robot:
                SteamIntergration.UnlockAchievement("Robot");
                SaveManager.keyRobot = true;
                break;
            case KeyType.KEY_Phone:
                // Without the stone-opened flag, the method returns before saving, playing the
                // sound or hiding, so the key stays in place.
                if (SaveManager.keyStoneHasOpened)
                {
                    SteamIntergration.UnlockAchievement("Stone_Key");
                    SaveManager.keyPhone = true;
                }
                else
                {
                    return;
                }
                
                break;
            case KeyType.KEY_Computer:
                // Without the broken-cage flag, the computer key can't be taken, and the method
                // returns before any side effect.
                if (SaveManager.keyCageBrokenComputer)
                {
                    SteamIntergration.UnlockAchievement("File_Explorer");
                    SaveManager.keyComputer = true;
                }
                else
                {
                    return;
                }
                
                break;
        }
        SaveManager.SaveNow();

        AudioManager.Singleton.Play("KeyCollect");

        // Hides the key now that its save flag is set.
        CheckCollectState();
    }

    /// <summary>
    /// Maps the key type to its save flag and only deactivates the object; it never reactivates
    /// one.
    /// </summary>
    public void CheckCollectState()
    {
        bool collected = false;

        if (keyType == KeyType.KEY_Gameboy)
        {
            if (SaveManager.keyGameboy)
            {
                collected = true;
            }
        }

        if (keyType == KeyType.KEY_Robot)
        {
            if (SaveManager.keyRobot)
            {
                collected = true;
            }
        }

        if (keyType == KeyType.KEY_Computer)
        {
            if (SaveManager.keyComputer)
            {
                collected = true;
            }
        }

        if (keyType == KeyType.KEY_Phone)
        {
            if (SaveManager.keyPhone)
            {
                collected = true;
            }
        }

        if (collected)
        {
            gameObject.SetActive(false);
        }
    }
}
