/*
 * Fades in two ending ambience loops on wake; on destroy cuts them within 0.01 s, records the
 * secret ending, saves immediately and unlocks an achievement.
 */
using UnityEngine;

public class EndingCutscene : MonoBehaviour
{
    public float fadeInTime = 2f;
    private void Awake()
    {
        LoopingAudioManager.Singleton.EnableLoop("Ending_Garden", fadeInTime);
        LoopingAudioManager.Singleton.EnableLoop("Ending_Fan", fadeInTime);
    }

    private void OnDestroy()
    {
        LoopingAudioManager.Singleton.DisableLoop("Ending_Garden", 0.01f);
        LoopingAudioManager.Singleton.DisableLoop("Ending_Fan", 0.01f);

        SaveManager.secretEnding = true;
        SaveManager.SaveNow();

        SteamIntergration.UnlockAchievement("Bad_Hardware");
    }
}
