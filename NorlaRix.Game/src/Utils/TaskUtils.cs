using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace NorlaRix.Game.Utils;

/// <summary>
/// Runs work off the calling thread, on a thread of its own rather than the shared pool, so long
/// loads and downloads do not hold up the pool or the update thread.
/// </summary>
public static class TaskUtils
{
    public static Task LongRun(Action action)
        => Task.Factory.StartNew(action, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);

    /// <summary>
    /// The returned task completes when the task made by the function does.
    /// </summary>
    public static Task LongRun(Func<Task> function)
        => Task.Factory.StartNew(function, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default).Unwrap();

    public static Task<T> LongRun<T>(Func<T> function)
        => Task.Factory.StartNew(function, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);

    /// <summary>
    /// Starts the tasks in order, never more than maxConcurrency at once, and completes when all
    /// have.
    /// </summary>
    public static async Task RunTasksConcurrently(this IEnumerable<Func<Task>> tasks, int maxConcurrency)
    {
        using var slots = new SemaphoreSlim(maxConcurrency);

        await Task.WhenAll(tasks.Select(async task =>
        {
            await slots.WaitAsync();
            try
            {
                await task();
            }
            finally
            {
                slots.Release();
            }
        }).ToList());
    }
}
