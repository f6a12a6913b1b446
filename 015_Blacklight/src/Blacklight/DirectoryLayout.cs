/*
 * Handles the single-device Blacklight type as one shared MEF export. Configuration and detection
 * on a primary Blacklight port both log the event and then run the same MADI setup. That setup
 * first refreshes which MADI ports are fitted. It then switches off every secondary port and gives
 * every primary port single-device redundancy with sending off before activating it. It ends with
 * one call to MakeIoUnavailable, and logs each port's resulting redundancy at Verbose level.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes.IODevice;

namespace Blacklight
{
    [Export(typeof(IHandlesBlacklightDeviceType))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DirectoryLayout : IHandlesBlacklightDeviceType
    {
        public BlacklightDeviceType HandledDeviceType => BlacklightDeviceType.BlacklightSingleDevice;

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

        private void ConfigureMadiPorts(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            MadiOnBlacklightDriver madiOnBlacklightDriver = blacklightPortDriver.MadiOnBlacklight;
            // Runs before either loop, so both loops work on the refreshed fitted states.
            madiOnBlacklightDriver.RefreshAllMadiPortIsFittedStates();
            foreach (SecondaryMadiPortDriver secondaryPort in madiOnBlacklightDriver.SecondaryMadiPorts)
            {
                MadiPortDriver madiPortDriver = secondaryPort;
                // Secondary ports are only deactivated. Their redundancy is logged but never
                // configured here.
                madiPortDriver.IsActive = false;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} secondary redundancy is now {1}", secondaryPort, madiPortDriver.Redundancy);
            }
            foreach (PrimaryMadiPortDriver primaryPort in madiOnBlacklightDriver.PrimaryMadiPortDrivers)
            {
                MadiPortDriver madiPortDriver = primaryPort;
                // Redundancy is configured before the port is activated. Only isSending is given,
                // so receiving keeps the method's default.
                madiPortDriver.ConfigureRedundancy(RedundancyScheme.SingleDevice, isSending: false);
                madiPortDriver.IsActive = true;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} primary redundancy is now {1}", primaryPort, madiPortDriver.Redundancy);
            }
            // Called once, after both loops, however many ports each list held.
            madiOnBlacklightDriver.MakeIoUnavailable();
        }
    }
}
