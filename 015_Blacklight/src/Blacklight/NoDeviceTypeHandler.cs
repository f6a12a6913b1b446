/*
 * Exported through MEF as the shared handler for the None device type, it leaves ports alone on
 * configuration and resets them on detection. Detection refreshes fitted states, then deactivates
 * every secondary port and every primary port. Each primary is first set to no redundancy.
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
    internal sealed class NoDeviceTypeHandler : IHandlesBlacklightDeviceType
    {
        public BlacklightDeviceType HandledDeviceType => BlacklightDeviceType.None;

        public string MadiPortLabel => string.Empty;

        /// <summary>
        /// Does nothing, so configuring a port as no device changes no port state; only detection
        /// resets the ports.
        /// </summary>
        public void HandleConfigurationOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
        }

        public void HandleDetectionOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0,
                "Configuring \"{0}\" as no device", this);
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
                // The last two arguments are false here, whereas the single-device handler passes
                // false and null.
                externalPort.ConfigureRedundancy(RedundancyScheme.None, false, false);
                externalPort.IsActive = false;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0,
                    "{0} primary redundancy is now {1}", externalPort, externalPort.Redundancy);
            }
        }
    }
}
