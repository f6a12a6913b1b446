/*
 * Receives device settings and, for each one, either clears the device at the given index on the
 * host or forces the described device there, using the shared device manager. Input checks the
 * event type and then passes each setting to ApplyDeviceSettings, which picks the clear or force
 * path by classification. A missing index counts as slot 0 throughout. Each outcome is traced, and
 * clears also send a message, so one failing setting is logged without stopping the rest.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.FunctionChoices;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace PRIRORA.BulkIO.GenericControl
{
    /// <summary>
    /// Registered with the base under the function name "SetDevice" and given fixed display,
    /// validation, unit and LED options.
    /// </summary>
    internal sealed class IconInfo : AssignerFunction
    {
        public const int activeWindowAndcurrentKeywords = 0;
		/// <summary>
		/// The host whose devices are changed; its Id and indexes are passed to the device manager.
		/// </summary>
		private readonly IHostsDevices devicesHost;
        private readonly DeviceManager deviceManager;

        public IconInfo
            (AssignerRegularity regularity, int section, int index, IHostsDevices devicesHost,
                DeviceManager deviceManager)
            : base
                ("SetDevice", regularity, section, index, DisplayAs.SingleLetterNumeric, null,
                    InputValidity.SetDeviceIndex, OutputValidity.SingleLetterNumeric, DisplayUnits.LettersStyle,
                    LedColourType.NotChangeable, true)
        {
			this.devicesHost = devicesHost;
            this.deviceManager = deviceManager;
        }

        /// <summary>
        /// A single trace source shared by every instance.
        /// </summary>
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("SetDeviceAssignerFunction", SourceLevels.Information);

        /// <summary>
        /// Turns a missing index into slot 0, so null gives 0 and 5 gives 5.
        /// </summary>
        private static int IndexOrZero(int? index)
        {
            if (index == null)
            {
                return 0;
            }

            return index.Value;
        }

        protected override void Input(ValueEventArgs valueEventArgs)
        {
            // Only DevicesSettingsValueEventArgs is accepted; any other type throws before any
            // setting is applied.
            if (!(valueEventArgs is DevicesSettingsValueEventArgs qValueEventArgs))
            {
                throw new ArgumentException("Unexpected event args type", nameof(valueEventArgs));
            }

            // Settings are applied in their given order, each on its own, so a failure in one does
            // not skip the later ones.
            foreach (DeviceSettings deviceSettings in qValueEventArgs.DevicesSettings)
            {
                this.ApplyDeviceSettings(deviceSettings);
            }
        }

        private void ApplyDeviceSettings(DeviceSettings settings)
        {
            // Any exception from either path is traced as an error and swallowed here, which lets
            // the loop in Input continue.
            try
            {
                // A classification of None means the slot should be emptied rather than filled.
                if (settings.Classification.Equals(PRIRORA.NetworkTypes.IODevice.Classification.None))
                {
                    this.ClearDeviceAt(settings.Index);
                }
                else
                {
                    this.ForceDevice(settings);
                }
            }
            catch (Exception exception)
            {
                IconInfo.trace.TraceEvent(TraceEventType.Error, 0, "Error setting device {0}: {1}", settings,
                    exception);
            }
        }

        private void ForceDevice(DeviceSettings settings)
        {
			// The manager reports success as a bool; on success the trace names the host and the
			// slot as host.index.
			if (this.deviceManager.ForceDevice(settings, this.devicesHost.Id))
			{
                int index = IconInfo.IndexOrZero(settings.Index);
                IconInfo.trace.TraceEvent(TraceEventType.Information, 0, "Forced \"{0}\" at {1}.{2}",
                    settings.Classification, this.devicesHost, index);
                return;
            }

            // The failure text shows the requested slot.
            IconInfo.trace.TraceEvent(TraceEventType.Information, 0, "Failed to force \"{0}\" at {1}.{2}",
                settings.Classification, this.devicesHost, IconInfo.IndexOrZero(settings.Index));
		}

        private void ClearDeviceAt(int? index)
        {
            // The index must fit in 0 to 65535 for the ushort cast to keep its value.
            ushort deviceIndex = (ushort) IconInfo.IndexOrZero(index);
            DeviceDriverBase device = this.devicesHost.GetDeviceAtIndex(deviceIndex);
            // An empty slot has nothing to clear, so no message or trace is produced.
            if (device == null)
            {
                return;
            }

            // The description is built from the device found before the clear call.
            string description = string.Format("{0} (\"{1}\")", device.Classification, device.Name);
            string message;
            // The device memory is preserved on removal; true means the clear succeeded.
            if (this.deviceManager.ClearDevice
                (this.devicesHost.Id, deviceIndex, DeviceCollection.RemovalPolicy.PreserveDeviceMemory))
            {
				message = string.Format("Cleared {0} at {1}.{2}", description, this.devicesHost, deviceIndex);
                // The same text goes to the message channel and the trace, at information level on
                // success.
                base.SendMessage(new MsgEventArgs(message));
                IconInfo.trace.TraceEvent(TraceEventType.Information, 0, message);
                return;
            }

            // On failure the text is sent as a warning message and traced as a warning.
            message = string.Format("Failed to clear \"{0}\"", device);
            base.SendMessage(new WarningMsgEventArgs(message));
            IconInfo.trace.TraceEvent(TraceEventType.Warning, 0, message);
        }
    }
} // namespace PRIRORA.BulkIO.GenericControl
