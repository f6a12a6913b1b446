/*
 * Wraps a WMI event watcher that is created, subscribed to the caller's handler and started inside
 * the constructor, so events can reach the handler as soon as it returns. Construction, Start and
 * Stop catch any exception and write it to the trace source as an error instead of throwing.
 * Dispose stops and releases the watcher at most once.
 */
using System;
using System.Diagnostics;
using System.Management;

namespace PRIRORA.UtilsLib.Platform
{
    public class WmiWatcher : IDisposable
    {
        private readonly ManagementEventWatcher wmiWatch;

        private readonly TraceSource tracer;

        /// <summary>
        /// Set by the first Dispose so that later calls skip the stop-and-release step.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Constructs and starts the WMI Watcher for ManagementEventWatcher objects
        /// </summary>
        /// <param name="queryStr">WQL event query to watch.</param>
        /// <param name="handler">handler to receive events asynchronously</param>
        /// <param name="trace">trace source that receives errors</param>
        public WmiWatcher(string queryStr, EventArrivedEventHandler handler, TraceSource trace)
        {
            tracer = trace;
            try
            {
                wmiWatch = new ManagementEventWatcher();
                // The handler and query are set before Start so delivery begins with the handler
                // already attached.
                wmiWatch.EventArrived += handler;
                wmiWatch.Query = new WqlEventQuery(queryStr);
                wmiWatch.Start();
            }
            catch (Exception ex)
            {
                // The object is still built after a failure; wmiWatch stays null if the watcher
                // itself could not be created.
                tracer.TraceEvent(TraceEventType.Error, 0, "Exception when initialising WmiWatcher object {0}", ex);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Null when creating the watcher failed in the constructor.
                    if (wmiWatch != null)
                    {
                        wmiWatch.Stop();
                        wmiWatch.Dispose();
                    }
                }

                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // ReSharper disable once GCSuppressFinalizeForTypeWithoutDestructor
            GC.SuppressFinalize(this);
        }

        public void Start()
        {
            try
            {
                // Callers get no exception or return value here, so a failed start shows only in
                // the trace.
                wmiWatch.Start();
            }
            catch (Exception ex)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "WmiWatcher Exception during Start() {0}", ex);
            }
        }

        public void Stop()
        {
            try
            {
                wmiWatch.Stop();
            }
            catch (Exception ex)
            {
                tracer.TraceEvent(TraceEventType.Error, 0, "WmiWatcher Exception during Stop() {0}", ex);
            }
        }
    }
}
