// Stand-in for the Discord Game SDK (Discord, ActivityManager, Activity): no Discord client is reached; the last activity set is kept in Discord.LastActivity and callbacks answer Result.Ok.
using System;

namespace Discord
{
    public enum Result { Ok = 0, NotRunning = 27 }

    public enum CreateFlags { NoRequireDiscord = 1 }

    public class ResultException : Exception
    {
        public readonly Result Result;
        public ResultException(Result result) : base(result.ToString()) => Result = result;
    }

    public struct ActivityTimestamps
    {
        public long Start;
    }

    public struct Activity
    {
        public string State;
        public string Details;
        public ActivityTimestamps Timestamps;
    }

    public class ActivityManager
    {
        public delegate void UpdateActivityHandler(Result result);

        /// <summary>
        /// Stores the activity and calls back at once with Ok. The real SDK reports the result
        /// later, from RunCallbacks.
        /// </summary>
        public void UpdateActivity(Activity activity, UpdateActivityHandler callback) { Discord.LastActivity = activity; callback?.Invoke(Result.Ok); }
    }

    public class Discord : IDisposable
    {
        public static bool FailToCreate;
        public static Activity? LastActivity;
        readonly ActivityManager activityManager = new ActivityManager();

        public Discord(long clientId, ulong flags)
        {
            if (FailToCreate) throw new ResultException(Result.NotRunning);
        }

        public ActivityManager GetActivityManager() => activityManager;
        public void RunCallbacks() { }
        public void Dispose() { }
    }
}
