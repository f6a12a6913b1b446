/*
 * Reports which Blacklight ports can act as sync sources, keyed by GlobalIndex + 1 of each primary
 * driver given at construction. AvailableResources lists the keys of fitted ports, and
 * AvailableSecondaryResources maps each key to a MADI-level monitor for that port. A fitted change
 * on a port or on one of its primary MADI ports raises ResourceAvailabilityChanged with empty
 * arguments, and so does a configured-device change. Listeners then read the availability again.
 * The set of ports is fixed at construction, and the event accessors use lock-free
 * compare-and-swap loops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.BulkIO;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.Blacklight
{
    public sealed class BlacklightSyncSourcesMonitor : IProvidesResourceAvailability<int>
    {
        #region Fields

        private readonly PrimaryBlacklightPortDriver[] primarBlacklightPortDrivers;

        /// <summary>
        /// Filled only in the constructor and returned as is by the property, so callers share this
        /// dictionary.
        /// </summary>
        private readonly Dictionary<int, IProvidesResourceAvailability<int>> availableSecondaryResources = new Dictionary<int, IProvidesResourceAvailability<int>>();

        private EventHandler blacklightAvailabilityChanged;
        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// If two drivers share a GlobalIndex, the later one overwrites the dictionary entry, but
        /// events from both are still subscribed.
        /// </summary>
        public BlacklightSyncSourcesMonitor(IEnumerable<PrimaryBlacklightPortDriver> blacklightPorts)
        {
            primarBlacklightPortDrivers = blacklightPorts.ToArray();
            foreach (var port in this.primarBlacklightPortDrivers)
            {
                // Key example: a driver with GlobalIndex 0 gets key 1, the same value
                // AvailableResources yields for it.
                availableSecondaryResources[port.GlobalIndex + 1] = new MadiOnBlacklightSyncSourcesMonitor(port);
                port.IsFittedChanged += this.OnBlacklightIsFittedChanged;
                foreach (var madiPort in port.MadiOnBlacklight.PrimaryMadiPortDrivers)
                {
                    madiPort.IsFittedChanged += this.OnMadiPortIsFittedChanged;
                }

                port.ConfiguredDeviceTypeChanged += this.OnBlacklightPortConfiguredDeviceTypeChanged;
            }
        }

        #endregion

        #region Public Properties

        #region IProvidesResourceAvailability<int> Members

        public event EventHandler ResourceAvailabilityChanged
        {
            add
            {
                // Compare-and-swap loop: combine the handler with the value last read, and store
                // the result only if the field still holds that value. If another thread changed
                // it in between, CompareExchange returns the newer delegate and the loop retries.
                var original = blacklightAvailabilityChanged;
                EventHandler current;
                do
                {
                    current = original;
                    var updated = (EventHandler)Delegate.Combine(current, value);
                    original = Interlocked.CompareExchange(ref blacklightAvailabilityChanged, updated, current);
                }
                while (original != current);
                
            }

            remove
            {
                var original = blacklightAvailabilityChanged;
                EventHandler current;
                do
                {
                    current = original;
                    var updated = (EventHandler)Delegate.Remove(current, value);
                    original = Interlocked.CompareExchange(ref blacklightAvailabilityChanged, updated, current);
                }
                while (original != current);
            }
        }

        public IEnumerable<int> AvailableResources
        {
            get
            {
                // The Where clause runs at enumeration time, so each enumeration reflects the
                // current fitted state of every port.
                return
                    primarBlacklightPortDrivers.Where(port => port.IsFitted).Select(port => port.GlobalIndex + 1);
            }
        }

        public Dictionary<int, IProvidesResourceAvailability<int>> AvailableSecondaryResources
        {
            get
            {
                return availableSecondaryResources;
            }
        }

        #endregion

        #endregion

        #region Methods

        private void OnBlacklightIsFittedChanged(object sender, EventArgs e)
        {
            this.OnBlacklightAvailabilityChanged();
        }

        private void OnBlacklightAvailabilityChanged()
        {
            // Copying to a local means a concurrent remove between the null check and the call
            // cannot leave a null delegate to invoke.
            var availabilityChangedHandler = blacklightAvailabilityChanged;
            if (availabilityChangedHandler != null)
            {
                availabilityChangedHandler(this, EventArgs.Empty);
            }
        }

        private void OnMadiPortIsFittedChanged(object sender, EventArgs e)
        {
            this.OnBlacklightAvailabilityChanged();
        }

        private void OnBlacklightPortConfiguredDeviceTypeChanged(object sender, EventArgs e)
        {
            this.OnBlacklightAvailabilityChanged();
        }

        #endregion
    }
}
