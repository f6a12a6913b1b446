/*
 * Assigner function named "SetDevice" that takes DevicesSettingsValueEventArgs and applies each
 * DeviceSettings entry to one device host through a DeviceManager. An entry whose Classification
 * is None clears the device at its index, and any other entry is forced onto the host. Each entry
 * is handled on its own, so a failing entry is traced and the rest still run. Outcomes go to a
 * trace source, and clear outcomes are also sent as messages.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.BulkIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace BulkIO.GenericControl
{
    internal sealed class PluginType : AssignerFunction
    {
        /// <summary>
        /// Device index used whenever a settings entry carries no index.
        /// </summary>
        public const int nextLineAndgeneratorList = 0;

        private readonly IHostsDevices host;
        private readonly DeviceManager deviceManager;

        public PluginType(AssignerRegularity regularity, int number, int index, IHostsDevices host, DeviceManager deviceManager)
            : base("SetDevice", regularity, number, index, DisplayAs.UnsignedHex, null, InputValidity.DevicesSettingsValueEventArgs, OutputValidity.DevicesSettingsValueEventArgs)
        {
            this.host = host;
            this.deviceManager = deviceManager;
        }

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("SetDeviceAssignerFunction", System.Diagnostics.SourceLevels.Information);

        /// <summary>
        /// A null index maps to nextLineAndgeneratorList, so null gives 0 and 5 gives 5.
        /// </summary>
        private static int GetDeviceIndex(int? index)
        {
            if (index == null) return nextLineAndgeneratorList;
            return index.Value;
        }

        protected override void Input(ValueEventArgs valueEventArgs)
        {
            DevicesSettingsValueEventArgs deviceSettingsEventArgs = valueEventArgs as DevicesSettingsValueEventArgs;
            // Also throws for null args, because the is test is false for null.
            if (valueEventArgs is DevicesSettingsValueEventArgs == false)
                throw new ArgumentException("Unexpected event args type", "valueEventArgs");

            foreach (var deviceSettings in deviceSettingsEventArgs.DevicesSettings)
                ApplyDeviceSettings(deviceSettings);
        }

        private void ApplyDeviceSettings(DeviceSettings deviceSettings)
        {
            // Any exception from one entry is traced at Error level and swallowed, so the loop in
            // Input continues with the next entry.
            try
            {
                // Classification.None selects clearing, and every other classification is forced.
                if (deviceSettings.Classification.Equals(Classification.None))
                    ClearDevice(deviceSettings.Index);
                else
                    ForceDevice(deviceSettings);
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Error setting device {0}: {1}", deviceSettings, ex);
            }

        }

        private void ForceDevice(DeviceSettings deviceSettings)
        {
            // The manager reports success as a bool, and the index is used here only for the trace
            // text. Both outcomes are traced at Information level and, unlike clearing, no message
            // is sent.
            if (deviceManager.ForceDevice(deviceSettings, host.Id))
            {
                int deviceIndexInt = GetDeviceIndex(deviceSettings.Index);

                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information,
                                                0,
                                                "Forced \"{0}\" at {1}.{2}",
                                                deviceSettings.Classification, host, deviceIndexInt);
            }
            else
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information,
                                                0,
                                                "Failed to force \"{0}\" at {1}.{2}",
                                                deviceSettings.Classification, host, GetDeviceIndex(deviceSettings.Index));
            }
        }

        private void ClearDevice(int? index)
        {
            // A null index clears device 0; the value is narrowed to ushort because the host and
            // manager take that type.
            ushort num = (ushort) GetDeviceIndex(index);

            DeviceDriverBase item = host.GetDeviceAtIndex(num);

            // An empty slot is not an error: nothing is cleared, sent or traced.
            if (item == null)
                return;

            // Description is built before clearing so the message can still name the removed
            // device.
            string str1 = string.Format("{0} (\"{1}\")", item.Classification, item.Name);
            string message;
            // Success is sent as a plain message and traced as Information; failure is sent as a
            // warning and traced as Warning.
            if (deviceManager.ClearDevice(host.Id, num, DeviceCollection.RemovalPolicy.SetByUserAllowed))
            {
                message = string.Format("Cleared {0} at {1}.{2}", str1, host, num);
                SendMessage(new MsgEventArgs(message));
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, message);
            }
            else
            {
                message = string.Format("Failed to clear \"{0}\"", (object) item);
                SendMessage(new WarningMsgEventArgs(message));
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, message);
            }
        }

    }
}
