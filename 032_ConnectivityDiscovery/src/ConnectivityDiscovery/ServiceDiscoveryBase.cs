/*
 * Supplies the shared parts of periodic service discovery: a polling loop, handlers for find
 * progress and completion, and a FindCompleted event that threads can subscribe to at the same
 * time. During a find, each reported endpoint is appended under syncRoot to the list passed as
 * user state. On completion the event is raised and findInProgress is cleared, so a later
 * ReplaceDeployment call can start a new find. ServiceDiscovery<TContract> wires these handlers to
 * its client and sets findInProgress.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel.Discovery;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using EPM = System.ServiceModel.Discovery.EndpointDiscoveryMetadata;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    /// <summary>
    /// Each ReplaceDeployment call starts one discovery pass; ThreadMain repeats it until
    /// ExitSignal is set.
    /// </summary>
    public abstract class ServiceDiscoveryBase : ServerThreadBase
    {
        /// <summary>
        /// ThreadMain waits this many milliseconds on ExitSignal before each pass, so passes start
        /// about 10 seconds apart until the signal is set.
        /// </summary>
        public const int queryID = 10000;
        /// <summary>
        /// Receives the text of any exception that ReplaceDeployment throws inside ThreadMain.
        /// </summary>
        protected static readonly SeverityTraceSource activeFont = new SeverityTraceSource("ServiceDiscoveryBase", SourceLevels.Warning, true, false);

        private EventHandler<FindCompletedEventArgs> findCompleted;

        private readonly object syncRoot = new object();
        /// <summary>
        /// Volatile because the completion callback clears it without the lock that derived code
        /// takes to set it.
        /// </summary>
        protected volatile bool findInProgress;

        protected ServiceDiscoveryBase()
        {
        }

        public event EventHandler<FindCompletedEventArgs> FindCompleted
        {
            add
            {
                // Subscribes without a lock: combines with the last seen delegate and retries if
                // another thread replaced the field in between.
                EventHandler<FindCompletedEventArgs> previousHandler = findCompleted;
                EventHandler<FindCompletedEventArgs> comparand;
                do
                {
                    comparand = previousHandler;
                    EventHandler<FindCompletedEventArgs> eventHandler = (EventHandler<FindCompletedEventArgs>)Delegate.Combine(comparand, value);
                    previousHandler = Interlocked.CompareExchange(ref findCompleted, eventHandler, comparand);
                }
                while (previousHandler != comparand);
            }

            remove
            {
                EventHandler<FindCompletedEventArgs> previousHandler = findCompleted;
                EventHandler<FindCompletedEventArgs> comparand;
                do
                {
                    comparand = previousHandler;
                    EventHandler<FindCompletedEventArgs> eventHandler = (EventHandler<FindCompletedEventArgs>)Delegate.Remove(comparand, value);
                    previousHandler = Interlocked.CompareExchange(ref findCompleted, eventHandler, comparand);
                }
                while (previousHandler != comparand);
            }
        }

        protected object SyncRoot
        {
            get
            {
                return syncRoot;
            }
        }

        public abstract void ReplaceDeployment();

        protected override void ThreadMain()
        {
            ThreadManager.Add();

            while (!ExitSignal.WaitOne(queryID))
            {
                try
                {
                    ReplaceDeployment();
                }
                catch (Exception ex)
                {
                    activeFont.TraceEvent(TraceEventType.Error, 0, ex.ToString());
                }
            }
        }

        protected void OnFindProgressChanged(object sender, FindProgressChangedEventArgs e)
        {
            // Taking syncRoot makes this callback wait until FindAsync has returned, and it
            // serialises appends to the shared list.
            lock (syncRoot)
            {
                List<EPM> endpoints = e.UserState as List<EPM>;

                if (endpoints != null)
                {
                    endpoints.Add(e.EndpointDiscoveryMetadata);
                }
            }
        }

        protected void OnFindCompleted(object sender, FindCompletedEventArgs e)
        {
            lock (syncRoot)
            {
                List<EPM> endpoints = e.UserState as List<EPM>;

                // Only finds started with a list as user state raise FindCompleted, but
                // findInProgress is cleared in either case.
                if (endpoints != null)
                { 
                    OnFindCompleted(e);
                }
            }

            findInProgress = false;
        }

        protected virtual void OnFindCompleted(FindCompletedEventArgs e)
        {
            // Copies the field to a local first, so a concurrent remove cannot set it to null
            // between the check and the call.
            EventHandler<FindCompletedEventArgs> previousHandler = this.findCompleted;

            if (previousHandler != null)
            {
                previousHandler(this, e);
            }
        }
    }
}
