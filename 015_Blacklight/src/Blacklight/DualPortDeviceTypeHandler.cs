using System;
using System.Diagnostics;
using System.ComponentModel.Composition;

using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.BulkIO;

namespace Blacklight
{
    /// <summary>   Handles ports connected to a twin device. </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IHandlesBlacklightDeviceType))]
    sealed class DualPortDeviceTypeHandler: IHandlesBlacklightDeviceType
    {
        /// <summary>   Initializes a new instance of the <see cref="DualPortDeviceTypeHandler"/> class. </summary>
        public DualPortDeviceTypeHandler()
        {}

        /// <summary>   Gets the handled device type. </summary>
        /// <value> The type of the handled device. </value>
        public BlacklightDeviceType HandledDeviceType
        {
            get
            {
                // Registered through MEF as a shared export. The device type it returns is
                // presumably used to choose this handler for twin devices.
                return BlacklightDeviceType.DualPort;
            }
        }

        public string MadiPortLabel
        {
            get { return String.Empty; }
        }

        /// <summary>
        /// Configuration and detection share one setup path, so the resulting port state is the
        /// same either way.
        /// </summary>
        public void HandleConfigurationOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Configuring \"{0}\" as twin device", this);

            ConfigurePorts(blacklightPortDriver);
        }

        public void HandleDetectionOnPort(PrimaryBlacklightPortDriver blacklightPortDriver)
        {
            blacklightPortDriver.Trace.TraceEvent(TraceEventType.Information, 0, "Detected \"{0}\" as twin device", this);

            ConfigurePorts(blacklightPortDriver);
        }

        /// <summary>   Sets a port dual device mode. </summary>
        /// <param name="portDriver">    The primary blacklight port driver. </param>
        void ConfigurePorts(PrimaryBlacklightPortDriver portDriver)
        {
            MadiOnBlacklightDriver item = portDriver.MadiOnBlacklight;

            // Fitted states are refreshed before the loop so that every port currently listed is
            // reconfigured.
            item.RefreshAllMadiPortIsFittedStates();

            foreach(MadiPortDriver obj in item.MadiPorts)
            {
                // Unlike the single-device handler, every MADI port, primary or secondary, gets
                // redundant mode and is made active.
                obj.ConfigureRedundancy(RedundancyScheme.Redundant, true, true);
                obj.IsActive = true;
                portDriver.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} redundancy is now {1}", obj, obj.Redundancy);
            }

            // I/O is made unavailable only once all ports carry the new redundancy setting.
            item.MakeIoUnavailable();
        }
    }
}
