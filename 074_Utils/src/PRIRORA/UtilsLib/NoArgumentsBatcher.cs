using System;
using System.Diagnostics;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Collapses requests to call an action: requests that arrive within the interval of each
    /// other lead to one call of the action, on the batcher's own thread.
    /// </summary>
    public sealed class NoArgumentsBatcher : IDisposable
    {
        private readonly Batcher<bool> batcher;

        public NoArgumentsBatcher(string name, TraceSource traceSource, Action action, int interval = Batcher<bool>.DefaultInterval)
        {
            PriroraAssert.Assert(action != null, "action != null");
            batcher = new Batcher<bool>(name, traceSource, requests => action(), interval);
        }

        /// <summary>
        /// Asks for the action to be called once the requests stop arriving.
        /// </summary>
        public void RequestToCallAction()
        {
            batcher.Add(true);
        }

        public void Dispose()
        {
            batcher.Dispose();
        }
    }
}
