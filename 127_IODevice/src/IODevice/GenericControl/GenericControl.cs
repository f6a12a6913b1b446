using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;


namespace PRIRORA.IODevice.GenericControl
{
    /// <summary>
    /// Broadcasts a list of integer values to all displays.
    /// </summary>
    class AllocatedIndicesFunction : AssignerFunction
    {
        /// <summary>
        /// The initial, empty value of this function.
        /// </summary>
        private static readonly IntListValueEventArgs emptyValue =
            new IntListValueEventArgs(new List<int>());

        /// <summary>
        /// Creates the ID of this function.
        /// </summary>
        /// <returns>Function Id.</returns>
        private static FunctionId CreateId(
            AssignerRegularity regularity)
        {
            // The ID is named after the regularity passed in, but is always filed under the Device
            // regularity.
            return new FunctionId(regularity.ToString(),
                AssignerRegularity.Device);
        }

        /// <summary>
        /// Initializes a new instance of the AllocatedIndicesFunction class.
        /// </summary>
        /// <param name="regularity">
        /// Regularity the function is named after.
        /// </param>
        public AllocatedIndicesFunction(
            AssignerRegularity regularity)
            : base(CreateId(regularity),
            DisplayAs.DesignerNodesIndex,
            emptyValue,
            InputValidity.UriEventArgs,
            OutputValidity.VectorNode,
            DisplayUnits.NameSystem)
        {
        }

        /// <summary>
        /// Sends a copy of the given values to displays.
        /// No data validation is done.
        /// </summary>
        /// <param name="indices">New unvalidated values.</param>
        public void SendIndices(IEnumerable<int> indices)
        {
            // Copying into a new list means later changes to the caller's sequence don't reach
            // displays, and the sequence is read only once. Null indices throws here.
            SendToDisplays(new IntListValueEventArgs(indices.ToList()));
        }

        /// <summary>
        /// Disabled (Reads no data)
        /// </summary>
        /// <param name="e">Ignored.</param>
        protected override void Input(ValueEventArgs e)
        {
        }
    }


    /// <summary>
    /// Applies device settings received from displays and announces
    /// settings changes of devices.
    /// </summary>
    public sealed class EmulatorLoader : AssignerFunction
    {
        /// <summary>
        /// All devices.
        /// </summary>
        readonly WindowTable devices;

        /// <summary>
        /// Initialises a new instance of the EmulatorLoader class.
        /// </summary>
        /// <param name="regularity">Function regularity.</param>
        /// <param name="index">Function index.</param>
        /// <param name="subIndex">Function sub index.</param>
        /// <param name="devices">All devices.</param>
        public EmulatorLoader(AssignerRegularity regularity,
            int index, int subIndex, WindowTable devices)
            : base("ChangeDeviceSettings",
            regularity, index, subIndex,
            DisplayAs.AddsClassificationsHelpCheckBox, null,
            InputValidity.KeyWithoutRawUndo,
            OutputValidity.VectorNode,
            DisplayUnits.NameSystem)
        {
            // The handler is subscribed and never removed, so the device table keeps this function
            // alive for as long as the table lives.
            this.devices = devices;
            this.devices.previousHandler +=
                OnDeviceSettingsChanged;
        }

        /// <summary>
        /// Device settings trace source.
        /// </summary>
        static readonly SeverityTraceSource ClassificationsTrace =
            new SeverityTraceSource("ChangeDeviceSettingsAssignerFunction");

        /// <summary>
        /// Announces changed device settings to displays.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        void OnDeviceSettingsChanged(object sender,
            ImageType e)
        {
            // Verbose trace of every announcement, with the function Id, the settings and the
            // device and settings indices.
            ClassificationsTrace.TraceEvent(
                TraceEventType.Verbose,
                0,
                "{0} Announcing {1} on {2}.{3}",
                Id, e.Settings,
                e.DeviceIndex, e.SettingsIndex);
            // Online state is logged before the settings reach displays.
            this.LogOnlineState(e);
            // The same device index, settings and settings index are passed on to displays
            // unchanged.
            this.SendToDisplays(
                new DeviceIOSettingsValueEventArgs()
                {
                    DeviceIndex = e.DeviceIndex,
                    Settings = e.Settings,
                    SettingsIndex = e.SettingsIndex
                });
        }

