/*
 * Supplies fixed per-network adapter names to the network layer but reports itself ready only
 * after a delay. The delay begins at the first readiness query. A System.Timers.Timer drives the
 * switch: the SpecificationIsReady getter starts it, and the elapsed handler stops it, sets the
 * flag and raises SpecificationBecameReady. Only configuration to the given specification is
 * offered.
 */
using PRIRORA.DanteDotNet.Network;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Timer = System.Timers.Timer;

namespace PRIRORA.DanteDotNet.Diagnostics.Network
{
    public sealed class LateAvailabilityNetworkAdapterConfigurationProvider : IProvidesNetworkAdapterConfiguration, IDisposable
    {
        private readonly PerNetworkResources<string> networkAdapterNames;
        private bool isReady;
        /// <summary>
        /// The timer keeps its default AutoReset behaviour, so the elapsed handler must stop it or
        /// it would keep firing every interval.
        /// </summary>
        private readonly Timer availabilityTimer = new Timer();
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("LateAvailabilityNetworkAdapterConfigurationProvider", SourceLevels.Information);

        public LateAvailabilityNetworkAdapterConfigurationProvider(PerNetworkResources<string> networkAdapterNames, int availabilityDelayMs)
        {
            this.networkAdapterNames = networkAdapterNames;
            // This goes through the setter, which does not start the timer. Only a read of the
            // property starts the countdown.
            SpecificationIsReady = false;
            availabilityTimer.Elapsed += this.OnAvailabilityTimerElapsed;
            availabilityTimer.Interval = availabilityDelayMs;
        }

        private PerNetworkResources<string> SpecifiedNetworkAdapterNames
        {
            get { return networkAdapterNames; }
        }

        /// <summary>
        /// Runs on a timer thread, so exceptions are traced and swallowed instead of escaping. The
        /// timer is stopped before the flag is set and subscribers are notified, so the event is
        /// raised once per countdown.
        /// </summary>
        private void OnAvailabilityTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("NetworkAdaptersBecameAvailable");
                trace.TraceEvent(TraceEventType.Information, "Network adapters are becoming available.");

                availabilityTimer.Stop();
                SpecificationIsReady = true;

                SpecificationBecameReady?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, string.Format("NetworkAdaptersBecameAvailable: Got exception: {0}", ex));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        public IEnumerable<ConfigurationMode> GetConfigurationModes()
        {
            // Only configuration to the specified adapters is offered.
            yield return ConfigurationMode.ToSpecification;
        }

        /// <summary>
        /// Raised from the timer's elapsed callback, so handlers run on that thread, not on the
        /// thread that queried readiness.
        /// </summary>
        public event EventHandler SpecificationBecameReady;

        public bool SpecificationIsReady
        {
            get
            {
                // Reading the property starts the countdown, so the delay is counted from the
                // first query, not from construction. Start has no effect once the timer is
                // already running, and it is not called once the provider is ready.
                if (!isReady)
                {
                    availabilityTimer.Start();
                }
                return isReady;
            }

            set
            {
                isReady = value;
            }
        }

        public PerNetworkResources<string> GetSpecifiedNetworkAdapterNames()
        {
            return SpecifiedNetworkAdapterNames;
        }

        /// <summary>
        /// Disposing the timer stops any pending countdown, so SpecificationBecameReady will not
        /// fire afterwards.
        /// </summary>
        public void Dispose()
        {
            availabilityTimer?.Dispose();
        }
    }
}
