/*
 * Handles the no-device Blacklight type as a shared MEF export of IHandlesBlacklightDeviceType.
 * Configuration does nothing. On detection it refreshes fitted states, deactivates each secondary
 * MADI port, then sets each primary to unprotected redundancy and deactivates it, tracing every
 * port's resulting redundancy.
 */
namespace Blacklight
{
    using System.ComponentModel.Composition;
    using System.Diagnostics;

    using PRIRORA.Blacklight;
    using PRIRORA.NetworkTypes.IODevice;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IHandlesBlacklightDeviceType))]
    internal sealed class NoDevice : IHandlesBlacklightDeviceType
    {
        public NoDevice()
        {
        }

        public BlacklightDeviceType HandledDeviceType
        {
            get { return BlacklightDeviceType.NoDevice; }
        }

        /// <summary>
        /// Empty: all work for this type happens in HandleDetectionOnPort.
        /// </summary>
        public void HandleConfigurationOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
        }

        public void HandleDetectionOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, @"Configuring ""{0}"" as no device", this);

            var madiOnBlacklight = blacklightPortDriver.MadiOnBlacklight;

            //Refresh the IsFitted state of all cards
            madiOnBlacklight.RefreshAllMadiPortIsFittedStates();

            //Update the activation states of the MADI cards on the Blacklight card
            foreach (var secondaryMadiPortDriver in madiOnBlacklight.SecondaryMadiPorts)
            {
                // Secondaries are only deactivated; their redundancy is left as it was, and the
                // trace logs that existing value.
                secondaryMadiPortDriver.IsActive = false;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, @"{0} secondary redundancy is now {1}", secondaryMadiPortDriver, secondaryMadiPortDriver.Redundancy);
            }

            foreach (var primaryMadiPortDriver in madiOnBlacklight.PrimaryMadiPortDrivers)
            {
                // Uses the three-argument overload with both flags false; redundancy is set before
                // IsActive is cleared, and the trace reads Redundancy afterwards so it logs the
                // new value.
                primaryMadiPortDriver.ConfigureRedundancy(RedundancyScheme.Unprotected, false, false);
                primaryMadiPortDriver.IsActive = false;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, @"{0} primary redundancy is now {1}", primaryMadiPortDriver, primaryMadiPortDriver.Redundancy);
            }
        }
    }
}
