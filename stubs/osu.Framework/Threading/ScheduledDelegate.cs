// A stand-in for osu!framework: a piece of work queued on a scheduler, once or repeatedly.
using System;

namespace osu.Framework.Threading
{
    public class ScheduledDelegate
    {
        /// <summary>The time at which the work next runs.</summary>
        public double ExecutionTime { get; internal set; }

        /// <summary>The gap between runs of repeating work; -1 when it runs once.</summary>
        public double RepeatInterval { get; internal set; } = -1;

        /// <summary>Whether repeating work that fell behind runs once per missed interval instead of once.</summary>
        public bool PerformRepeatCatchUpExecutions { get; set; } = true;

        public bool Cancelled { get; private set; }

        public bool Completed { get; internal set; }

        internal readonly Action Task;

        public ScheduledDelegate(Action task, double executionTime = 0, double repeatInterval = -1)
        {
            Task = task;
            ExecutionTime = executionTime;
            RepeatInterval = repeatInterval;
        }

        public void Cancel() => Cancelled = true;

        /// <summary>Runs the work now.</summary>
        public void RunTask()
        {
            if (Cancelled)
                return;

            Task();
            if (RepeatInterval < 0)
                Completed = true;
        }
    }
}
