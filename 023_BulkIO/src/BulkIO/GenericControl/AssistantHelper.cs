/*
 * Push-button assigner function named "SetDevice" that applies incoming device settings to the one
 * device it was built for, through the DeviceManager. Input unpacks a batch of settings, and each
 * entry either clears the targeted index when its classification is None or forces the described
 * device. A failure in one entry is traced as an error without stopping the rest. Outcomes are
 * traced, and clear attempts also raise a message through SendMessage.
 */
using DeviceClassification = PRIRORA.NetworkTypes.IODevice.Classification;
using DevicesSettingsValueEventArgs = PRIRORA.NetworkTypes.IODevice.DevicesSettingsValueEventArgs;
using DeviceSettings = PRIRORA.NetworkTypes.IODevice.DeviceSettings;
using PRIRORA.AssignerLib;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;
using System.Diagnostics;
using System;

namespace BulkIO.GenericControl
{
    sealed class AssistantHelper
        : AssignerFunction
    {
        /// <summary>
        /// Fallback index for settings that carry none, so a null index targets index 0.
        /// </summary>
        public const int Slot = 0;
        private readonly IODevice.RegistryScopeServerLayout m_Device;
        private readonly DeviceManager m_DeviceManager;

        public AssistantHelper(AssignerRegularity regularity, int section, int index, IODevice.RegistryScopeServerLayout device, DeviceManager deviceManager)
            : base("SetDevice", regularity, section, index, DisplayAs.PushButtons, null, InputValidity.InputRequired, OutputValidity.ForbidOutput, DisplayUnits.Undefined, LedColourType.Normal, true)
        {
	        m_Device = device;
	        m_DeviceManager = deviceManager;
        }

	    private static readonly PRIRORA.Severity.SeverityTraceSource s_DeviceTrace = PRIRORA.Severity.SeverityTraces.UserActionTrace;
	    private static readonly PRIRORA.Severity.SeverityTraceSource s_ErrorTrace = PRIRORA.Severity.SeverityTraces.UserActionTrace;

	    private static int GetIndexOrDefault(int? index)
	    {
		    return index ?? Slot;
	    }

	    protected override void Input(ValueEventArgs valueEventArgs)
        {
            // Only DevicesSettingsValueEventArgs carries the settings list; any other args type,
            // or null, fails the cast and throws ArgumentException.
            var args = valueEventArgs as DevicesSettingsValueEventArgs;
            if (args == null)
                throw new ArgumentException("Unexpected event args type", "valueEventArgs");
            foreach (DeviceSettings settings in args.DevicesSettings)
                ApplyDeviceSettings(settings);
        }

        private void ApplyDeviceSettings(DeviceSettings settings)
        {
            // Exceptions are caught per entry, so one bad setting is logged and the rest of the
            // batch is still applied.
            try
            {
                if (settings.Classification.Equals(DeviceClassification.None))
                    ClearDevice(settings.Index);
                else
                    ForceDevice(settings);
            }
            catch (Exception e)
            {
                s_ErrorTrace.TraceEvent(TraceEventType.Error, 0, "Error setting device {0}: {1}", settings, e);
            }
        }

        private void ForceDevice(DeviceSettings settings)
        {
	        if (m_DeviceManager.ForceDevice(settings, m_Device.Id))
	        {
		        // The trace reports the defaulted index, so a setting without an index shows as 0.
		        int index = GetIndexOrDefault(settings.Index);
		        s_DeviceTrace.TraceEvent(TraceEventType.Information, 0, "Forced \"{0}\" at {1}.{2}", settings.Classification, m_Device, index);
	        }
	        else
	        {
		        s_DeviceTrace.TraceEvent(TraceEventType.Information, 0, "Failed to force \"{0}\" at {1}.{2}", settings.Classification, m_Device, GetIndexOrDefault(settings.Index));
	        }
        }

        private void ClearDevice(int? index)
        {
	        // The null-defaulted index is narrowed to ushort because the lookup and the clear call
	        // both take it in that form.
	        var deviceIndex = (ushort)GetIndexOrDefault(index);
	        var device = m_Device.CheckMenuItem(deviceIndex);
	        // Nothing at this index means there is nothing to clear, so it returns without a
	        // message or a trace.
	        if (device == null)
		        return;

	        // The description is built from the device looked up before the clear is attempted.
	        string description = string.Format("{0} (\"{1}\")", device.DetachCondition, device.ConnectDatabase);
	        // Uses the Slot constant of PartitionConverterServerLayout, not this class's Slot.
	        if (m_DeviceManager.ClearDevice(m_Device.Id, deviceIndex, IODevice.AddinSerializerServerLayout.PartitionConverterServerLayout.Slot))
	        {
		        string message = string.Format("Cleared {0} at {1}.{2}", description, m_Device, deviceIndex);
		        SendMessage(new MsgEventArgs(message, 15));
		        s_DeviceTrace.TraceEvent(TraceEventType.Information, 0, message);
	        }
	        else
	        {
		        // On failure the message names the device object itself rather than the
		        // description built above.
		        string message = string.Format("Failed to clear \"{0}\"", device);
		        SendMessage(new WarningMsgEventArgs(message, 15));
		        s_DeviceTrace.TraceEvent(TraceEventType.Warning, 0, message);
	        }
        }
    }
}
