/*
 * Assigner function named SetDevice, shown as a combo box, that applies incoming device settings
 * to one device host through a DeviceManager. Input accepts only DevicesSettingsValueEventArgs and
 * handles each settings entry in turn. A Classification of None clears the device at that entry's
 * index, and any other classification forces the device. A failure in one entry is traced and does
 * not stop later entries.
 */
namespace BulkIO.GenericControl
{
    #region Usings
    using System;
    using System.Diagnostics;
    using PRIRORA.Severity;
    using PRIRORA.AssignerLib;
    using PRIRORA.BulkIO;
    using PRIRORA.IODevice;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;
    #endregion

    internal sealed class SetDeviceAssignerFunction : AssignerFunction
    {
        #region Constants
        /// <summary>
        /// Matches the fallback IndexOrDefault uses when a settings entry has no index.
        /// </summary>
        public const int DefaultDeviceIndex = 0;
        #endregion

        private readonly IHostsDevices devicesHost;
        private readonly DeviceManager deviceManager;

        private static readonly SeverityTraceSource Trace = new SeverityTraceSource ( "SetDeviceAssignerFunction", SourceLevels.Information );

        public SetDeviceAssignerFunction ( AssignerRegularity regularity, int instance, int index, IHostsDevices devicesHost, DeviceManager deviceManager ) : base ( "SetDevice", regularity, instance, index, DisplayAs.ComboBox, null, InputValidity.Valid, OutputValidity.Invalid, DisplayUnits.Default ) {
            this.devicesHost = devicesHost;
            this.deviceManager = deviceManager;
        }

        private static int IndexOrDefault ( int? index )
        {
            // A null index maps to 0, so settings without an index target the first device slot.
            return !index.HasValue ? 0 : index.Value;
        }

        protected override void Input ( ValueEventArgs valueEventArgs )
        {
            // Any other args type throws ArgumentException out of Input before any settings are
            // applied.
            if ( !(valueEventArgs is DevicesSettingsValueEventArgs settingsArgs) ) {
                throw new ArgumentException ( "Unexpected event args type", nameof(valueEventArgs) );
            }

            foreach ( var settings in settingsArgs.DevicesSettings ) {
                ApplySettings ( settings );
            }
        }

        private void ApplySettings ( DeviceSettings settings )
        {
            // Catching here keeps one failing entry from aborting the rest. The failure is only
            // traced as an Error, with nothing sent to displays.
            try {
                if ( settings.Classification.Equals ( Classification.None ) ) {
                    ClearDevice ( settings.Index );
                } else {
                    ForceDevice ( settings );
                }
            } catch ( Exception ex ) {
                Trace.TraceEvent ( TraceEventType.Error, 0, "Error setting device {0}: {1}", settings, ex );
            }
        }

        private void ForceDevice ( DeviceSettings settings )
        {
            // The manager gets the whole settings and the host id. Its boolean result only selects
            // the trace text, and both outcomes trace at Information level.
            if ( deviceManager.ForceDevice ( settings, devicesHost.Id ) ) {
                var deviceIndex = SetDeviceAssignerFunction.IndexOrDefault ( settings.Index );
                Trace.TraceEvent ( TraceEventType.Information, 0, "Forced \"{0}\" at {1}.{2}", settings.Classification, devicesHost, deviceIndex );
            } else {
                Trace.TraceEvent ( TraceEventType.Information, 0, "Failed to force \"{0}\" at {1}.{2}", settings.Classification, devicesHost, SetDeviceAssignerFunction.IndexOrDefault ( settings.Index ) );
            }
        }

        private void ClearDevice ( int? index )
        {
            // Example: a null index becomes device 0 on this host.
            var deviceIndex = (ushort) SetDeviceAssignerFunction.IndexOrDefault ( index );
            var device = devicesHost.GetDeviceAtIndex ( deviceIndex );
            // An empty slot means there is nothing to clear, so no message or trace is produced.
            if ( device == null ) {
                return;
            }

            // The description is built before clearing so the message can name the device that was
            // removed.
            var description = $"{device.Classification} (\"{device.Name}\")";

            String message;
            // Clearing is refused for permanently assigned devices. Success sends a status message
            // and an Information trace, while refusal sends a warning message and a Warning trace,
            // each shown for the maximum duration.
            if ( deviceManager.ClearDevice ( devicesHost.Id, deviceIndex, DeviceCollection.RemovalPolicy.RefuseIfDevicePermanentlyAssigned ) ) {
                message = $"Cleared {description} at {devicesHost}.{deviceIndex}";
                SendMessage ( new MsgEventArgs ( message, MsgAssignerArgs.StatusMessageDuration.Maximum ) );
                Trace.TraceEvent ( TraceEventType.Information, 0, message );
            } else {
                message = $"Failed to clear \"{device}\"";
                SendMessage ( new WarningMsgEventArgs ( message, MsgAssignerArgs.StatusMessageDuration.Maximum ) );
                Trace.TraceEvent ( TraceEventType.Warning, 0, message );
            }
        }
    }
}
