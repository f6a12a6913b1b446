/*
 * Shared, MEF-exported handler for the NoDevice Blacklight device type. Configuration does
 * nothing. Detection logs an event, refreshes fitted states, deactivates every secondary port, and
 * sets every primary port to Main redundancy and inactive. Unlike the twin and single handlers, it
 * never calls MakeIoUnavailable.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes.IODevice;

namespace Blacklight
{
    [Export( typeof( IHandlesBlacklightDeviceType ) )]
    [PartCreationPolicy( CreationPolicy.Shared )]
    sealed class MenuHelper : IHandlesBlacklightDeviceType
    {
        public BlacklightDeviceType HandledDeviceType
        {
            get { return BlacklightDeviceType.NoDevice; }
        }

        public string MadiPortLabel
        {
            get { return string.Empty; }
        }
        /// <summary>
        /// Configuration leaves ports untouched; only detection changes them.
        /// </summary>
        public void HandleConfigurationOnPort( PrimaryBlacklightPortDriver blacklightPortDriver )
        {
        }

        public void HandleDetectionOnPort( PrimaryBlacklightPortDriver blacklightPortDriver )
        {
            blacklightPortDriver.Trace.TraceEvent( TraceEventType.Information, 0, "Configuring \"{0}\" as no device", this );

            var madiOnBlacklight = blacklightPortDriver.MadiOnBlacklight;
            madiOnBlacklight.RefreshAllMadiPortIsFittedStates();
            // Secondaries are only deactivated, and their existing redundancy is logged.
            foreach ( var secondaryPort in madiOnBlacklight.SecondaryMadiPorts )
            {
                secondaryPort.IsActive = false;

                blacklightPortDriver.Trace.TraceEvent( TraceEventType.Verbose, 0, "{0} secondary redundancy is now {1}", secondaryPort, secondaryPort.Redundancy );
            }

            foreach ( var primaryPort in madiOnBlacklight.PrimaryMadiPortDrivers )
            {
                // Primaries get Main with both flags false and are then deactivated, so neither
                // primaries nor secondaries stay active.
                primaryPort.ConfigureRedundancy( RedundancyScheme.Main, false, false );
                primaryPort.IsActive = false;

                blacklightPortDriver.Trace.TraceEvent( TraceEventType.Verbose, 0, "{0} primary redundancy is now {1}", primaryPort, primaryPort.Redundancy );
            }
        }
    }
}
