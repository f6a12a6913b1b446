/*
 * Handles the twin-fitted Blacklight device type. Configuration and detection each log a message
 * and then call one shared routine. That routine refreshes fitted states, puts every MADI port
 * into the Redundant scheme and activates it, and then makes the MADI I/O unavailable.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;

using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes.IODevice;

namespace Blacklight
{
    #region AssistantSet

    /// <summary>
    /// Exported to MEF as a single shared IHandlesBlacklightDeviceType instance, like the other
    /// device-type handlers.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IHandlesBlacklightDeviceType))]
    internal sealed class AssistantSet : IHandlesBlacklightDeviceType
    {
        #region Public AssistantSet API

        /// <summary>
        /// The blacklight device type that is handled.
        /// </summary>
        public BlacklightDeviceType HandledDeviceType { get { return BlacklightDeviceType.TwinDeviceFitted; } }

        /// <summary>
        /// The label to appear on the PC MADI port. Only parameter-based devices support this.
        /// </summary>
        public string MadiPortLabel { get { return string.Empty; } }

        /// <summary>
        /// Configuration handler for this device type.
        /// </summary>
        public void HandleConfigurationOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Configuring \"{0}\" as twin device", this);

            ConfigureMadiPorts(blacklightPortDriver);
        }

        /// <summary>
        /// Detection handler for this device type.
        /// </summary>
        public void HandleDetectionOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Detected \"{0}\" as twin device", this);

            ConfigureMadiPorts(blacklightPortDriver);
        }

        #endregion


        #region Private Impementation

        private void ConfigureMadiPorts(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            MadiOnBlacklightDriver madiOnBlacklightDriver = blacklightPortDriver.MadiOnBlacklight;
            madiOnBlacklightDriver.RefreshAllMadiPortIsFittedStates();
            // Unlike the standalone handler, this walks the combined MadiPorts collection rather
            // than splitting primaries from secondaries, so no port is left inactive.
            foreach (MadiPortDriver madiPort in madiOnBlacklightDriver.MadiPorts)
            {
                madiPort.ConfigureRedundancy(RedundancyScheme.Redundant, true, true);
                madiPort.IsActive = true;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} redundancy is now {1}", madiPort, madiPort.Redundancy);
            }

            // Runs after the loop, so every port has its redundancy and active state set before
            // I/O is made unavailable.
            madiOnBlacklightDriver.MakeIoUnavailable();
        }

        #endregion
    }

    #endregion
}
