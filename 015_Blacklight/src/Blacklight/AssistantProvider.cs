/*
 * Handles BlacklightDeviceType.NoDevice and is exported through MEF as
 * IHandlesBlacklightDeviceType, so StubProvider can look it up by device type. Configuration does
 * nothing. Detection puts every secondary and primary MADI port of the Blacklight port into an
 * inactive state and traces the result.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes.IODevice;

namespace Blacklight
{
    [Export(typeof(IHandlesBlacklightDeviceType))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class AssistantProvider : IHandlesBlacklightDeviceType
    {
        public BlacklightDeviceType HandledDeviceType => BlacklightDeviceType.NoDevice;

        public string MadiPortLabel => string.Empty;

        public void HandleConfigurationOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
        }

        /// <summary>
        /// Fitted states are refreshed first. Secondary ports are then deactivated, and each
        /// primary port has its redundancy set to Auto before it is deactivated too. Each change is
        /// traced at Verbose level with the port and its resulting redundancy.
        /// </summary>
        public void HandleDetectionOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            // The {0} placeholder is filled from this provider's own ToString.
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Configuring \"{0}\" as no device", this);
            var madiOnBlacklight = blacklightPortDriver.MadiOnBlacklight;
            madiOnBlacklight.RefreshAllMadiPortIsFittedStates();
            foreach (var secondaryPort in madiOnBlacklight.SecondaryMadiPorts)
            {
                secondaryPort.IsActive = false;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} secondary redundancy is now {1}", secondaryPort, secondaryPort.Redundancy);
            }
            foreach (var primaryPort in madiOnBlacklight.PrimaryMadiPortDrivers)
            {
                primaryPort.ConfigureRedundancy(PRIRORA.NetworkTypes.IODevice.RedundancyScheme.Auto, false,
                                      new bool?(false));
                primaryPort.IsActive = false;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} primary redundancy is now {1}", primaryPort, primaryPort.Redundancy);
            }
        }
    }
}
