using System;
using System.Diagnostics;
using System.ComponentModel.Composition;

using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.BulkIO;

namespace Blacklight
{
    /// <summary>   Handles ports connected to a single device. </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IHandlesBlacklightDeviceType))]
    sealed class SingleDeviceTypeHandler: IHandlesBlacklightDeviceType
    {
        /// <summary>   Initializes a new instance of the <see cref="SingleDeviceTypeHandler"/> class. </summary>
        public SingleDeviceTypeHandler()
        {}

        /// <summary>   Gets the handled device type. </summary>
        /// <value> The type of the handled device. </value>
        public BlacklightDeviceType HandledDeviceType 
        { 
            // This handler is picked for ports whose device type is Analog, despite the
            // single-device naming.
            get { return BlacklightDeviceType.Analog; } 
        }

        public string MadiPortLabel
        {
            get { return String.Empty; }
        }

        /// <summary>
        /// Configuration and detection run the same port setup, so a detected device is set up just
        /// as a configured one is.
        /// </summary>
        public void HandleConfigurationOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Configuring \"{0}\" as single device", this);

            ConfigurePorts(blacklightPortDriver);
        }

        public void HandleDetectionOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Detected \"{0}\" as single device", this);

            ConfigurePorts(blacklightPortDriver);
        }

        /// <summary>   Sets a port single boot mode. </summary>
        /// <param name="portDriver">    The primary blacklight port driver. </param>
        void ConfigurePorts(PrimaryBlacklightPortDriver portDriver)
        {
            MadiOnBlacklightDriver item = portDriver.MadiOnBlacklight;

            // Fitted states are refreshed first so the loops below act on the current set of MADI
            // ports.
            item.RefreshAllMadiPortIsFittedStates();

            // Secondary ports are deactivated before the primaries are reconfigured, leaving the
            // primaries as the only active path.
            foreach(SecondaryMadiPortDriver obj in item.SecondaryMadiPorts)
            {
                obj.IsActive = false;

                portDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} secondary redundancy is now {1}", obj, obj.Redundancy);
            }

            foreach(PrimaryMadiPortDriver obj in item.PrimaryMadiPortDrivers)
            {
                // Redundancy is disabled on each primary before it is marked active.
                obj.ConfigureRedundancy(RedundancyScheme.Disabled, false, null);
                obj.IsActive = true;

                portDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} primary redundancy is now {1}", obj, obj.Redundancy);
            }

            // I/O is made unavailable after every port has been reconfigured.
            item.MakeIoUnavailable();
        }
    }
}
