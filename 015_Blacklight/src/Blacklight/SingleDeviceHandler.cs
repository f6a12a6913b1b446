/*
 * Sets up the Madi ports under a Blacklight port for a single attached device, exported once
 * through MEF under the Madi device type. Configuration and detection run the same routine and
 * differ only in their trace message. The routine refreshes fitted states, disables secondaries,
 * and enables primaries with Nominal redundancy.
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
    internal sealed class SingleDeviceHandler : IHandlesBlacklightDeviceType
    {
        public BlacklightDeviceType HandledDeviceType => BlacklightDeviceType.Madi;

        public string MadiPortLabel => string.Empty;
        
        public void HandleConfigurationOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Configuring \"{0}\" as single device", this);
            ConfigureMadiPorts(blacklightPortDriver);
        }

        public void HandleDetectionOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Detected \"{0}\" as single device", this);
            ConfigureMadiPorts(blacklightPortDriver);
        }

        /// <summary>
        /// Steps run in a fixed order: fitted states are refreshed first, then secondary ports are
        /// deactivated before the primaries are switched on. Each port's resulting redundancy is
        /// traced at Verbose level.
        /// </summary>
        private void ConfigureMadiPorts(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            var driver = blacklightPortDriver.MadiOnBlacklight;

            driver.RefreshAllMadiPortIsFittedStates();
            foreach (var secondaryMadiPort in driver.SecondaryMadiPorts)
            {
                secondaryMadiPort.IsActive = false;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} secondary redundancy is now {1}", secondaryMadiPort, secondaryMadiPort.Redundancy);
            }
            foreach (var primaryMadiPort in driver.PrimaryMadiPortDrivers)
            {
                // Unlike the no-device handler, the primaries end up active with Nominal
                // redundancy.
                primaryMadiPort.ConfigureRedundancy(RedundancyScheme.Nominal, false);
                primaryMadiPort.IsActive = true;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} primary redundancy is now {1}", primaryMadiPort, primaryMadiPort.Redundancy);
            }

            // This runs last, after all port states are set.
            driver.MakeIoUnavailable();
        }
    }
}
