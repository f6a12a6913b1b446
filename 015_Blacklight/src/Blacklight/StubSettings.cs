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
    /// A standard obligate non-redundant set of MADI ports.
    /// </summary>
    [Export(typeof(IHandlesBlacklightDeviceType))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class StubSettings : IHandlesBlacklightDeviceType
    {
        /// <summary>
        /// Gets the blacklight device type which the handler can handle.
        /// </summary>
        public BlacklightDeviceType HandledDeviceType => BlacklightDeviceType.madiOnlyNonRedundant;

        /// <summary>
        /// Gets the name to use in the <see cref="BlacklightPortDriver"/>'s consuming port construction label.
        /// </summary>
        public string MadiPortLabel => string.Empty;

        /// <summary>
        /// Enables the ports as redundant and active.
        /// </summary>
        /// <param name="blacklightPortDriver">The bridge serial port driver communicating directly with the device.</param>
        public void HandleConfigurationOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            // Configuration and detection share ConfigurePorts, so both paths leave every MADI
            // port parallel-redundant and active.
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Configuring \"{0}\" as twin device", this);
            ConfigurePorts(blacklightPortDriver);
        }

        /// <summary>
        /// Enables the ports as redundant and active.
        /// </summary>
        /// <param name="blacklightPortDriver">The bridge serial port driver communicating directly with the device.</param>
        public void HandleDetectionOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Detected \"{0}\" as twin device", this);
            ConfigurePorts(blacklightPortDriver);
        }

        /// <summary>
        /// This acts on MadiPorts as a whole, rather than on the primary and secondary sets
        /// separately as the simplex handler does.
        /// </summary>
        private void ConfigurePorts(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            var madiOnBlacklightDriver = blacklightPortDriver.MadiOnBlacklight;
            madiOnBlacklightDriver.RefreshAllMadiPortIsFittedStates();
            foreach (var madiPortDriver in madiOnBlacklightDriver.MadiPorts)
            {
                // The hardware expects the redundancy enablement to be defined as "enabled before being considered active", so do that first.
                madiPortDriver.ConfigureRedundancy(RedundancyScheme.Parallel, disableRedundantMadiPortOnBlackout: true, disableRedundantStateAfter: true);
                // Activation has to follow ConfigureRedundancy, as the comment above explains, so
                // these two lines must stay in this order.
                madiPortDriver.IsActive = true;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} redundancy is now {1}", madiPortDriver, madiPortDriver.Redundancy);
            }

            // This runs only after every port's redundancy and activity have been set.
            madiOnBlacklightDriver.MakeIoUnavailable();
        }
    }
}
