using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;

namespace Blacklight
{
    /// <summary>
    /// Defines a class that handles a Blacklight port on which no device is detected.
    /// </summary>
    [Export(typeof(IHandlesBlacklightDeviceType))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class NoDeviceHandler : IHandlesBlacklightDeviceType
    {
        
        /// <summary>
        /// Initializes a new instance of the <see cref="NoDeviceHandler" /> class.
        /// </summary>
        public NoDeviceHandler()
        {
        }

        
        /// <summary>
        /// Gets the Blacklight device type which is handled by this class.
        /// </summary>
        public BlacklightDeviceType HandledDeviceType
        {
            get
            {
                return BlacklightDeviceType.NoDevice;
            }
        }

        /// <summary>
        /// Gets the label for the MADI ports.
        /// </summary>
        public string MadiPortLabel
        {
            get
            {
                return string.Empty;
            }
        }

        
        /// <summary>
        /// Configures the specified Blacklight port for the Blacklight device being handled.
        /// </summary>
        /// <param name="blacklightPortDriver">The Blacklight port to be configured.</param>
        public void HandleConfigurationOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
        }


        /// <summary>
        /// Configures the specified Blacklight port as no device.
        /// </summary>
        /// <param name="blacklightPortDriver">The Blacklight port to be configured.</param>
        public void HandleDetectionOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            // Runs every time the port loses its device, including once at construction, so it
            // must tolerate being repeated.
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Configuring \"{0}\" as no device", this);
            var madiOnBlacklight = blacklightPortDriver.MadiOnBlacklight;
            // Fitted states are refreshed before the ports are deactivated so the later steps see
            // current hardware.
            madiOnBlacklight.RefreshAllMadiPortIsFittedStates();

            // Secondary ports are switched off before the primaries are reconfigured.
            foreach (var secondaryPort in madiOnBlacklight.SecondaryMadiPorts)
            {
                secondaryPort.IsActive = false;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} secondary redundancy is now {1}", secondaryPort, secondaryPort.Redundancy);
            }

            foreach (var primaryPort in madiOnBlacklight.PrimaryMadiPortDrivers)
            {
                // Each primary falls back to the Slave scheme with both flags cleared before it is
                // deactivated, so no stale redundancy role is left on an empty port.
                primaryPort.ConfigureRedundancy (RedundancyScheme.Slave, false, false);
                primaryPort.IsActive = false;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} primary redundancy is now {1}", primaryPort, primaryPort.Redundancy);
            }
        }
    }
}
