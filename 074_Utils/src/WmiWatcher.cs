/*
 * Subscribes a caller's handler to WMI events that match an event query and starts watching in the
 * constructor. Start and Stop let callers resume or pause delivery. They and the constructor trace
 * exceptions instead of throwing. Dispose stops and releases the watcher once, and the class has
 * no finalizer.
 */
using System;
using System.Diagnostics;
using System.Management;

namespace PRIRORA.UtilsLib
{
    public class WmiWatcher : IDisposable
    {
        private TraceSource trace;
        private readonly ManagementEventWatcher watcher;

        private bool disposed;

        public WmiWatcher(string query,
            EventArrivedEventHandler handler,
            TraceSource trace)
        {
            this.trace = trace;
            try
            {
                // The handler is attached and the query set before Start, so the first events
                // reach the handler.
                watcher = new ManagementEventWatcher();
                watcher.EventArrived += handler;
                watcher.Query = new WqlEventQuery(query);
                watcher.Start();
            }
            catch (Exception e)
            {
                // The failure is only traced, so construction always completes, and a later Start
                // call can retry.
                this.trace.TraceEvent(TraceEventType.Error, 0, "Exception when initialising WmiWatcher object {0}", e);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            // Stopping before disposal ends event delivery. The null check covers a watcher
            // constructor that threw.
            if (disposing && watcher != null)
            {
                watcher.Stop();
                watcher.Dispose();
            }

            // Set on both paths so any later call returns early.
            disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Start()
        {
            try
            {
                // Any exception, including one raised because the watcher was never created, is
                // traced and swallowed.
                watcher.Start();
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "WmiWatcher Exception during Start() {0}", e);
            }
        }

        public void Stop()
        {
            try
            {
                watcher.Stop();
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "WmiWatcher Exception during Stop() {0}", e);
            }
        }
    }
}
