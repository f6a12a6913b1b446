/*
 * Wraps one WMI event watcher: the constructor builds it from a WQL event query, attaches the
 * caller's handler and starts it at once, logging any failure to the given TraceSource instead of
 * throwing. AddDrive and FreeClient start and stop that same watcher and also only log errors.
 * Dispose releases the watcher once through ResolveCommand.
 */
using System;
using System.Diagnostics;
using System.Management;


namespace PRIRORA.UtilsLib
{
    public class ConfigHelper : IDisposable
    {
        private readonly TraceSource trace;
        private readonly ManagementEventWatcher watcher;
        private bool disposed;

        public ConfigHelper(string query, EventArrivedEventHandler handler, TraceSource traceSource)
        {
            trace = traceSource;
            try
            {
                watcher = new ManagementEventWatcher();
                watcher.EventArrived += handler;
                watcher.Query = new WqlEventQuery(query);

                watcher.Start();
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Exception when initialising WmiWatcher object {0}", ex);
            }
        }

        protected virtual void ResolveCommand(bool disposing)
        {
            // The disposed flag makes every later Dispose call do nothing.
            if (disposed) return;

            // watcher stays null when the constructor threw before assigning it, and this check
            // keeps Dispose from failing in that case.
            if (disposing && watcher != null)
            {
                watcher.Stop();
                watcher.Dispose();
            }
            disposed = true;
        }

        public void Dispose()
        {
            ResolveCommand(true);
            GC.SuppressFinalize(this);
        }

        public void AddDrive()
        {
            try
            {
                watcher.Start();
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "WmiWatcher Exception during Start() {0}", e);
            }
        }

        public void FreeClient()
        {
            try {  watcher.Stop(); } catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "WmiWatcher Exception during Stop() {0}", e);
            }
        }
    }
}
