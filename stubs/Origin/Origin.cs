// Stand-in for the Origin SDK (Origin, Origin.Data). No Origin client runs here: Startup reports
// that the client is not there, so the game keeps its in-memory fallback; no query or grant
// reaches a service.
using System.Collections.Generic;
using Origin.Data;

namespace Origin.Data
{
    public enum OriginErrorT
    {
        SUCCESS,
        CORE_NOT_RUNNING,
    }

    public class AchievementT
    {
        public string Id;
        public string Name;
        public int Progress;
    }

    public class AchievementSetT
    {
        public string Name;
        public List<AchievementT> Achievement = new List<AchievementT>();
    }

    public class AchievementSetsT
    {
        public List<AchievementSetT> AchievementSet = new List<AchievementSetT>();
    }
}

namespace Origin
{
    public class SDK
    {
        public delegate void AchievementSetsCallback(AchievementSetsT achievementSets, OriginErrorT error);

        public delegate void AchievementCallback(AchievementT achievement, OriginErrorT error);

        public class StartupInputT
        {
        }

        public class StartupOutputT
        {
        }

        /// <summary>The signed-in user and persona: none without an Origin client.</summary>
        public ulong DefaultUser { get; private set; }

        public ulong DefaultPersona { get; private set; }

        public OriginErrorT Startup(int flags, string securityKey, StartupInputT input, out StartupOutputT output)
        {
            output = new StartupOutputT();
            return OriginErrorT.CORE_NOT_RUNNING;
        }

        public void Update()
        {
        }

        public void Shutdown()
        {
        }

        public OriginErrorT QueryAchievements(ulong user, ulong persona, bool all, List<string> achievementSetIds, int timeoutMS, AchievementSetsCallback callback)
        {
            return OriginErrorT.CORE_NOT_RUNNING;
        }

        public OriginErrorT GrantAchievement(ulong user, ulong persona, string achievementId, string achievementCode, int progress, int timeoutMS, AchievementCallback callback)
        {
            return OriginErrorT.CORE_NOT_RUNNING;
        }
    }
}
