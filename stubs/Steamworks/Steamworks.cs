// Stand-in for Steamworks.NET (the Steam client API) and its SteamManager script. No Steam client
// runs here: SteamManager never initializes, there is no signed-in user, the user-stats calls
// report failure and no callback is ever dispatched, so the game keeps its in-memory fallback.
using UnityEngine;

namespace Steamworks
{
    public class SteamManager : MonoBehaviour
    {
        /// <summary>Whether the Steam API started; it cannot without a Steam client.</summary>
        public static bool Initialized { get; private set; }
    }

    public struct AppId_t
    {
        public uint m_AppId;
    }

    public struct CSteamID
    {
        public ulong m_SteamID;

        public override string ToString()
        {
            return m_SteamID.ToString();
        }
    }

    public struct CGameID
    {
        public ulong m_GameID;

        public CGameID(AppId_t appId)
        {
            m_GameID = appId.m_AppId;
        }
    }

    public enum EResult
    {
        k_EResultOK = 1,
        k_EResultInvalidParam = 8,
    }

    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserStatsStored_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserAchievementStored_t
    {
        public ulong m_nGameID;
        public string m_rgchAchievementName;
        public uint m_nCurProgress;
        public uint m_nMaxProgress;
    }

    /// <summary>A registered handler for one kind of Steam callback.</summary>
    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        private readonly DispatchDelegate func;

        private Callback(DispatchDelegate func)
        {
            this.func = func;
        }

        public static Callback<T> Create(DispatchDelegate func)
        {
            return new Callback<T>(func);
        }
    }

    public static class SteamUtils
    {
        /// <summary>The running game's app id; none without a Steam client.</summary>
        public static AppId_t GetAppID()
        {
            return new AppId_t();
        }
    }

    public static class SteamUser
    {
        /// <summary>The signed-in user's id; no user is signed in.</summary>
        public static CSteamID GetSteamID()
        {
            return new CSteamID();
        }
    }

    public static class SteamFriends
    {
        /// <summary>The signed-in user's name; no user is signed in.</summary>
        public static string GetPersonaName()
        {
            return string.Empty;
        }
    }

    /// <summary>The user's stats and achievements: each call reports failure, since no Steam client
    /// is there to take it.</summary>
    public static class SteamUserStats
    {
        public static bool RequestCurrentStats()
        {
            return false;
        }

        public static bool StoreStats()
        {
            return false;
        }

        public static bool ResetAllStats(bool bAchievementsToo)
        {
            return false;
        }

        public static bool GetStat(string pchName, out int pData)
        {
            pData = 0;
            return false;
        }

        public static bool SetStat(string pchName, int nData)
        {
            return false;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = false;
            return false;
        }

        public static bool SetAchievement(string pchName)
        {
            return false;
        }
    }
}
