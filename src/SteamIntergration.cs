using Steamworks;

/// <summary>
/// Unlocks achievements on the platform's achievement service.
/// </summary>
public static class SteamIntergration
{
    public static void UnlockAchievement(string id)
    {
        SteamUserStats.SetAchievement(id);
        SteamUserStats.StoreStats();
    }
}
