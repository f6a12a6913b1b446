/*
 * Applies device settings that arrive as assigner input to the devices on one host. Each entry
 * either clears the device at its index or forces a device of the given classification there. Both
 * cases go through the shared host and device manager passed to the constructor. Failures and
 * exceptions are handled per entry, so one bad entry does not stop the rest of the batch.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using PRIRORA.AssignerLib;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace BulkIO.GenericControl
{
    /// <summary>
    /// Represents a set of one or more devices connected via Bulk IO.
    /// </summary>
    internal sealed class SetDeviceAssignerFunction : AssignerFunction
    {
        /// <summary>
        /// Index used when a setting carries no index; it is also used as the default device
        /// position.
        /// </summary>
        public const int device_level = 0;
        private readonly IHostsDevices obstacle_host;
        private readonly DeviceManager obstacle_manufacturer;

        public SetDeviceAssignerFunction(AssignerRegularity regularityOfParentAssigner, int parentRankIndex, int portIndex,
                                    IHostsDevices portIdentity, DeviceManager port)
            : base("SetDevice",
                   regularityOfParentAssigner,
                   parentRankIndex,
                   portIndex,
                   DisplayAs.DisplayAsIODeviceSettings,
                   null,
                   InputValidity.InputValid,
                   OutputValidity.OutputValid,
                   DisplayUnits.DisplayUnitsUnknown,
                   LedColourType.NotSet,
                   true)
        {
            obstacle_host = portIdentity;
            obstacle_manufacturer = port;
        }

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("SetDeviceAssignerFunction", SourceLevels.Information);

        /// <summary>
        /// Resolves a missing index to the default: null becomes 0, and 3 stays 3.
        /// </summary>
        private static int device_index_from_nullable_index(int? index)
        {
            return index ?? device_level;
        }

        protected override void Input(ValueEventArgs valueEventArgs)
        {
            // Only DevicesSettingsValueEventArgs is accepted; any other type throws before any
            // entry is processed.
            var devices_settings = valueEventArgs as DevicesSettingsValueEventArgs;
            if (devices_settings == null)
            {
                throw new ArgumentException("Unexpected event args type", "valueEventArgs");
            }
            foreach (var device_settings in devices_settings.DevicesSettings)
            {
                process_device_setting(device_settings);
            }
        }

        private void process_device_setting(DeviceSettings device_setting)
        {
            // An exception from clearing or forcing is traced as an error, and the caller's loop
            // moves on to the next entry.
            try
            {
                // A classification of None means clear the index; any other classification forces
                // that device.
                var clear_device = Equals(device_setting.Classification, Classification.None);

                if (clear_device)
                {
                    clear_port(device_setting.Index);
                }
                else
                {
                    force_port(device_setting);
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Error setting device {0}: {1}",
                                 device_setting, ex);
            }
        }

        private void force_port(DeviceSettings deviceSetting)
        {
            // The result only selects which trace line is written. Neither outcome sends a message
            // to the displays, unlike clearing.
            var forced = obstacle_manufacturer.ForceDevice(deviceSetting, obstacle_host.Id);

            if (forced)
            {
                // This is the resolved index for the trace text, such as "Forced \"X\" at host.0"
                // when Index is null.
                var device_level = device_index_from_nullable_index(deviceSetting.Index);
                trace.TraceEvent(TraceEventType.Information, 0,
                                 "Forced \"{0}\" at {1}.{2}", deviceSetting.Classification, obstacle_host,
                                 device_level);
            }
            else
            {
                trace.TraceEvent(TraceEventType.Information, 0,
                                 "Failed to force \"{0}\" at {1}.{2}", deviceSetting.Classification, obstacle_host,
                                 device_index_from_nullable_index(deviceSetting.Index));
            }
        }

        private void clear_port(int? deviceIndex)
        {
            // The resolved index is cast to ushort because both the lookup and the clear take that
            // type.
            var device_level = (ushort) device_index_from_nullable_index(deviceIndex);

            var device = obstacle_host.GetDeviceAtIndex(device_level);
            // If nothing is present at the index, the method returns with no message and no trace.
            if (device == null)
            {
                return;
            }
            // The description is built before clearing, while the device's classification and name
            // can still be read.
            var description = string.Format("{0} (\"{1}\")", device.Classification, device.Name);
            // On failure, a warning goes both to the displays and to the trace, and the method
            // returns before any success message.
            if (!obstacle_manufacturer.ClearDevice(obstacle_host.Id, device_level))
            {
                var warning = string.Format("Failed to clear \"{0}\"", device);
                SendMessage(new WarningMsgEventArgs(warning));
                trace.TraceEvent(TraceEventType.Warning, 0, warning);
                return;
            }

            // The success text is formatted with the current culture and sent both as a message
            // and as an information trace.
            var status = string.Format(CultureInfo.CurrentCulture, "Cleared {0} at {1}.{2}", description, obstacle_host,
                                       device_level);
            SendMessage(new MsgEventArgs(status));
            trace.TraceEvent(TraceEventType.Information, 0, status);
        }
    }
}
