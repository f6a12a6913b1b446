/*
 * Exported through MEF as the shared handler for the FileIO device type, it logs and then runs
 * ConfigurePorts on both configuration and detection. Unlike the single and no-device handlers, it
 * does not split ports into primary and secondary sets. It walks MadiPorts and gives each one dual
 * redundancy with both flags true, then activates it.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes.IODevice;

namespace Blacklight
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IHandlesBlacklightDeviceType))]
    internal sealed class TwinDeviceTypeHandler : IHandlesBlacklightDeviceType
    {
        public BlacklightDeviceType HandledDeviceType => BlacklightDeviceType.FileIO;

        public string MadiPortLabel => string.Empty;

        public void HandleConfigurationOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0,
                "Configuring \"{0}\" as twin device", this);

            ConfigurePorts(blacklightPortDriver);
        }

        public void HandleDetectionOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0,
                "Detected \"{0}\" as twin device", this);

            ConfigurePorts(blacklightPortDriver);
        }

        private void ConfigurePorts(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            var madiOnBlacklightDriver = blacklightPortDriver.MadiOnBlacklight;
            madiOnBlacklightDriver.RefreshAllMadiPortIsFittedStates();

            foreach (var madiPort in madiOnBlacklightDriver.MadiPorts)
            {
                madiPort.ConfigureRedundancy(RedundancyScheme.Dual, true, true);
                madiPort.IsActive = true;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0,
                    "{0} redundancy is now {1}", madiPort, madiPort.Redundancy);
            }

            // Called after the loop, so I/O is made unavailable only once every port has its dual
            // redundancy set and is active.
            madiOnBlacklightDriver.MakeIoUnavailable();
        }
    }
}
