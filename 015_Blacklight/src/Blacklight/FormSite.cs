/*
 * Shared, MEF-exported handler for the SingleStream Blacklight device type. Configuration and
 * detection each log an information event, then run one setup. After fitted states are refreshed,
 * every secondary MADI port is deactivated, every primary port is set to Main redundancy and
 * activated, and the I/O is made unavailable. All secondaries are switched off before any primary
 * is reconfigured.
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
    sealed class FormSite : IHandlesBlacklightDeviceType
    {
        public BlacklightDeviceType HandledDeviceType
        {
            get { return BlacklightDeviceType.SingleStream; }
        }

        public string MadiPortLabel
        {
            get { return string.Empty; }
        }

        public void HandleConfigurationOnPort( PrimaryBlacklightPortDriver blacklightPortDriver )
        {
            blacklightPortDriver.Trace.TraceEvent( TraceEventType.Information, 0, "Configuring \"{0}\" as single device", this );

            ConfigurePorts(blacklightPortDriver);
        }

        public void HandleDetectionOnPort( PrimaryBlacklightPortDriver blacklightPortDriver )
        {
            blacklightPortDriver.Trace.TraceEvent( TraceEventType.Information, 0, "Detected \"{0}\" as single device", this );

            ConfigurePorts(blacklightPortDriver);
        }

        void ConfigurePorts( PrimaryBlacklightPortDriver blacklightPortDriver )
        {
            var madiOnBlacklight = blacklightPortDriver.MadiOnBlacklight;
            madiOnBlacklight.RefreshAllMadiPortIsFittedStates();
            // Secondary ports are only deactivated; the logged redundancy is whatever they already
            // had.
            foreach ( var secondaryPort in madiOnBlacklight.SecondaryMadiPorts )
            {
                secondaryPort.IsActive = false;

                blacklightPortDriver.Trace.TraceEvent( TraceEventType.Verbose, 0, "{0} secondary redundancy is now {1}", secondaryPort, secondaryPort.Redundancy );
            }
            
            foreach ( var primaryPort in madiOnBlacklight.PrimaryMadiPortDrivers )
            {
                // Main scheme with false and null, whereas the no-device handler passes false and
                // false for the same scheme.
                primaryPort.ConfigureRedundancy( RedundancyScheme.Main, false, null );
                // Primaries end active here, whereas the no-device handler leaves them inactive.
                primaryPort.IsActive = true;

                blacklightPortDriver.Trace.TraceEvent( TraceEventType.Verbose, 0, "{0} primary redundancy is now {1}", primaryPort, primaryPort.Redundancy );
            }

            // Called last, after both loops, as in the twin-device handler.
            madiOnBlacklight.MakeIoUnavailable();
        }
    }
}
