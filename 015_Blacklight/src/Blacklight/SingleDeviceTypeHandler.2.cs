/*
 * Exported through MEF as the shared handler for the Voltage device type, it treats configuration
 * and detection the same apart from the logged message: both call ConfigurePorts. That method
 * refreshes fitted states and deactivates every secondary port. It then sets every primary port to
 * no redundancy and activates it, and only after that makes the I/O unavailable.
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
    internal sealed class SingleDeviceTypeHandler : IHandlesBlacklightDeviceType
    {
        public BlacklightDeviceType HandledDeviceType => BlacklightDeviceType.Voltage;

        public string MadiPortLabel => string.Empty;

        public void HandleConfigurationOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0,
                "Configuring \"{0}\" as single device", this);

            ConfigurePorts(blacklightPortDriver);
        }

        public void HandleDetectionOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0,
                "Detected \"{0}\" as single device", this);

            ConfigurePorts(blacklightPortDriver);
        }

        private void ConfigurePorts(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            var madiOnBlacklightDriver = blacklightPortDriver.MadiOnBlacklight;
            madiOnBlacklightDriver.RefreshAllMadiPortIsFittedStates();

            foreach (var internalPort in madiOnBlacklightDriver.SecondaryMadiPorts)
            {
                internalPort.IsActive = false;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0,
                    "{0} secondary redundancy is now {1}", internalPort, internalPort.Redundancy);
            }

            foreach (var externalPort in madiOnBlacklightDriver.PrimaryMadiPortDrivers)
            {
                // The third argument is null, unlike the false passed by the no-device handler,
                // with RedundancyScheme.None on each primary.
                externalPort.ConfigureRedundancy(RedundancyScheme.None, false, null);
                externalPort.IsActive = true;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0,
                    "{0} primary redundancy is now {1}", externalPort, externalPort.Redundancy);
            }

            // Runs once, after every primary and secondary port has been updated; the no-device
            // handler never calls it.
            madiOnBlacklightDriver.MakeIoUnavailable();
        }
    }
}
