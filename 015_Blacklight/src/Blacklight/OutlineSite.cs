/*
 * Handles the twin-device Blacklight type as one shared MEF export. It runs the same MADI setup
 * for configuration and for detection on a primary Blacklight port. Unlike the single-device
 * handler, it does not split ports into primary and secondary. After the fitted states are
 * refreshed, each port gets twin-device redundancy with sending and receiving on, is activated and
 * is logged. MakeIoUnavailable is then called once.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes.IODevice;

namespace Blacklight
{
    [Export(typeof (IHandlesBlacklightDeviceType))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class OutlineSite : IHandlesBlacklightDeviceType
    {
        public BlacklightDeviceType HandledDeviceType => BlacklightDeviceType.BlacklightTwinDevice;

        public string MadiPortLabel => string.Empty;

        public void HandleConfigurationOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Configuring \"{0}\" as twin device", this);
            ConfigureMadiPorts(blacklightPortDriver);
        }

        public void HandleDetectionOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Detected \"{0}\" as twin device", this);
            ConfigureMadiPorts(blacklightPortDriver);
        }

        private void ConfigureMadiPorts(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            MadiOnBlacklightDriver madiOnBlacklightDriver = blacklightPortDriver.MadiOnBlacklight;
            madiOnBlacklightDriver.RefreshAllMadiPortIsFittedStates();
            // Iterates MadiPorts as a whole, so every port in it is configured the same way and
            // none is deactivated here.
            foreach (MadiPortDriver madiPortDriver in madiOnBlacklightDriver.MadiPorts)
            {
                madiPortDriver.ConfigureRedundancy(RedundancyScheme.TwinDevice, isSending: true, isReceiving: true);
                madiPortDriver.IsActive = true;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} redundancy is now {1}", madiPortDriver, madiPortDriver.Redundancy);
            }
            madiOnBlacklightDriver.MakeIoUnavailable();
        }
    }
}
