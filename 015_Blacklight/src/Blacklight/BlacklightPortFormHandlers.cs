/*
 * Two MEF-exported, shared handlers that set up the MADI ports reached through a Blacklight port
 * driver's MadiOnBlacklight, chosen by their HandledDeviceType. Both refresh the fitted states of
 * all MADI ports before changing any port, and both deactivate every secondary port. The no-device
 * handler sets primaries to PrimaryMain and deactivates them, and it acts only on detection. The
 * single-device handler runs the same steps for detection and configuration: it activates
 * primaries and then makes the I/O available.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;

namespace Blacklight
{
    /// \brief Handler for a \ref BlacklightPort with no device attached.
    /// 
    /// All secondary and primary Madi ports are left inactive.
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IHandlesBlacklightDeviceType))]
    internal sealed class NoDeviceHandler : IHandlesBlacklightDeviceType
    {
        /// <summary>
        /// The key that marks this handler for ports that report no attached device.
        /// </summary>
        public PRIRORA.NetworkTypes.IODevice.BlacklightDeviceType HandledDeviceType { get { return PRIRORA.NetworkTypes.IODevice.BlacklightDeviceType.NoDevice; } }

        /// <summary>
        /// Empty on purpose here: with no device there is nothing to configure, so all port changes
        /// happen in HandleDetectionOnPort.
        /// </summary>
        public void HandleConfigurationOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
        }

        public void HandleDetectionOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Configuring \"{0}\" as no device", this);

            var madiOnBlacklight = blacklightPortDriver.MadiOnBlacklight;

            // Fitted states are refreshed before the secondary and primary collections are walked
            // and changed.
            madiOnBlacklight.RefreshAllMadiPortIsFittedStates();

            foreach (var backupDspCorePrimaryMadiPortDriver in madiOnBlacklight.SecondaryMadiPorts)
            {
                backupDspCorePrimaryMadiPortDriver.IsActive = false;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} secondary redundancy is now {1}", backupDspCorePrimaryMadiPortDriver, backupDspCorePrimaryMadiPortDriver.Redundancy);
            }

            foreach (var mainDspCorePrimaryMadiPortDriver in madiOnBlacklight.PrimaryMadiPortDrivers)
            {
                // Primaries are still given PrimaryMain redundancy, and only then made inactive;
                // this call passes two false flags where the single-device handler passes one.
                mainDspCorePrimaryMadiPortDriver.ConfigureRedundancy(PRIRORA.NetworkTypes.IODevice.RedundancyScheme.PrimaryMain, false, false);
                // Unlike the single-device handler, nothing here calls MakeIoAvailable, so the
                // port's I/O is never made available.
                mainDspCorePrimaryMadiPortDriver.IsActive = false;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} primary redundancy is now {1}", mainDspCorePrimaryMadiPortDriver, mainDspCorePrimaryMadiPortDriver.Redundancy);
            }
        }
    }

    /// \brief Handler for a \ref BlacklightPort with a single device attached.
    /// 
    /// Secondary Madi ports are made inactive, primary Madi ports are made active and the I/O is made available.
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IHandlesBlacklightDeviceType))]
    internal sealed class SingleDeviceHandler : IHandlesBlacklightDeviceType
    {
        public PRIRORA.NetworkTypes.IODevice.BlacklightDeviceType HandledDeviceType { get { return PRIRORA.NetworkTypes.IODevice.BlacklightDeviceType.SingleDevice; } }


        /// <summary>
        /// Configuration and detection differ only in the trace message; both reach ConfigurePorts.
        /// </summary>
        public void HandleConfigurationOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Configuring \"{0}\" as single device", this);
            // Continue the same as detection
            ConfigurePorts(blacklightPortDriver);
        }

        public void HandleDetectionOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Detected \"{0}\" as single device", this);
            ConfigurePorts(blacklightPortDriver);
        }

        /// <summary>
        /// Shared by both entry points: refresh, deactivate secondaries, set primaries to
        /// PrimaryMain and activate them, then publish I/O.
        /// </summary>
        private void ConfigurePorts(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            var madiOnBlacklight = blacklightPortDriver.MadiOnBlacklight;
            madiOnBlacklight.RefreshAllMadiPortIsFittedStates();

            // Setup and start redundant madi ports
            foreach (var backupDspCorePrimaryMadiPortDriver in madiOnBlacklight.SecondaryMadiPorts)
            {
                backupDspCorePrimaryMadiPortDriver.IsActive = false;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} secondary redundancy is now {1}", backupDspCorePrimaryMadiPortDriver, backupDspCorePrimaryMadiPortDriver.Redundancy);
            }
            foreach (var mainDspCorePrimaryMadiPortDriver in madiOnBlacklight.PrimaryMadiPortDrivers)
            {
                // Redundancy is set before IsActive turns true, so a port is never active with its
                // previous scheme.
                mainDspCorePrimaryMadiPortDriver.ConfigureRedundancy(PRIRORA.NetworkTypes.IODevice.RedundancyScheme.PrimaryMain, false);
                mainDspCorePrimaryMadiPortDriver.IsActive = true;
                // Redundancy is read back after the change, so the trace records the resulting
                // value rather than the requested scheme.
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} primary redundancy is now {1}", mainDspCorePrimaryMadiPortDriver, mainDspCorePrimaryMadiPortDriver.Redundancy);
            }
            // Runs only after every secondary and primary port has been set; with empty port
            // collections it is still called.
            madiOnBlacklight.MakeIoAvailable();
        }
    }
}
