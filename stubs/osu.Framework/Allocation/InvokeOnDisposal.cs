// A stand-in for osu!framework: runs an action when disposed (for using blocks).
using System;

namespace osu.Framework.Allocation
{
    public class InvokeOnDisposal : IDisposable
    {
        private Action action;

        public InvokeOnDisposal(Action action)
        {
            this.action = action;
        }

        public void Dispose()
        {
            action?.Invoke();
            action = null;
        }
    }
}
