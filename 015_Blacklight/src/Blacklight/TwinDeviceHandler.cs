/*
 * Sets up the Madi ports under a Blacklight port for a twin device, exported once through MEF
 * under the Twin device type. Configuration and detection share one routine. That routine treats
 * all ports the same way, giving each Backup redundancy and making it active.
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
    internal sealed class TwinDeviceHandler : IHandlesBlacklightDeviceType
    {
        public BlacklightDeviceType HandledDeviceType => BlacklightDeviceType.Twin;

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
            var driver = blacklightPortDriver.MadiOnBlacklight;

            driver.RefreshAllMadiPortIsFittedStates();
            // This loop goes over MadiPorts as a whole instead of splitting them into primaries
            // and secondaries the way the other handlers do.
            foreach (var madiPort in driver.MadiPorts)
            {
                // Backup redundancy is applied with both flags set, while the other handlers use
                // Nominal.
                madiPort.ConfigureRedundancy(RedundancyScheme.Backup, true, true);
                madiPort.IsActive = true;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} redundancy is now {1}", madiPort, madiPort.Redundancy);
            }

            // This runs only after every port has been reconfigured and activated.
            driver.MakeIoUnavailable();
        }
    }
}
