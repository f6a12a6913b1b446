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
    /// Functions as an <c>IBlacklightDevice</c>, but has no corresponding hardware function.
    /// </summary>
    [Export(typeof(IHandlesBlacklightDeviceType))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DockingPaneTree : IHandlesBlacklightDeviceType
    {
        /// <summary>
        /// Gets the blacklight device type which the handler can handle.
        /// </summary>
        public BlacklightDeviceType HandledDeviceType => BlacklightDeviceType.noDevice;

        /// <summary>
        /// Gets the name to use in the <see cref="BlacklightPortDriver"/>'s consuming port construction label.
        /// </summary>
        public string MadiPortLabel => string.Empty;

        /// <summary>
        /// Does nothing, as there is no device to configure.
        /// </summary>
        /// <param name="blacklightPortDriver">The bridge serial port driver communicating directly with the device.</param>
        public void HandleConfigurationOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
        }

        /// <summary>
        /// Assumes the device has no physical element, and so the user should have explicitly enabled control of associated <see cref="MadiPortDriver"/> if they wanted to interact with the device.
        /// </summary>
        /// <param name="blacklightPortDriver">The bridge serial port driver communicating directly with the device.</param>
        public void HandleDetectionOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            // The no-device handler has no separate configuration step, so all the port state for
            // this type is set here, during detection.
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Configuring \"{0}\" as no device", this);
            var madiOnBlacklightDriver = blacklightPortDriver.MadiOnBlacklight;
            // The fitted states are refreshed before the loops below, so the drivers being
            // deactivated reflect the current hardware.
            madiOnBlacklightDriver.RefreshAllMadiPortIsFittedStates();
            foreach (var secondaryMadiPortDriver in madiOnBlacklightDriver.SecondaryMadiPorts)
            {
                // Secondaries are turned off before the primaries are changed, which matches the
                // order used by the other device-type handlers.
                secondaryMadiPortDriver.IsActive = false;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} secondary redundancy is now {1}", secondaryMadiPortDriver, secondaryMadiPortDriver.Redundancy);
            }

            foreach (var primaryMadiPortDriver in madiOnBlacklightDriver.PrimaryMadiPortDrivers)
            {
                // The primary is set to simplex with both flags false and then made inactive, so
                // the port is left non-redundant and idle. The user has to enable it explicitly to
                // use it.
                primaryMadiPortDriver.ConfigureRedundancy(RedundancyScheme.Simplex, false, disableRedundantStateAfter: false);
                primaryMadiPortDriver.IsActive = false;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} primary redundancy is now {1}", primaryMadiPortDriver, primaryMadiPortDriver.Redundancy);
            }
        }
    }
}
