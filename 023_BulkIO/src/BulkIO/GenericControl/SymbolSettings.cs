/*
 * Assigner function named "SetDevice" that receives device settings through Input and applies each
 * entry to one device host: an entry with Classification.None clears the device at its index, any
 * other entry asks the DeviceManager to force that device on the host. Each entry is handled on
 * its own, so an exception in one is logged and the rest still run. Clearing reports its outcome
 * as a status message and in the trace log, while forcing only writes to the trace log.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace BulkIO.GenericControl
{
    internal sealed class SymbolSettings : AssignerFunction
    {
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("SetDeviceAssignerFunction",
            SourceLevels.Information);

        /// <summary>
        /// Used as the trace event id; ClearDevice passes the literal 0 instead.
        /// </summary>
        public const int addressInstanceAndwrapperAvailable = 0;
        private readonly IHostsDevices host;
        private readonly DeviceManager deviceManager;

        public SymbolSettings(AssignerRegularity regularity, int deviceIndex, int index,
            IHostsDevices host, DeviceManager deviceManager)
            : base("SetDevice", regularity, deviceIndex, index, DisplayAs.Button, null, InputValidity.Any,
                OutputValidity.Any,
                DisplayUnits.None, LedColourType.Rg2, true)
        {
            this.host = host;
            this.deviceManager = deviceManager;
        }

        /// <summary>
        /// A missing index counts as device index 0.
        /// </summary>
        private static int ValueOrZero(int? value)
        {
            if (!value.HasValue)
            {
                return 0;
            }

            return value.Value;
        }

        protected override void Input(ValueEventArgs valueEventArgs)
        {
            var settingEvents = valueEventArgs as DevicesSettingsValueEventArgs;
            // Any other argument type, including null, throws before any settings are applied.
            if (!(valueEventArgs is DevicesSettingsValueEventArgs))
            {
                throw new ArgumentException("Unexpected event args type", "valueEventArgs");
            }

            foreach (var deviceSettings in settingEvents.DevicesSettings)
            {
                ApplyDeviceSettings(deviceSettings);
            }
        }

        private void ApplyDeviceSettings(DeviceSettings settings)
        {
            try
            {
                if (settings.Classification.Equals(Classification.None))
                {
                    ClearDevice(settings.Index);
                }
                else
                {
                    ForceDevice(settings);
                }
            }
            catch (Exception ex)
            {
                Log.TraceEvent(TraceEventType.Error, addressInstanceAndwrapperAvailable,
                    "Error setting device {0}: {1}", settings, ex);
            }
        }

        private void ForceDevice(DeviceSettings settings)
        {
            var forced = deviceManager.ForceDevice(settings, host.Id);
            // Both outcomes log at Information level, with the index falling back to 0 when
            // absent.
            if (forced)
            {
                var deviceIndex = ValueOrZero(settings.Index);
                Log.TraceEvent(TraceEventType.Information, addressInstanceAndwrapperAvailable,
                    "Forced \"{0}\" at {1}.{2}", settings.Classification, host, deviceIndex);
            }
            else
            {
                Log.TraceEvent(TraceEventType.Information, addressInstanceAndwrapperAvailable,
                    "Failed to force \"{0}\" at {1}.{2}", settings.Classification, host,
                    ValueOrZero(settings.Index));
            }
        }

        private void ClearDevice(int? index)
        {
            var deviceIndex = (ushort) ValueOrZero(index);
            var device = host.GetDeviceAtIndex(deviceIndex);
            // With no device at the index nothing is cleared and no message or log entry is
            // written.
            if (device == null)
            {
                return;
            }

            // The description is built before clearing so it can still name the device's
            // classification and name afterwards.
            var description = string.Format("{0} (\"{1}\")", device.Classification, device.Name);
            var cleared =
                deviceManager.ClearDevice(host.Id, deviceIndex,
                    DeviceCollection.RemovalPolicy.StartupSettings);
            if (cleared)
            {
                var message = string.Format("Cleared {0} at {1}.{2}", description, host, deviceIndex);
                // A successful clear shows a long-duration status message and logs the same text
                // as information.
                SendMessage(new MsgEventArgs(message, MsgAssignerArgs.StatusMessageDuration.Long, default(Guid)));
                Log.TraceEvent(TraceEventType.Information, 0, message);
            }
            else
            {
                var warning = string.Format("Failed to clear \"{0}\"", device);
                // Failure is reported the same way but as a warning message and a warning trace.
                SendMessage(new WarningMsgEventArgs(warning, MsgAssignerArgs.StatusMessageDuration.Long, default(Guid)));
                Log.TraceEvent(TraceEventType.Warning, 0, warning);
            }
        }
    }
}
