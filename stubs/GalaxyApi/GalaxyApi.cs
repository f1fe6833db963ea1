// Stand-in for the GOG Galaxy API (Galaxy.Api). No Galaxy client runs here: Init starts nothing
// and no user is signed in, so the game keeps its in-memory fallback. Stats hold nothing and no
// listener is ever called.
using System.Collections.Generic;

namespace Galaxy.Api
{
    public static class GalaxyInstance
    {
        private static readonly IUser user = new IUser();
        private static readonly IStats stats = new IStats();
        private static readonly IListenerRegistrar registrar = new IListenerRegistrar();

        public static void Init(string clientID, string clientSecret)
        {
        }

        public static void ProcessData()
        {
        }

        public static void Shutdown()
        {
        }

        /// <summary>The last error, or null when there is none.</summary>
        public static IError GetError()
        {
            return null;
        }

        public static IUser User()
        {
            return user;
        }

        public static IStats Stats()
        {
            return stats;
        }

        public static IListenerRegistrar ListenerRegistrar()
        {
            return registrar;
        }
    }

    public class GalaxyID
    {
    }

    public interface IError
    {
        string GetName();

        string GetErrorType();

        string GetMsg();
    }

    public class IUser
    {
        internal IUser()
        {
        }

        public bool SignedIn()
        {
            return false;
        }

        /// <summary>The signed-in user's id: null, since no user is signed in.</summary>
        public GalaxyID GetGalaxyID()
        {
            return null;
        }
    }

    /// <summary>The signed-in user's stats and achievements: there is no user, so none are held
    /// and nothing is sent.</summary>
    public class IStats
    {
        internal IStats()
        {
        }

        public int GetStatInt(string name)
        {
            return 0;
        }

        public void SetStatInt(string name, int value)
        {
        }

        public void GetAchievement(string name, ref bool unlocked, ref uint unlockTime)
        {
            unlocked = false;
            unlockTime = 0;
        }

        public void SetAchievement(string name)
        {
        }

        public void StoreStatsAndAchievements()
        {
        }

        public void ResetStatsAndAchievements()
        {
        }

        public void RequestUserStatsAndAchievements()
        {
        }
    }

    public enum GalaxyTypeAndFlags
    {
        UserStatsAndAchievementsStoreListener,
        UserStatsAndAchievementsRetrieveListener,
    }

    public enum FailureReason
    {
    }

    public abstract class IGalaxyListener
    {
    }

    public abstract class IStatsAndAchievementsStoreListener : IGalaxyListener
    {
        public abstract void OnUserStatsAndAchievementsStoreSuccess();

        public abstract void OnUserStatsAndAchievementsStoreFailure(FailureReason failureReason);
    }

    public abstract class IUserStatsAndAchievementsRetrieveListener : IGalaxyListener
    {
        public abstract void OnUserStatsAndAchievementsRetrieveSuccess(GalaxyID userID);

        public abstract void OnUserStatsAndAchievementsRetrieveFailure(GalaxyID userID, FailureReason failureReason);
    }

    /// <summary>Keeps the listeners registered for each kind of event.</summary>
    public class IListenerRegistrar
    {
        private readonly Dictionary<GalaxyTypeAndFlags, List<IGalaxyListener>> listeners = new Dictionary<GalaxyTypeAndFlags, List<IGalaxyListener>>();

        internal IListenerRegistrar()
        {
        }

        public void Register(GalaxyTypeAndFlags type, IGalaxyListener listener)
        {
            if (!listeners.TryGetValue(type, out List<IGalaxyListener> list))
                listeners[type] = list = new List<IGalaxyListener>();
            list.Add(listener);
        }
    }
}
