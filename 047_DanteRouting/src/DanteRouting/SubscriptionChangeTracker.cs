/*
 * Watches subscription changes on each Dante destination that DanteDestTracker reports, and after
 * a quiet period passes the destination to RegistrySite.InsertBuilder. When a destination is added
 * it gets a SubscriptionChanged handler and, if StreamConverter.PublishAssistant returns true, an
 * immediate InsertBuilder call; removal only detaches the handler. Each change stamps the
 * destination with a due time in a lock-guarded dictionary, so a burst of changes collapses into
 * one entry whose deadline keeps moving later. A background thread polls, takes due entries out
 * under the lock and calls InsertBuilder on each outside it, logging and skipping any that throw.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using SolteRen.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.DanteRouting
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IDanteRoutingInitComponent))]
    internal sealed class SubscriptionChangeTracker : IDanteRoutingInitComponent
    {

        /// <summary>
        /// Quiet period, in EnvironmentEx.TickCount64 units, added to the current reading; a
        /// destination is processed only once this much has elapsed since its latest change.
        /// </summary>
        private const ulong historyLengthTicks = 2000;

        /// <summary>
        /// Despite its name, this holds the DanteDestTracker singleton, which supplies the add and
        /// remove events and the channel-to-destination lookups.
        /// </summary>
        private readonly DanteDestTracker domainsManager;

        private readonly RegistrySite registrySite;

        /// <summary>
        /// Maps each destination to its due tick, one entry per destination, so repeated changes
        /// overwrite the deadline rather than queue extra work.
        /// </summary>
        private readonly Dictionary<IDanteAudioDest, ulong> delayedDests = new Dictionary<IDanteAudioDest, ulong>();

        #region construction and destruction

        [ImportingConstructor]
        private SubscriptionChangeTracker(RegistrySite registrySite)
        {
            domainsManager = DanteDestTracker.Instance;
            this.registrySite = registrySite;

            // IsBackground lets the process exit without ending this thread's endless loop.
            var thread = new Thread(ThreadFunc)
            {
                Name = "DanteRouting.NetworkTracking.SubscriptionTracker",
                IsBackground = true,
                Priority = ThreadPriority.BelowNormal
            };

            thread.Start();
            ThreadManager.Add(thread);

            // Subscribed after the thread starts; destinations the tracker announced before this
            // point raise no DanteDestAdded here and so get no handler.
            domainsManager.DanteDestAdded += DomainsManagerOnDanteDestAdded;
            domainsManager.DanteDestRemoved += DomainsManagerOnDanteDestRemoved;
        }

        #endregion

        #region properties

        private static TraceSource Trace
        {
            get { return DanteRoutingTraceSource.Trace; }
        }

        #endregion

        #region instance methods

        private void StartMonitoringSubscriptionChanges(IDanteAudioDest audioDest)
        {
            PriroraAssert.Assert(audioDest != null, "audioDest != null");
            Trace.TraceEvent(TraceEventType.Information, 0, "SubscriptionTracker.StartMonitoringSubscriptionChanges({0})", audioDest);
            var rxChannel = audioDest.RxChannel;
            PriroraAssert.Assert(rxChannel != null, "rxChannel != null");

            rxChannel.SubscriptionChanged += RxChannel_SubscriptionChanged;
        }

        private void StopMonitoringSubscriptionChanges(IDanteAudioDest audioDest)
        {
            PriroraAssert.Assert(audioDest != null, "audioDest != null");
            Trace.TraceEvent(TraceEventType.Information, 0, "SubscriptionTracker.StopMonitoringSubscriptionChanges({0})", audioDest);
            var rxChannel = audioDest.RxChannel;
            PriroraAssert.Assert(rxChannel != null, "rxChannel != null");

            rxChannel.SubscriptionChanged -= RxChannel_SubscriptionChanged;
        }

        /// <summary>
        /// For example, changes at ticks 1000 and 1500 leave a due time of 3500, so the destination
        /// is processed once, on the first poll at or after 3500.
        /// </summary>
        private void UpdateSuperDelayedSet(IDanteAudioDest audioDest)
        {
            var now = EnvironmentEx.TickCount64;
            lock (delayedDests)
            {
                delayedDests[audioDest] = now + historyLengthTicks;
            }
        }

        private void ThreadFunc()
        {
            ThreadManager.Add();

            while (true)
            {
                // Polling step: a due entry can wait up to about this long past its deadline.
                Thread.Sleep(100);

                IDanteAudioDest[] readyForProcessing;
                lock (delayedDests)
                {
                    var tickCountNow = EnvironmentEx.TickCount64;
                    // ToArray materialises the due keys before the removals below, since removing
                    // entries while the query still enumerated the dictionary would throw.
                    readyForProcessing = (from dad in delayedDests where dad.Value <= tickCountNow select dad.Key).ToArray();

                    foreach (var dad in readyForProcessing)
                    {
                        delayedDests.Remove(dad);
                    }
                }

                if (readyForProcessing.Length != 0)
                {
                    foreach (var dad in readyForProcessing)
                    {
                        try
                        {
                            // Called outside the lock so slow builder work does not block the
                            // handlers that stamp new changes.
                            registrySite.InsertBuilder(dad);
                        }
                        catch (Exception ex)
                        {
                            // A failing destination is dropped, not retried, until its next
                            // subscription change stamps it again.
                            Trace.TraceEvent(TraceEventType.Error, 0, "Encountered error handling change of subscription at {0}: {1}", dad, ex.Message);
                        }
                    }
                }
            }
        }

        #endregion

        #region event handlers

        private void DomainsManagerOnDanteDestAdded(object sender, RegistrationEventArgs<IDanteAudioDest> e)
        {
            var danteAudioDest = e.Item;
            StartMonitoringSubscriptionChanges(danteAudioDest);
            // Only a true result inserts immediately; otherwise the destination reaches
            // InsertBuilder only after its first subscription change and quiet period.
            if (StreamConverter.PublishAssistant(danteAudioDest))
            {
                registrySite.InsertBuilder(danteAudioDest);
            }
        }

        private void DomainsManagerOnDanteDestRemoved(object sender, RegistrationEventArgs<IDanteAudioDest> e)
        {
            var danteAudioDest = e.Item;
            StopMonitoringSubscriptionChanges(danteAudioDest);
        }

        private void RxChannel_SubscriptionChanged(object sender, EventArgs e)
        {
            // The sender is cast to RxChannel to find its destination; a channel no longer in the
            // tracker's map is ignored.
            var dad = domainsManager.GetDanteAudioDest((RxChannel)sender);
            if (dad == null)
            {
                return;
            }

            UpdateSuperDelayedSet(dad);
        }
        #endregion
    }
}
