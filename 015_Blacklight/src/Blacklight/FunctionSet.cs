namespace Blacklight
{
    using PRIRORA.Blacklight;
    using PRIRORA.BulkIO;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.NetworkTypes.Redundancy;
    using System.ComponentModel.Composition;
    using System.Diagnostics;

    /// <summary>
    /// A standard obligate simplex set of MADI ports.
    /// </summary>
    [Export(typeof(IHandlesBlacklightDeviceType))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class FunctionSet : IHandlesBlacklightDeviceType
    {
        /// <summary>
        /// Gets the blacklight device type which the handler can handle.
        /// </summary>
        public BlacklightDeviceType HandledDeviceType => BlacklightDeviceType.madiOnly;

        /// <summary>
        /// Gets the name to use in the <see cref="BlacklightPortDriver"/>'s consuming port construction label.
        /// </summary>
        public string MadiPortLabel => string.Empty;

        /// <summary>
        /// Deactivates the secondaries, and makes the primaries active as simplex.
        /// </summary>
        /// <param name="blacklightPortDriver">The bridge serial port driver communicating directly with the device.</param>
        public void HandleConfigurationOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            // Configuration and detection log different messages but share ConfigurePorts, so both
            // paths leave the ports in the same state.
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Configuring \"{0}\" as single device", this);
            ConfigurePorts(blacklightPortDriver);
        }

        /// <summary>
        /// Deactivates the secondaries, and makes the primaries active as simplex.
        /// </summary>
        /// <param name="blacklightPortDriver">The bridge serial port driver communicating directly with the device.</param>
        public void HandleDetectionOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Detected \"{0}\" as single device", this);
            ConfigurePorts(blacklightPortDriver);
        }

        private void ConfigurePorts(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            var madiOnBlacklightDriver = blacklightPortDriver.MadiOnBlacklight;
            // The fitted states are refreshed before any port is changed, so the loops below act
            // on current hardware presence.
            madiOnBlacklightDriver.RefreshAllMadiPortIsFittedStates();
            foreach (var secondaryMadiPortDriver in madiOnBlacklightDriver.SecondaryMadiPorts)
            {
                // A simplex device uses no secondary ports, so each secondary is deactivated
                // before the primaries are set up.
                secondaryMadiPortDriver.IsActive = false;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} secondary redundancy is now {1}", secondaryMadiPortDriver, secondaryMadiPortDriver.Redundancy);
            }

            foreach (var primaryMadiPortDriver in madiOnBlacklightDriver.PrimaryMadiPortDrivers)
            {
                // Only the scheme is passed here, so the other redundancy options take the
                // defaults of ConfigureRedundancy, unlike the no-device handler, which sets them
                // to false.
                primaryMadiPortDriver.ConfigureRedundancy(RedundancyScheme.Simplex);
                primaryMadiPortDriver.IsActive = true;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} primary redundancy is now {1}", primaryMadiPortDriver, primaryMadiPortDriver.Redundancy);
            }

            // This runs after every port has been configured, so I/O is made unavailable only once
            // the new port state is in place.
            madiOnBlacklightDriver.MakeIoUnavailable();
        }
    }
}
