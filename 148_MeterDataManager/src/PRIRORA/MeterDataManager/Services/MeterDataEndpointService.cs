/*
 * Base for WCF endpoint services that keep a set of endpoint strings subscribed for meter data,
 * each stamped with the time of its last subscribe call. Subscribing adds or refreshes an entry,
 * unsubscribing removes it, and a repeating timer drops entries that were not refreshed within the
 * timeout. Each change to the set raises MeterDataEndpointsChanged outside the lock. A lock guards
 * the map because the timer runs on a pool thread alongside the service calls.
 */
using PRIRORA.MeterDataServices;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;

using System.ServiceModel;
using System.Timers;
using Timer = System.Timers.Timer;

namespace PRIRORA.MeterDataManager.Services
{
    /// <summary>
    /// A single service instance handles all calls one at a time, so every client shares the same
    /// subscription map.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public abstract class MeterDataEndpointService : KeepAliveService
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("MeterDataEndpointService", SourceLevels.Information);
        public event EventHandler MeterDataEndpointsChanged;

        protected MeterDataEndpointService()
        {
            m_endpointSubscriptionTimer.Elapsed += EndpointSubscriptionTimerElapsedHandler;
            m_endpointSubscriptionTimer.Start();
        }

        /// <summary>
        /// Exceptions are logged and swallowed so that one failed check does not escape the timer
        /// thread, and the timer keeps firing.
        /// </summary>
        private void EndpointSubscriptionTimerElapsedHandler(Object sender, ElapsedEventArgs e)
        {
            try
            {
                ThreadManager.AddAndSetDebugName($"{nameof(MeterDataEndpointService)} {nameof(EndpointSubscriptionTimerElapsedHandler)}");

                CheckForTimedOutSubscriptions();
            }
            catch (Exception ex)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, ex.ToString());
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// An entry is removed only when its age, measured from the start of the check, is strictly
        /// greater than 60000 ms. Example: an endpoint subscribed at 0 s is 60000 ms old when the
        /// timer fires at 60 s, so it stays, and it is removed at 120 s. A stale endpoint can
        /// therefore remain for about two timer periods. The event fires once for each removed
        /// endpoint.
        /// </summary>
        private void CheckForTimedOutSubscriptions()
        {
            DateTime now = DateTime.Now;
            Dictionary<String, DateTime> endpoints;
            // Copy the timed values for checking, to avoid locking the object
            lock (m_lock)
            {
                // The snapshot lets the loop take the lock and raise events without
                // changing the collection while it is being enumerated.
                endpoints = new Dictionary<String, DateTime>(m_endpointsForMeterData);
            }
            foreach (var endpoint in endpoints)
            {
                var endpointIp = endpoint.Key;
                DateTime lastSubscriptionTimeStamp;
                lock (m_lock)
                {
                    // Reads the live entry again, so an endpoint that was unsubscribed or
                    // refreshed after the snapshot was taken is skipped.
                    if (!m_endpointsForMeterData.TryGetValue(endpointIp, out lastSubscriptionTimeStamp) ||
                        (now - lastSubscriptionTimeStamp).TotalMilliseconds <= MaximumTimeSinceLastSubscription)
                    {
                        continue;
                    }
                    m_endpointsForMeterData.Remove(endpointIp);
                }
                MeterDataEndpointsChanged?.Invoke(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Clients must call this again within the timeout to stay subscribed. The event fires only
        /// when the endpoint was not already present.
        /// </summary>
        public void SubscribeForMeterData(String endpoint)
        {
            Boolean added;
            lock (m_lock)
            {
                // When already subscribed, simply update the timestamp of last subscription
                added = !m_endpointsForMeterData.ContainsKey(endpoint);
                m_endpointsForMeterData[endpoint] = DateTime.Now;
            }

            if (added)
            {
                MeterDataEndpointsChanged?.Invoke(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises the event even when the endpoint was not subscribed.
        /// </summary>
        public void UnsubscribeForMeterData(String endpoint)
        {
            lock (m_lock)
            {
                m_endpointsForMeterData.Remove(endpoint);
            }
            MeterDataEndpointsChanged?.Invoke(this, System.EventArgs.Empty);
        }

        public IEnumerable<String> EndpointsForMeterData
        {
            get
            {
                lock (m_lock)
                {
                    // This returns a copy of the keys, so it can be enumerated outside the lock
                    // while the map changes.
                    return new List<String>(m_endpointsForMeterData.Keys);
                }
            }
        }

        private const Double MaximumTimeSinceLastSubscription = 60000;
        private readonly Dictionary<String, DateTime> m_endpointsForMeterData = new Dictionary<String, DateTime>();
        private readonly Object m_lock = new Object();
        /// <summary>
        /// Repeats every 60000 ms, the same length as the timeout, and is started in the
        /// constructor.
        /// </summary>
        private readonly Timer m_endpointSubscriptionTimer = new Timer(60000);
    }
}
