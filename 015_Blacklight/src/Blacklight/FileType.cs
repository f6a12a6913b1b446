/*
 * Shared, MEF-exported handler for the TwoStreams Blacklight device type. Configuration and
 * detection each log an information event, then run the same port setup. That setup refreshes
 * fitted states, puts every MADI port into dual redundancy, activates it, and finally makes the
 * I/O unavailable.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes.IODevice;

namespace Blacklight
{
    /// <summary>
    /// With the shared creation policy, the container gives one instance to every importer of
    /// IHandlesBlacklightDeviceType.
    /// </summary>
    [Export( typeof( IHandlesBlacklightDeviceType ) )]
    [PartCreationPolicy( CreationPolicy.Shared )]
    sealed class FileType : IHandlesBlacklightDeviceType
    {
        public BlacklightDeviceType HandledDeviceType
        {
            get { return BlacklightDeviceType.TwoStreams; }
        }

        public string MadiPortLabel
        {
            get { return string.Empty; }
        }

        public void HandleConfigurationOnPort( PrimaryBlacklightPortDriver blacklightPortDriver )
        {
            blacklightPortDriver.Trace.TraceEvent( TraceEventType.Information, 0, "Configuring \"{0}\" as twin device", this );

            ConfigurePorts(blacklightPortDriver);
        }

        public void HandleDetectionOnPort( PrimaryBlacklightPortDriver blacklightPortDriver )
        {
            blacklightPortDriver.Trace.TraceEvent( TraceEventType.Information, 0, "Detected \"{0}\" as twin device", this );

            ConfigurePorts(blacklightPortDriver);
        }

        void ConfigurePorts( PrimaryBlacklightPortDriver blacklightPortDriver )
        {
            var madiOnBlacklight = blacklightPortDriver.MadiOnBlacklight;
            // Fitted states are refreshed before any port's redundancy or activity is changed.
            madiOnBlacklight.RefreshAllMadiPortIsFittedStates();
            foreach ( MadiPortDriver madiPort in madiOnBlacklight.MadiPorts )
            {
                // Unlike the single and no-device handlers, every port gets the Dual scheme with
                // both flags true, and there is no primary/secondary split.
                madiPort.ConfigureRedundancy( RedundancyScheme.Dual, true, true );

                madiPort.IsActive = true;

                blacklightPortDriver.Trace.TraceEvent( TraceEventType.Verbose, 0, "{0} redundancy is now {1}", madiPort, madiPort.Redundancy );
            }

            // Runs only after every port has been reconfigured and activated.
            madiOnBlacklight.MakeIoUnavailable();
        }
    }
}
