/*
 * Handles the case where no Blacklight device is fitted. Configuration does nothing. Detection
 * refreshes fitted states, deactivates every secondary MADI port, and sets every primary port to
 * RedundancyNotSupported while also leaving it inactive, so no MADI port stays active. Unlike the
 * fitted-device handlers, it does not call MakeIoUnavailable afterwards.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;

using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes.IODevice;

namespace Blacklight
{
    #region EditorStream

    /// <summary>
    /// One shared MEF-exported instance, found through the IHandlesBlacklightDeviceType contract.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IHandlesBlacklightDeviceType))]
    internal sealed class EditorStream : IHandlesBlacklightDeviceType
    {
        #region Public EditorStream API

        /// <summary>
        /// The blacklight device type that is handled.
        /// </summary>
        public BlacklightDeviceType HandledDeviceType { get { return BlacklightDeviceType.NoDeviceFitted; } }

        /// <summary>
        /// The label to appear on the PC MADI port. Only parameter-based devices support this.
        /// </summary>
        public string MadiPortLabel { get { return string.Empty; } }

        /// <summary>
        /// Configuration handler for this device type.
        /// </summary>
        public void HandleConfigurationOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
        }

        /// <summary>
        /// Detection handler for this device type.
        /// </summary>
        public void HandleDetectionOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Configuring \"{0}\" as no device", this);

            MadiOnBlacklightDriver madiOnBlacklightDriver = blacklightPortDriver.MadiOnBlacklight;
            // Refreshed first, so the port collections below are walked only after fitted states
            // are current.
            madiOnBlacklightDriver.RefreshAllMadiPortIsFittedStates();

            foreach (SecondaryMadiPortDriver secondaryMadiPortDriver in madiOnBlacklightDriver.SecondaryMadiPorts)
            {
                secondaryMadiPortDriver.IsActive = false;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} secondary redundancy is now {1}", secondaryMadiPortDriver, secondaryMadiPortDriver.Redundancy);
            }
            foreach (PrimaryMadiPortDriver primaryMadiPortDrivers in madiOnBlacklightDriver.PrimaryMadiPortDrivers)
            {
                // Passes false for both flags of the three-argument overload, where the twin
                // handler passes true for both. Primaries are then left inactive rather than
                // switched on, as the standalone handler does.
                primaryMadiPortDrivers.ConfigureRedundancy(RedundancyScheme.RedundancyNotSupported, false, false);
                primaryMadiPortDrivers.IsActive = false;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} primary redundancy is now {1}", primaryMadiPortDrivers, primaryMadiPortDrivers.Redundancy);
            }
        }

        #endregion
    }

    #endregion
}
