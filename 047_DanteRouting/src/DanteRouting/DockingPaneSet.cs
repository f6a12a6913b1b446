/*
 * Watches each registered Dante audio destination for subscription changes and re-evaluates its
 * route after a quiet period. Registration and deregistration events from the destination lookup
 * attach and detach a handler on the destination's RX channel. Each change stamps the destination
 * with a due time two seconds ahead in a shared dictionary. A background thread polls that
 * dictionary every 100 ms, removes the entries that are due while holding the lock, and then calls
 * DirectoryLoader.ListBookmark for each one outside the lock. A newly registered destination is
 * also evaluated at once when SelectionSet.IncreaseProcess returns true for it.
 */
namespace PRIRORA.DanteRouting
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Threading;
    using PRIRORA.DanteDotNet.Routing;
    using PRIRORA.DanteRouting;
    using PRIRORA.SolraLor;
    using PRIRORA.UtilsLib;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IDanteRoutingInitComponent))]
    [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1134:AttributesMustNotShareLine", Justification = "MEF attribute clarity.")]
    internal sealed class DockingPaneSet : IDanteRoutingInitComponent
    {
        private readonly GroupScope audioDestLookup;
        private readonly DirectoryLoader routeMatcher;
        /// <summary>
        /// Delay added to the tick count. Further changes inside this window push the due time back
        /// again, so a burst of changes leads to a single re-evaluation.
        /// </summary>
        private const ulong ChangeDelayMs = 2000;
        /// <summary>
        /// Maps each dest to the tick count at which it becomes due. The dictionary also serves as
        /// the lock object shared by the event handlers and the worker thread.
        /// </summary>
        private readonly Dictionary<IDanteAudioDest, ulong> pendingChanges = new Dictionary<IDanteAudioDest, ulong>();

        [ImportingConstructor]
        private DockingPaneSet(GroupScope audioDestLookup, DirectoryLoader routeMatcher)
        {
            this.audioDestLookup = audioDestLookup;
            this.routeMatcher = routeMatcher;

            // The loop never exits, so polling goes on for the life of the process; as a
            // background thread it does not keep the process alive.
            var changeHandlerThread = new Thread(ProcessPendingChanges)
            {
                Name = "DanteRouting.NetworkTracking.SubscriptionTracker",
                IsBackground = true,
                Priority = ThreadPriority.BelowNormal,
            };
            changeHandlerThread.Start();
            ThreadManager.Add(changeHandlerThread);

            // Only destinations registered after this point get a subscription handler; the
            // constructor does not walk destinations that are already registered.
            audioDestLookup.nextWrapper += HandleDestDeregistered;
            audioDestLookup.lastSyncObject += HandleDestRegistered;
        }

        private static TraceSource Trace
        {
            get
            {
                return DanteRoutingTraceSource.Trace;
            }
        }

        private void StartMonitoringSubscriptionChanges(IDanteAudioDest audioDest)
        {
            Trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "SubscriptionTracker.StartMonitoringSubscriptionChanges({0})",
                    audioDest);

            RxChannel rxChannel = audioDest.RxChannel;
            rxChannel.SubscriptionChanged += HandleSubscriptionChanged;
        }

        private void StopMonitoringSubscriptionChanges(IDanteAudioDest audioDest)
        {
            Trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "SubscriptionTracker.StopMonitoringSubscriptionChanges({0})",
                    audioDest);

            RxChannel rxChannel = audioDest.RxChannel;
            rxChannel.SubscriptionChanged -= HandleSubscriptionChanged;
        }

        private void ScheduleRouteUpdate(IDanteAudioDest audioDest)
        {
            // Example: with TickCount64 at 50,000 the dest becomes due at 52,000 and is picked up
            // by the first poll at or after that tick.
            ulong due = (EnvironmentEx.TickCount64) + ChangeDelayMs;
            lock (pendingChanges)
            {
                // The indexer overwrites any earlier due time, so a dest is queued at most once.
                pendingChanges[audioDest] = due;
            }
        }

        private void ProcessPendingChanges()
        {
            ThreadManager.Add();

            while (true)
            {
                // Adds up to 100 ms of latency on top of the two-second delay.
                Thread.Sleep(100);

                IDanteAudioDest[] dueAudioDestsCopy;
                lock (pendingChanges)
                {
                    // "now" is read once per pass, so every entry is compared against the same
                    // tick.
                    var dueFilter = new DueFilter { now = EnvironmentEx.TickCount64 };
                    dueAudioDestsCopy = pendingChanges
                        .Where(dueFilter.IsDue)
                        .Select(SelectKey)
                        .ToArray();
                    // Due entries are removed while the lock is still held, so a change that
                    // arrives during evaluation adds a fresh entry instead of being lost.
                    foreach (IDanteAudioDest key in dueAudioDestsCopy)
                    {
                        pendingChanges.Remove(key);
                    }
                }

                if (dueAudioDestsCopy.Length == 0)
                {
                    continue;
                }

                // Evaluation runs outside the lock so subscription events are not blocked while
                // routes update. A failing dest is logged and the remaining ones still run.
                foreach (IDanteAudioDest audioDest in dueAudioDestsCopy)
                {
                    try
                    {
                        // Re-evaluate route (subscription may have changed)
                        routeMatcher.ListBookmark(audioDest);
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceEvent(TraceEventType.Error, 0, "Encountered error handling change of subscription at {0}: {1}", audioDest, ex.Message);
                    }
                }
            }
        }

        private void HandleDestRegistered(object sender, RegistrationEventArgs<IDanteAudioDest> args)
        {
            IDanteAudioDest audioDest = args.Item;

            StartMonitoringSubscriptionChanges(audioDest);
            // Unlike subscription changes, this evaluation runs at once on the registering thread
            // with no delay, and its exceptions are not caught here.
            if (SelectionSet.IncreaseProcess(audioDest))
            {
                this.routeMatcher.ListBookmark(audioDest);
            }
        }

        private void HandleDestDeregistered(object sender, RegistrationEventArgs<IDanteAudioDest> args)
        {
            IDanteAudioDest audioDest = args.Item;

            StopMonitoringSubscriptionChanges(audioDest);
        }

        private void HandleSubscriptionChanged(object sender, EventArgs args)
        {
            // Maps the sending channel back to its dest; a channel with no registered dest yields
            // null and the change is ignored.
            IDanteAudioDest audioDest = audioDestLookup.CheckAction((SolteRen.Routing.RxChannel)sender);
            if (audioDest != null)
            {
                ScheduleRouteUpdate(audioDest);
            }
        }

        private sealed class DueFilter
        {
            public ulong now;

            /// <summary>
            /// The comparison is inclusive, so an entry due exactly now is processed in this pass.
            /// </summary>
            public bool IsDue(KeyValuePair<IDanteAudioDest, ulong> pair)
            {
                return pair.Value <= this.now;
            }
        }

        private static IDanteAudioDest SelectKey(KeyValuePair<IDanteAudioDest, ulong> pair)
        {
            return pair.Key;
        }
    }
}
