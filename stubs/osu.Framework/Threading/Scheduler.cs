// A stand-in for osu!framework: work queued from any thread and run on the update thread, at once or after a delay.
using System;
using System.Collections.Generic;
using System.Threading;
using osu.Framework.Timing;

namespace osu.Framework.Threading
{
    public class Scheduler
    {
        private readonly List<ScheduledDelegate> queue = new List<ScheduledDelegate>();
        private readonly Func<bool> isMainThread;
        private IClock clock;

        public Scheduler()
            : this(null, null)
        {
        }

        /// <param name="mainThreadCheck">Whether the calling thread is the one that runs this scheduler.</param>
        /// <param name="clock">The clock delayed work is measured against (real time when null).</param>
        public Scheduler(Func<bool> mainThreadCheck, IClock clock)
        {
            int owner = Environment.CurrentManagedThreadId;
            isMainThread = mainThreadCheck ?? (() => Environment.CurrentManagedThreadId == owner);
            this.clock = clock ?? new StopwatchClock(true);
        }

        internal IClock Clock
        {
            get => clock;
            set => clock = value;
        }

        private double currentTime => clock.CurrentTime;

        /// <summary>Queues work for the next update; with forceScheduled false, work from the update thread runs at once.</summary>
        public ScheduledDelegate Add(Action task, bool forceScheduled = true)
        {
            if (!forceScheduled && isMainThread())
            {
                task();
                return null;
            }

            var scheduled = new ScheduledDelegate(task, currentTime);
            lock (queue)
                queue.Add(scheduled);
            return scheduled;
        }

        public void Add(ScheduledDelegate task)
        {
            lock (queue)
                queue.Add(task);
        }

        /// <summary>Queues work to run once timeUntilRun milliseconds have passed (and then every timeUntilRun when repeating).</summary>
        public ScheduledDelegate AddDelayed(Action task, double timeUntilRun, bool repeat = false)
        {
            var scheduled = new ScheduledDelegate(task, currentTime + timeUntilRun, repeat ? timeUntilRun : -1);
            lock (queue)
                queue.Add(scheduled);
            return scheduled;
        }

        /// <summary>Removes every queued piece of work.</summary>
        public void CancelDelayedTasks()
        {
            lock (queue)
            {
                foreach (var task in queue)
                    task.Cancel();
                queue.Clear();
            }
        }

        /// <summary>Runs the work that is due; returns how many tasks ran.</summary>
        public int Update()
        {
            double now = currentTime;
            List<ScheduledDelegate> due;

            lock (queue)
            {
                queue.RemoveAll(t => t.Cancelled || t.Completed);
                due = queue.FindAll(t => t.ExecutionTime <= now);
                due.Sort((a, b) => a.ExecutionTime.CompareTo(b.ExecutionTime));

                foreach (var task in due)
                {
                    if (task.RepeatInterval < 0)
                        queue.Remove(task);
                }
            }

            int count = 0;

            foreach (var task in due)
            {
                if (task.Cancelled)
                    continue;

                if (task.RepeatInterval < 0)
                {
                    task.RunTask();
                    count++;
                    continue;
                }

                // repeating work: once per elapsed interval when catching up, else once and rescheduled from now
                do
                {
                    task.RunTask();
                    count++;
                    task.ExecutionTime += Math.Max(task.RepeatInterval, 0);
                } while (task.PerformRepeatCatchUpExecutions && task.RepeatInterval > 0 && task.ExecutionTime <= now && !task.Cancelled);

                if (task.ExecutionTime <= now)
                    task.ExecutionTime = now + Math.Max(task.RepeatInterval, 0);
            }

            return count;
        }
    }

    /// <summary>Posts continuations of awaited work back onto a scheduler, so that async code resumes on the update thread.</summary>
    internal class SchedulerSynchronizationContext : SynchronizationContext
    {
        private readonly Scheduler scheduler;

        public SchedulerSynchronizationContext(Scheduler scheduler)
        {
            this.scheduler = scheduler;
        }

        public override void Post(SendOrPostCallback d, object state) => scheduler.Add(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => scheduler.Add(() => d(state), false);

        public override SynchronizationContext CreateCopy() => this;
    }
}
