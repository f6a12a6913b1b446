/*
 * Handles the split device type as a shared MEF export. Configuration does nothing. Detection
 * refreshes fitted states, then sets each MADI port to dual-redundant with both flags true,
 * activates it, and traces its resulting redundancy.
 */
namespace Blacklight
{
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using PRIRORA.Blacklight;
    using PRIRORA.NetworkTypes.IODevice;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IHandlesBlacklightDeviceType))]
    internal sealed class SplitDevice : IHandlesBlacklightDeviceType
    {
        public SplitDevice()
        {
        }

        public BlacklightDeviceType HandledDeviceType
        {
            get { return BlacklightDeviceType.Split; }
        }

        public void HandleConfigurationOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
        }

        public void HandleDetectionOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, @"Configuring ""{0}"" as twin device", this);
            var madiOnBlacklight = blacklightPortDriver.MadiOnBlacklight;

            //Refresh the IsFitted state of all cards
            madiOnBlacklight.RefreshAllMadiPortIsFittedStates();

            //Ensure that all MADI ports are activated and configured for DualRedundant
            foreach (var madiPortDriver in madiOnBlacklight.MadiPorts)
            {
                // Walks the single MadiPorts list rather than the separate SecondaryMadiPorts and
                // PrimaryMadiPortDrivers lists used by the other handlers, and passes true for
                // both flags.
                madiPortDriver.ConfigureRedundancy(RedundancyScheme.DualRedundant, true, true);
                // Activation follows the redundancy change, the same order the other handlers use.
                madiPortDriver.IsActive = true;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, @"{0} redundancy is now {1}", madiPortDriver, madiPortDriver.Redundancy);
            }
        }
    }
}
