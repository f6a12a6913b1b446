namespace Blacklight
{
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using PRIRORA.Blacklight;
    using PRIRORA.NetworkTypes.IODevice;

    /// <summary>
    /// Makes the Blacklight card behave like the "single" device type and give priority to the main DSP core
    /// </summary>
    [Export(typeof(IHandlesBlacklightDeviceType))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class SingleDevice : IHandlesBlacklightDeviceType
    {
        public SingleDevice()
        {
        }

        public BlacklightDeviceType HandledDeviceType
        {
            get { return BlacklightDeviceType.Single; }
        }

        /// <summary>
        /// There is nothing to configure for this type; all of the work happens on detection.
        /// </summary>
        public void HandleConfigurationOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
        }

        /// <summary>
        /// Order matters: fitted states are refreshed first, then secondaries are switched off,
        /// then primaries are switched on. This way the main DSP core never shares the card with an
        /// active secondary.
        /// </summary>
        public void HandleDetectionOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, @"Configuring ""{0}"" as single device", this);

            var madiOnBlacklight = blacklightPortDriver.MadiOnBlacklight;

            //Refresh the IsFitted state of all cards
            madiOnBlacklight.RefreshAllMadiPortIsFittedStates();

            //Update the activation states of the MADI cards on the Blacklight card
            foreach (var secondaryMadiPortDriver in madiOnBlacklight.SecondaryMadiPorts)
            {
                secondaryMadiPortDriver.IsActive = false;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, @"{0} secondary redundancy is now {1}", secondaryMadiPortDriver, secondaryMadiPortDriver.Redundancy);
            }

            foreach (var primaryMadiPortDriver in madiOnBlacklight.PrimaryMadiPortDrivers)
            {
                // Called with two arguments, while NoDevice and SplitDevice pass three.
                primaryMadiPortDriver.ConfigureRedundancy(RedundancyScheme.Unprotected, false);
                // Primaries stay active whether or not the port is fitted; only the redundancy
                // scheme is limited to Unprotected.
                primaryMadiPortDriver.IsActive = true;
                blacklightPortDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, @"{0} primary redundancy is now {1}", primaryMadiPortDriver, primaryMadiPortDriver.Redundancy);
            }
        }
    }
}
