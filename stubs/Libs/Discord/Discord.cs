// Stands in for the Discord GameSDK core (Discord.Discord, ActivityManager, Result); its data types are the game's
// src/Discord. No Discord client runs here: the activity set last is kept (LastActivity) and each UpdateActivity
// callback is answered Result.Ok at the next RunCallbacks, where the SDK answers them.
using System;
using System.Collections.Generic;

namespace Discord
{
    public enum Result
    {
        Ok = 0
    }

    public class Discord : IDisposable
    {
        readonly ActivityManager activityManager = new ActivityManager();

        public Discord(long clientId, ulong flags)
        {
            // no Discord client to connect to
        }

        public ActivityManager GetActivityManager()
        {
            return activityManager;
        }

        public void RunCallbacks()
        {
            activityManager.RunCallbacks();
        }

        public void Dispose()
        {
            // nothing was opened
        }
    }

    public class ActivityManager
    {
        public delegate void UpdateActivityHandler(Result result);

        readonly Queue<Action> pending = new Queue<Action>();

        /// <summary>
        /// Not in the SDK: the activity Discord would show.
        /// </summary>
        public Activity LastActivity { get; private set; }

        public void UpdateActivity(Activity activity, UpdateActivityHandler callback)
        {
            LastActivity = activity;
            pending.Enqueue(() => callback(Result.Ok));
        }

        internal void RunCallbacks()
        {
            while (pending.Count > 0)
            {
                pending.Dequeue()();
            }
        }
    }
}
