/*
 * Receives device settings from the assigner and, for each entry, either clears the device at the
 * given index on one device host or forces the described device onto that host through the device
 * manager. Input accepts only DevicesSettingsValueEventArgs and handles the entries in order. An
 * exception from one entry is traced as an error and does not stop the later entries. Clearing
 * reports its outcome both as an assigner message and to the trace, while forcing reports only to
 * the trace.
 */
using System;
using System.Diagnostics;
using IODevice = PRIRORA.IODevice;
using PRIRORA.AssignerLib;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace BulkIO.GenericControl {
	/// <summary>
	/// Assigner function that forces or clears devices on a device host.
	/// </summary>
	internal sealed class SetDeviceAssignerFunction : AssignerFunction {
		#region Constants

		/// <summary>
		/// DevicesHost index of device name state in device assigner functions.
		/// </summary>
		public const int DeviceNameIndex = 0;

		#endregion

		#region Fields

		/// <summary>
		/// Host whose Id and index lookup are used by every force and clear request from this
		/// function.
		/// </summary>
		private readonly IODevice.IHostsDevices _hostedDevices;
		private readonly DeviceManager _deviceManager;

		#endregion

		#region Constructors

		/// <summary>
		/// Create a device change assigner function for the devices on a host.
		/// </summary>
		public SetDeviceAssignerFunction(AssignerRegularity regularity, int index, int range, IODevice.IHostsDevices hostedDevices,
			DeviceManager deviceManager)
			: base("SetDevice", regularity, index, range, DisplayAs.Text) {

			_hostedDevices = hostedDevices;
			_deviceManager = deviceManager;
		}
		#endregion

		//---------------------------------------------------------------------------------------------------------
		#region Private Static Data
		private static readonly SeverityTraceSource _trace = new SeverityTraceSource("SetDeviceAssignerFunction", SourceLevels.Information);


		/// <summary>
		/// Maps a missing index to 0, so a null index refers to the host's first slot; any other
		/// value is returned unchanged.
		/// </summary>
		private static int ValidateIndex(int? index) {
			if (index == null) {
				return 0;
			}
			return index.Value;
		}
		#endregion
		//---------------------------------------------------------------------------------------------------------

		#region Protected Methods

		protected override void Input(ValueEventArgs valueEventArgs) {
			// For any other event args type the cast yields null, but the check below throws
			// ArgumentException before dsets is used.
			DevicesSettingsValueEventArgs dsets = valueEventArgs as DevicesSettingsValueEventArgs;
			if ((valueEventArgs is DevicesSettingsValueEventArgs) == false) {
				throw new ArgumentException("Unexpected event args type", "valueEventArgs");
			}

			foreach (var settings in dsets.DevicesSettings) {
				SetDevice(settings);
			}
		}


		private void SetDevice(DeviceSettings deviceSettings) {
			try {
				// A classification of None means the entry asks to remove the device at its index
				// rather than force a new one.
				if (deviceSettings.Classification.Equals(Classification.None)) {
					ClearDevice(deviceSettings.Index);
				} else {
					ForceDevice(deviceSettings);
				}
			} catch (Exception e) {
				_trace.TraceEvent(TraceEventType.Error, 0, "Error setting device {0}: {1}", deviceSettings, e);
			}
		}

		private void ForceDevice(DeviceSettings deviceSettings) {
			if (_deviceManager.ForceDevice(deviceSettings, _hostedDevices.Id)) {
				int index = ValidateIndex(deviceSettings.Index);
				_trace.TraceEvent(TraceEventType.Information, 0, @"Forced ""{0}"" at {1}.{2}",
					deviceSettings.Classification, _hostedDevices, index);
			} else {
				// The failure message shows the requested device index.
				_trace.TraceEvent(TraceEventType.Information, 0, @"Failed to force ""{0}"" at {1}.{2}",
					deviceSettings.Classification, _hostedDevices, ValidateIndex(deviceSettings.Index));
			}
		}

		private void ClearDevice(int? index) {
			ushort validatedIndex = (ushort)ValidateIndex(index);
			IODevice.DeviceDriverBase dev = _hostedDevices.GetDeviceAtIndex(validatedIndex);
			// With no device at that index there is nothing to clear, so the method returns
			// without sending a message or tracing.
			if (dev == null) {
				return;
			}
			// The description is built before clearing so that the success message can still name
			// the removed device.
			string descStr = String.Format(@"{0} (""{1}"")", dev.Classification, dev.Name);

			string msg;
			// The manager's result chooses between a long status message and a long warning
			// message; the same text also goes to the trace at the matching level.
			if (_deviceManager.ClearDevice(_hostedDevices.Id, validatedIndex, IODevice.DeviceCollection.RemovalPolicy.ByLastAdded)) {
				msg = String.Format("Cleared {0} at {1}.{2}", descStr, _hostedDevices, validatedIndex);

				base.SendMessage(new MsgEventArgs(msg, MsgAssignerArgs.StatusMessageDuration.Long, Guid.Empty));
				_trace.TraceEvent(TraceEventType.Information, 0, msg);
			} else {
				msg = String.Format(@"Failed to clear ""{0}""", dev);
				base.SendMessage(new WarningMsgEventArgs(msg, MsgAssignerArgs.StatusMessageDuration.Long, Guid.Empty));
				_trace.TraceEvent(TraceEventType.Warning, 0, msg);
			}
		}
		#endregion
	}
}
