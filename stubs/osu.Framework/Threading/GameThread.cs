// A stand-in for osu!framework: one of the host's threads; headless, the update thread is the one running the frames.
namespace osu.Framework.Threading
{
    public class GameThread
    {
        /// <summary>Work queued from any thread and run on this thread, once a frame.</summary>
        public Scheduler Scheduler { get; }

        internal GameThread(Scheduler scheduler)
        {
            Scheduler = scheduler;
        }
    }
}
