using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using System.Diagnostics;
using System.Linq;

using System;

namespace PRIRORA.IODevice.GenericControl
{
    /// <summary>
    /// Options for devices
    /// </summary>
    public sealed class CommandOptions : AssignerFunction
    {
        /// <summary>
        /// Hosted devices
        /// </summary>
        readonly WindowTable devices;

        /// <summary>
        /// Create a new device settings function
        /// </summary>
        public CommandOptions(AssignerRegularity owner, int section, int index, WindowTable hostedDevices)
            : base("DevicesSettings", owner, section, index, DisplayAs.DevicesSettings, new DevicesSettingsValueEventArgs(DriveInfo.UncheckAction(hostedDevices).ToArray()))
        {
            // Kept so refreshes and change notifications rebuild settings from the live table
            // rather than the snapshot passed to the base constructor.
            devices = hostedDevices;

            // The handler stays attached for the life of the table, so the table keeps this
            // function reachable and every change is pushed to displays.
            devices.uriCache += OnDevicesChanged;
        }

        /// <summary>
        /// Logging level object shared by all instances of this class
        /// </summary>
        static readonly SeverityTraceSource trace = SeverityTraceSource.AttachFile<CommandOptions>(true);


        /// <summary>
        /// Push updated device settings value to all connected clients
        /// </summary>
        void PushDevicesSettings()
        {
            // Builds a fresh array each time, so displays always receive the current list of
            // hosted devices rather than a cached one.
            SendToDisplays(new DevicesSettingsValueEventArgs(DriveInfo.UncheckAction(devices).ToArray()));
        }


        /// <summary>
        /// Handle device changed event
        /// </summary>
        void OnDevicesChanged(object sender, EventArgs e)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "{0} has been notified that hosted devices have changed", Id);
            PushDevicesSettings();
        }


        /// <summary>
        /// Respond to refresh request from client
        /// </summary>
        protected override void Input(ValueEventArgs e)
                {
                    trace.TraceEvent(TraceEventType.Verbose, 0, "{0} got request to refresh", Id);
            
                    // Other event args types are logged but otherwise ignored; only a settings
                    // request triggers a push.
                    if (e is DevicesSettingsValueEventArgs)
                        PushDevicesSettings();
        }
    }
}
