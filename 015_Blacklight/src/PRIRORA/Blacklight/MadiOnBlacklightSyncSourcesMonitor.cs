using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.BulkIO;
using PRIRORA.IODevice;

using PRIRORA.UtilsLib;

namespace PRIRORA.Blacklight
{
    /// <summary>
    /// Sample the Blacklight device type and expose a list of of MADI port IDs that are
    /// offered based on the Blacklight device type and chain mode.
    /// </summary>
    /// <remarks>
    /// The port IDs exposed here should ultimately be translated to host address.
    /// The clock should be transmitted to these port IDs.
    /// </remarks>
    public class MadiOnBlacklightSyncSourcesMonitor : IProvidesResourceAvailability<int>
    {
        #region Public functions

        /// <summary>
        /// Initializes a new instance of the MadiOnBlacklightSyncSourcesMonitor
        /// class.
        /// </summary>
        /// <param name="blacklightPortDriver">Blacklight port driver whose state is
        /// interrogated.</param>
        public MadiOnBlacklightSyncSourcesMonitor(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            m_BlacklightPortDriver = blacklightPortDriver;

            // subscribe to changes in using a MADI port for syncronization
            m_BlacklightPortDriver.ConfiguredDeviceTypeChanged += SyncSourcePortUsagePropertiesChange;
            // Subscribes only to drivers present now; drivers added later raise no change event,
            // and handlers are never removed.
            foreach (var hardwareObject in m_BlacklightPortDriver.MadiOnBlacklight.PrimaryMadiPortDrivers) {
                hardwareObject.IsFittedChanged += SyncSourcePortUsagePropertiesChange;
            }
        }

        #endregion

        #region IProvidesResourceAvailability<int> Members

        /// <summary>
        /// Gets an enumeration of host addresses of MADI drivers that are fitted
        /// and active. This list changes according to the Blacklight device type.
        /// </summary>
        /// <returns>Port IDs are positive for all valid ports.</returns>
        public IEnumerable<int> AvailableResources
        {
            get
            {
                // A configured Bridge offers no MADI sync sources at all; otherwise fitted ports
                // are reported one-based, e.g. IndexInRange 0 gives ID 1.
                return m_BlacklightPortDriver.IsConfiguredDeviceTypeBridge ?
                    new int[] { } :
                    m_BlacklightPortDriver.MadiOnBlacklight.PrimaryMadiPortDrivers.
                        Where(madi => madi.IsFitted).
                        Select(n => n.IndexInRange + 1);
            }
        }

        /// <summary>
        /// Event raised when the set of useful drivers changes.
        /// </summary>
        public event EventHandler ResourceAvailabilityChanged;

        #endregion

        #region IProvidesResourceAvailability Members

        /// <summary>
        /// Gets a mapping of each resource id to a drivers availablity. 
        /// </summary>
        /// <returns>Dictionary of indexes and secondary providers. Null means that there are no secondary
        /// resources at all.</returns>
        public Dictionary<int, IProvidesResourceAvailability<int>> AvailableSecondaryResources
        {
            get
            {
                // Always null: this monitor has no secondary resources.
                return null;
            }
        }

        #endregion

        #region Member variables

        /// <summary>
        /// Property of Blacklight port being watched.
        /// </summary>
        readonly PrimaryBlacklightPortDriver m_BlacklightPortDriver;

        #endregion

        #region Private functions

        /// <summary>
        /// Repost an event from an OS driver that we have subscribed to.
        /// </summary>
        private void EventRaising()
        {
            // The null check skips raising when nobody has subscribed.
            if (ResourceAvailabilityChanged != null) {
                ResourceAvailabilityChanged(this, EventArgs.Empty);
            }
        }

        private void SyncSourcePortUsagePropertiesChange(object sender, EventArgs e)
        {
            EventRaising();
        }

        #endregion
    }
}
