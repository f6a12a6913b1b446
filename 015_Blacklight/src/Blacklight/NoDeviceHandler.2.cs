/*
 * Handles a Blacklight port when no device is present by shutting off every Madi port under it. It
 * is exported once through MEF under the None device type, and configuration requests are ignored
 * because only detection changes port state.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes.IODevice;

namespace Blacklight
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IHandlesBlacklightDeviceType))]
    internal sealed class NoDeviceHandler : IHandlesBlacklightDeviceType
    {
        #region Implementation of IHandlesBlacklightDeviceType

        public BlacklightDeviceType HandledDeviceType => BlacklightDeviceType.None;

        public string MadiPortLabel => string.Empty;

        public void HandleConfigurationOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            // Madi over Blacklight doesn't depend on configuration on BL ports
        }

        /// <summary>
        /// Fitted states are refreshed before any port is touched. Secondaries are then
        /// deactivated, and primaries are reset to Nominal redundancy and deactivated. Unlike the
        /// single and twin handlers, this one does not call MakeIoUnavailable.
        /// </summary>
        public void HandleDetectionOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Configuring \"{0}\" as no device", this);
            var driver = blacklightPortDriver.MadiOnBlacklight;

            driver.RefreshAllMadiPortIsFittedStates();
            foreach (var secondaryMadiPort in driver.SecondaryMadiPorts)
            {
                secondaryMadiPort.IsActive = false;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} secondary redundancy is now {1}", secondaryMadiPort, secondaryMadiPort.Redundancy);
            }
            foreach (var primaryMadiPort in driver.PrimaryMadiPortDrivers)
            {
                // This call passes three arguments, while the single-device handler passes two.
                primaryMadiPort.ConfigureRedundancy(RedundancyScheme.Nominal, false, false);
                primaryMadiPort.IsActive = false;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} primary redundancy is now {1}", primaryMadiPort, primaryMadiPort.Redundancy);
            }
        }

        #endregion
    }
}
