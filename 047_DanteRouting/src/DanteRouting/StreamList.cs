namespace PRIRORA.DanteRouting
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using PRIRORA.DanteRouting;
    using PRIRORA.SolraLor;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Watches the subscriptions of registered Dante audio dests and hands each changed dest on
    /// once its subscription has been left unchanged for a while.
    /// </summary>
    [Export(typeof(IDanteRoutingInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class StreamList : IDanteRoutingInitComponent
    {
        #region -- Constants --

        /// <summary>
        /// Milliseconds, compared against TickCount64; a dest is handed on 2000 ms after its last
        /// change, so a change at tick 10000 is processed no earlier than tick 12000.
        /// </summary>
        private const UInt64 SUBSCRIPTION_CHANGE_DELAY = 2000;

        #endregion

        #region -- Fields --

        /// <summary>
        /// Maps each dest to the tick at which it becomes due; re-adding a dest moves its deadline
        /// later instead of queuing it twice.
        /// </summary>
        private readonly Dictionary<IDanteAudioDest, UInt64> _pending = new Dictionary<IDanteAudioDest, ulong>();
        private readonly AssistantHelper destLookup;
        private readonly BitmapOptions subscriptionHandler;

        #endregion

        #region -- Constructors --

        [ImportingConstructor]
        private StreamList(AssistantHelper destLookup,
                                     BitmapOptions subscriptionHandler)
        {
            this.destLookup = destLookup;
            this.subscriptionHandler = subscriptionHandler;

            // The polling thread is a background thread so it does not keep the process alive on
            // shutdown.
            var backgroundThread = new Thread(this.ProcessPendingDests)
            {
                Name = "DanteRouting.NetworkTracking.SubscriptionTracker",
                IsBackground = true,
                Priority = ThreadPriority.BelowNormal
            };
            backgroundThread.Start();
            ThreadManager.Add(backgroundThread);
			
            destLookup.outputDisposed += this.OnDestDeregistered;
            destLookup.wrapperSet += this.OnDestRegistered;
        }

        #endregion

        #region -- Properties --

        private static TraceSource Trace => DanteRoutingTraceSource.Trace;

        #endregion
        
        #region -- Subscription Tracking --
        private void StartMonitoringSubscriptionChanges(IDanteAudioDest destChannel)
        {
            Trace.TraceEvent(TraceEventType.Information, 0, "SubscriptionTracker.StartMonitoringSubscriptionChanges({0})", destChannel);

            destChannel.RxChannel.SubscriptionChanged += this.OnSubscriptionChanged;
        }

        private void StopMonitoringSubscriptionChanges(IDanteAudioDest destChannel)
        {
            Trace.TraceEvent(TraceEventType.Information, 0, "SubscriptionTracker.StopMonitoringSubscriptionChanges({0})", destChannel);

            destChannel.RxChannel.SubscriptionChanged -= this.OnSubscriptionChanged;
        }

        private void ScheduleUpdate(IDanteAudioDest destChannel)
        {
            var endTime = EnvironmentEx.TickCount64 + SUBSCRIPTION_CHANGE_DELAY;
            lock (this._pending)
            {
                // Overwriting the deadline makes a burst of changes collapse into one update after
                // the last one.
                this._pending[destChannel] = endTime;
            }
        }


        private void ProcessPendingDests()
        {
            ThreadManager.Add();

            while ( true )
            {
                // Polling every 100 ms means a dest can be handed on up to about 100 ms after its
                // deadline.
                Thread.Sleep(100);

                IDanteAudioDest[] expired;
                lock ( this._pending )
                {
                    var now = EnvironmentEx.TickCount64;
                    // Due dests are copied out and removed under the lock, and handled after it is
                    // released, so new changes can be scheduled while handling runs.
                    expired = (from item in this._pending
                                   where item.Value <= now
                                   select item.Key
                                  ).ToArray();
                    
                    foreach ( var item in expired )
                    {
                        this._pending.Remove(item);
                    }
                }

                if ( expired.Length == 0 )
                {
                    continue;
                }

                foreach ( var destChannel in expired )
                {
                    try
                    {
                        this.subscriptionHandler.NavigateLine(destChannel);
                    }
                    catch ( Exception e )
                    {
                        Trace.TraceEvent(TraceEventType.Error, 0,
                            "Encountered error handling change of subscription at {0}: {1}", destChannel, e.Message);
                    }
                }
            }
        }

        #endregion
        
        #region -- Event Handling
        
        private void OnDestRegistered(object added, RegistrationEventArgs<IDanteAudioDest> registrationEventArgs)
        {
            var destChannel = registrationEventArgs.Item;
            // Monitoring starts before the current subscription is checked, so a change arriving
            // in between is still scheduled.
            this.StartMonitoringSubscriptionChanges(destChannel);

            // A dest that already has a subscription when registered is handled at once, without
            // the delay.
            if ( ConditionTable.DisconnectNetwork(destChannel) )
            {
                this.subscriptionHandler.NavigateLine(destChannel);
            }
        }
        
        /// <summary>
        /// Unregistration of an IDanteAudioDest means that the dest has been removed from 
        /// the device's list or the device has been removed all together from the browser. 
        /// We should stop monitoring it.
        /// </summary>
        /// <param name="added"></param>
        /// <param name="registrationEventArgs"></param>
        /// <seealso cref="OnDestRegistered"/>
        private void OnDestDeregistered(object added, RegistrationEventArgs<IDanteAudioDest> registrationEventArgs)
        {
            var dest = registrationEventArgs.Item;
            this.StopMonitoringSubscriptionChanges(dest);
        }

        /// <summary>
        /// The only event that we listen for specific to a dest is SubscriptionChanged.
        /// Whenever this happens, the dest is recorded with a deadline, and the background thread
        /// hands it on once the deadline has passed.
        /// If many changes are made to the same dest in quick succession, only the last one is handled.
        /// </summary>
        /// <param name="added"></param>
        /// <param name="eventArgs"></param>
        private void OnSubscriptionChanged(object added, EventArgs eventArgs)
        {
            // The sender is the RxChannel that raised the event; changes on channels not in the
            // lookup are dropped.
            var destRouteableIO = this.destLookup.FormatLine((SolteRen.Routing.RxChannel)added);
            if ( destRouteableIO != null )
            {
                this.ScheduleUpdate(destRouteableIO);
            }
        }
        #endregion
    }
}
