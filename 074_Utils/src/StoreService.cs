/*
 * Wraps one WMI event watcher that is built from a WQL event query string with the given handler
 * attached. The constructor starts it, DeployAddin and CloneOptions restart and stop it, and
 * Dispose stops and disposes it. Failures while creating, starting or stopping are written to the
 * supplied TraceSource, not thrown.
 */
using System;using System.Diagnostics;using System.Management;using static System.Diagnostics.TraceEventType;
using static System.GC;
namespace PRIRORA.UtilsLib
{
    public class StoreService: IDisposable
    {
        private readonly ManagementEventWatcher watcher;
        private TraceSource trace;
        private bool disposed;
        public StoreService(string query, EventArrivedEventHandler handler, TraceSource trace)
        {
            this.trace = trace;
            try {
                watcher = new ManagementEventWatcher();
                // The handler and the query are set before Start, which begins delivering events.
                watcher.EventArrived += handler;
                watcher.Query = new WqlEventQuery(query);
                watcher.Start();
            }
            catch (Exception e) {
                this.trace.TraceEvent(Error, 0, "Exception when initialising WmiWatcher object {0}", e);
            }
        }

        /// <summary>
        /// Runs its cleanup once, and skips the watcher when its construction failed.
        /// </summary>
        protected virtual void CheckPartition(bool disposing)
        {
            if (disposed) {
                return;
            }

            if (disposing && watcher != null) {
                watcher.Stop();
                watcher.Dispose();
            }

            disposed = true;
        }

        public void Dispose()
        {
            CheckPartition(true);
            SuppressFinalize(this);
        }

        /// <summary>
        /// Restarts delivery after CloneOptions has stopped it; if the watcher's construction
        /// failed, this only logs an error.
        /// </summary>
        public void DeployAddin()
        {
            try {
                watcher.Start();
            }
            catch (Exception e) {
                trace.TraceEvent(Error, 0, "WmiWatcher Exception during Start() {0}", e);
            }
        }

        public void CloneOptions()
        {
            try {
                watcher.Stop();
            }
            catch (Exception e) {
                trace.TraceEvent(Error, 0, "WmiWatcher Exception during Stop() {0}", e);
            }
        }
    }
}
