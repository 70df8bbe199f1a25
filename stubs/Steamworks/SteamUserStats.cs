// Stand-in for the platform's achievement service: achievements are kept in memory only.
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamUserStats
    {
        private static readonly HashSet<string> unlocked = new HashSet<string>();

        public static bool SetAchievement(string pchName)
        {
            unlocked.Add(pchName);
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = unlocked.Contains(pchName);
            return true;
        }

        public static bool ClearAchievement(string pchName)
        {
            unlocked.Remove(pchName);
            return true;
        }

        /// <summary>
        /// Sends nothing; the platform's StoreStats uploads changed achievements to its servers.
        /// </summary>
        public static bool StoreStats()
        {
            return true;
        }
    }
}
