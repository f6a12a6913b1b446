/*
 * Handles a combo-box assigner input that sets or clears devices on one port through a
 * DeviceManager. Input accepts only DevicesSettingsValueEventArgs and applies each entry in turn:
 * an entry classified None clears the device at its index, and any other classification forces
 * that device onto the port. A null index means index 0. Failures in each entry are caught and
 * traced as errors, so later entries are still applied. Clears are reported to the user as
 * messages, while force results are only traced.
 */
using System;
using System.Diagnostics;

using PRIRORA.IODevice;

using PRIRORA.AssignerLib;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace BulkIO.GenericControl
{
    sealed class SetDeviceFunction : AssignerFunction
    {
        private static readonly SeverityTraceSource actionTrace = PRIRORA.Severity.SeverityTraces.UserActionTrace;
        private static readonly SeverityTraceSource errorTrace = PRIRORA.Severity.SeverityTraces.UserActionTrace;
        private readonly ActionCollectionRegistryTree port;
        private readonly DeviceManager deviceManager;

        public SetDeviceFunction(AssignerRegularity regularity, int groupIndex, int index,
            ActionCollectionRegistryTree port,
            DeviceManager deviceManager)
            : base("SetDevice", regularity, groupIndex, index, DisplayAs.ComboBox, null,
                InputValidity.Control, OutputValidity.Alarms, DisplayUnits.Count, LedColourType.None, true)
        {
            this.port = port;
            this.deviceManager = deviceManager;
        }

        public const int DefaultIndex = 0;

        /// <summary>
        /// Maps a missing index to DefaultIndex, e.g. null gives 0 and 3 gives 3.
        /// </summary>
        private static int IndexOrDefault(int? index)
        {
            if (!index.HasValue)
                return DefaultIndex;

            return index.Value;
        }

        protected override void Input(ValueEventArgs valueEventArgs)
        {
            var args = valueEventArgs as DevicesSettingsValueEventArgs;

            // Any other args type, including null, throws ArgumentException here, before any
            // setting is applied.
            if (args == null) throw new ArgumentException("Unexpected event args type", nameof(valueEventArgs));

            foreach (var settings in args.DevicesSettings)
                ApplyDeviceSettings(settings);
        }

        private void ApplyDeviceSettings(DeviceSettings settings)
        {
            try
            {
                if (settings.Classification.Equals(Classification.None))
                {
                    ClearDeviceAt(settings.Index);
                }
                else
                {
                    ForceDeviceAt(settings);
                }
            }
            catch (Exception exception)
            {
                errorTrace.TraceEvent(TraceEventType.Error, 0, "Error setting device {0}: {1}",
                    settings,
                    exception);
            }
        }

        private void ForceDeviceAt(DeviceSettings settings)
        {
            int deviceIndex;

            // ForceDevice receives the whole settings and the port Id; the index here is only used
            // in the trace text.
            if (deviceManager.ForceDevice(settings, port.Id))
            {
                deviceIndex = IndexOrDefault(settings.Index);

                actionTrace.TraceEvent(TraceEventType.Information, 0, "Forced \"{0}\" at {1}.{2}",
                    settings.Classification,
                    port, deviceIndex);

                return;
            }

            actionTrace.TraceEvent(TraceEventType.Information, 0, "Failed to force \"{0}\" at {1}.{2}",
                settings.Classification,
                port, IndexOrDefault(settings.Index));
        }

        private void ClearDeviceAt(int? index)
        {
            // The index is narrowed to ushort for ExtractBuilder and ClearDevice.
            var deviceIndex = (ushort)IndexOrDefault(index);
            var device = port.ExtractBuilder(deviceIndex);

            // No device at that index means nothing to clear, so no message or trace is produced.
            if (null == device) return;

            var description = $@"{device.ClearVector} (""{device.addressPosition}"")";

            string message;
            // The description is built before clearing, so the success message can still name the
            // removed device.
            if (deviceManager.ClearDevice(port.Id, deviceIndex,
                    default(ActivatorContextRegistryTree.DockingPaneInvokerRegistryTree)))
            {
                message =
                    $"Cleared {description} at {port}.{deviceIndex}";

                SendMessage(new MsgEventArgs(message, 15));
                actionTrace.TraceEvent(TraceEventType.Information, 0, message);
            }
            else
            {
                var warning =
                    $"Failed to clear \"{device}\"";

                // The failure is shown to the user as a warning and also traced at Warning level.
                SendMessage(new WarningMsgEventArgs(warning, 15));
                actionTrace.TraceEvent(TraceEventType.Warning, 0, warning);
            }
        }
    }
}
