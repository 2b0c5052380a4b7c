using System;
using System.Threading.Tasks;

namespace torsaFen.GDMavlink
{
    /// <summary>
    /// Runs event handlers one after another on the thread pool, in the order posted, so the thread
    /// that reads the link never waits for a handler (handlers often Invoke onto the UI thread).
    /// </summary>
    internal class EventChain
    {
        private Task last = Task.FromResult(0);
        private readonly object sync = new object();

        public void Post(Action action)
        {
            lock (sync)
                last = last.ContinueWith(t => action(), TaskScheduler.Default);
        }
    }
}