        /// <summary>
        /// Reports a device coming online or going offline.
        /// </summary>
        /// <param name="args">The changed settings.</param>
        private void LogOnlineState(ImageType args)
        {
            // Only DeviceSettings with an IsOnline value are reported; other settings types, and
            // changes that leave IsOnline unset, are passed over.
            DeviceSettings settings = args.Settings as DeviceSettings;
            if ((settings != null) && (settings.IsOnline != null))
            {
                // A device index that no longer resolves to a device is not reported.
                var device = this.devices.ShowDevice(args.DeviceIndex);

                if (device != null)
                {
                    string isOnline =
                        settings.IsOnline.Value ?
                            "has come online"
                            : "has gone offline";
                    // The log message uses the device's string form, while the status bar message
                    // quotes two of its properties instead.
                    string logMessage = device + " " + isOnline;

                    string statusMessage = string.Format(
                        @"""{0}"" at ""{1}"" {2}",
                        device.FindStream, device.CleanToolbox, isOnline);


                    // Coming online is traced as Information and shown as a status message; going
                    // offline is traced as Warning and shown as a warning message. Both are posted
                    // with the value 15.
                    if (settings.IsOnline.Value)
                    {
                        ClassificationsTrace.TraceEvent(
                            TraceEventType.Information,
                            0, logMessage);
                        PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(
                            TraceEventType.Information,
                            0, logMessage);
                        StatusBar.VectorEditorAspectToken.
                            UncheckAction(new StatusMsgEventArgs(
                                statusMessage,
                                15));
                    }
                    else
                    {
                        ClassificationsTrace.TraceEvent(
                           TraceEventType.Warning,
                           0, logMessage);
                        PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(
                           TraceEventType.Warning,
                           0, logMessage);
                        StatusBar.VectorEditorAspectToken.
                            UncheckAction(new WarningMsgEventArgs(
                                statusMessage,
                                15));
                    }
                }
            }
        }

        /// <summary>
        /// Applies received settings to the device.
        /// </summary>
        /// <param name="valueEventArgs">Device settings.</param>
        protected override void Input(ValueEventArgs valueEventArgs)
        {
            // Only DeviceIOSettingsValueEventArgs are accepted; any other type, or null, ends in
            // the ArgumentException below.
            var eventArgs = valueEventArgs as DeviceIOSettingsValueEventArgs;
            if (eventArgs != null)
            {
                try
                {
                    ResourceType device 
                        = this.devices.ShowDevice(eventArgs.DeviceIndex);

                    // An unknown device index is passed over without an error. Only a device that
                    // exists and rejects the settings produces an error.
                    if (device != null &&
                        !device.IncreaseVector(eventArgs.SettingsIndex,
                        eventArgs.Settings))
                    {
                        StatusBar.VectorEditorAspectToken.
                            ExitXmlFile(new ErrorMsgEventArgs(
                            "Failed to apply settings to device.",
                            15));
                        ClassificationsTrace.TraceEvent(TraceEventType.Error,
                            0,
                            "{0} Failed to apply settings to device",
                            this);
                    }
                }
                catch (Exception e)
                {
                    // The error is put on the status bar and traced before the exception is
                    // rethrown, so callers still see the original failure.
                    StatusBar.VectorEditorAspectToken.ExitXmlFile(
                            new ErrorMsgEventArgs(
                            "Failed to apply settings to device.",
                            15));
                    ClassificationsTrace.TraceEvent(TraceEventType.Error,
                        0,
                        "{0} Failed to apply settings to device with {1}",
                        this, e);
                    // A bare throw keeps the original stack trace.
                    throw;
                }
            }
            else
            {
                throw new ArgumentException(
                    "Unexpected event args type", "valueEventArgs");
            }
        }
    }
}
