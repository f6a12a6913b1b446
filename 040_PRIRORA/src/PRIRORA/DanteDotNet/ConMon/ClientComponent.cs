using System;
using System.Diagnostics;
using PRIRORA.Severity;

namespace PRIRORA.DanteDotNet.ConMon
{
    /// <summary>
    /// A part of a ConMon client that does its work through the client's work queue, so that its
    /// requests reach the Dante API on the runtime thread.
    /// </summary>
    public abstract class ClientComponent : IDisposable
    {
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("ConMonClientComponent", SourceLevels.Information);

        protected ClientComponent(Client client)
        {
            Client = client;
        }

        protected Client Client { get; private set; }

        protected TraceSource TraceSource => traceSource;

        /// <summary>
        /// Queues the work on the client; false, and nothing queued, when there is no client or it
        /// is not connected and the work is not to wait for it.
        /// </summary>
        protected bool EnqueueClientRequestWork(Action work, bool queueIfClientUnavailable, string workName)
        {
            var client = Client;
            return client != null && client.EnqueueComponentWork(work, queueIfClientUnavailable, workName);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Client = null;
            }
        }
    }
}
