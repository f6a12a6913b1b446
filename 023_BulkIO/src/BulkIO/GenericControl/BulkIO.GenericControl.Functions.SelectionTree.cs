/*
 * Assigner function that takes a batch of device settings as input and applies each entry to its
 * host through the device manager. An entry either clears the device at its index or forces a
 * device of its classification there. Input rejects any argument that is not
 * DevicesSettingsValueEventArgs. Each entry is handled on its own, and its exceptions are traced,
 * so one bad entry does not stop the rest. Results go to the trace source, and clears also raise a
 * status message.
 */
namespace BulkIO.GenericControl
{
	using System;
	using System.Diagnostics;
	using System.Linq;

	using PRIRORA.AssignerLib;
	using PRIRORA.BulkIO;
	using PRIRORA.IODevice;
	using PRIRORA.IODevice.GenericControl;
	using PRIRORA.NetworkTypes;
	using PRIRORA.NetworkTypes.IODevice;
	using PRIRORA.Severity;

	/// <summary>
	/// Assigner function to set IODevice on card
	/// </summary>
	internal sealed class SelectionTree : AssignerFunction
	{
		/// <summary>
		/// Tracer for this function
		/// </summary>
		private static readonly SeverityTraceSource tracer = new SeverityTraceSource("SetDeviceAssignerFunction", SourceLevels.Information);

		public const int categoryDisposed = 0;
		
		private readonly IHostsDevices devicesHost;

		private readonly DeviceManager deviceManager;
		
        /// <summary>
        /// Initializes a new instance of the <see cref="SelectionTree"/> class.
        /// </summary>
        /// <param name="regularity">
        /// Function regularity.
        /// </param>
        /// <param name="qualifier">
        /// Function qualifier.
        /// </param>
        /// <param name="instanceId">
        /// Instance id.
        /// </param>
        /// <param name="devicesHost">
		/// The host to set IODevices on.
        /// </param>
        /// <param name="deviceManager">
        /// The IODevice manager.
        /// </param>
        public SelectionTree(
            AssignerRegularity regularity,
            int qualifier,
            int instanceId,
            IHostsDevices devicesHost,
			DeviceManager deviceManager)
			: base("SetDevice", regularity, qualifier, instanceId, DisplayAs.LongText, default(ValueEventArgs),
				   InputValidity.DevicesHost, OutputValidity.String, DisplayUnits.Unknown, LedColourType.Ok, true)
        {
			this.devicesHost = devicesHost;
			this.deviceManager = deviceManager;
		}

		#region AssignerFunction Overrides

		/// <summary>
		/// Input.
		/// </summary>
		/// <param name="valueEventArgs">
		/// The event args.
		/// </param>
		protected override void Input(ValueEventArgs valueEventArgs)
		{
			var deviceSetValueEventArgs = valueEventArgs as DevicesSettingsValueEventArgs;
			// A null argument also fails this test, so null gets an ArgumentException rather than
			// a NullReferenceException from the loop below.
			if (!(valueEventArgs is DevicesSettingsValueEventArgs))
			{
				throw new ArgumentException("Unexpected event args type", "valueEventArgs");
			}
			foreach (var settings in deviceSetValueEventArgs.DevicesSettings)
			{
				this.ApplyDeviceSettings(settings);
			}
		}

		#endregion AssignerFunction Overrides

		/// <summary>
		/// Treats a missing index as slot 0, so null gives 0 and 5 gives 5.
		/// </summary>
		private static int IndexOrDefault(int? index)
		{
			if (!index.HasValue)
			{
				return 0;
			}
			return index.Value;
		}

		private void ApplyDeviceSettings(DeviceSettings settings)
		{
			try
			{
				// Classification.None means the slot should be emptied; any other classification
				// forces that device into the slot.
				if (settings.Classification.Equals(Classification.None))
				{
					this.ClearDevice(settings.Index);
				}
				else
				{
					this.ForceDevice(settings);
				}
			}
			catch (Exception exception)
			{
				// Errors are logged and not rethrown, so the Input loop goes on to the next
				// settings entry.
				tracer.TraceEvent(TraceEventType.Error, 0, "Error setting device {0}: {1}", settings, exception);
			}
		}

		private void ForceDevice(DeviceSettings settings)
		{
			// The manager's result only chooses which trace line is written; forcing sends no
			// status message, unlike clearing.
			if (this.deviceManager.ForceDevice(settings, this.devicesHost.Id))
			{
				int index = IndexOrDefault(settings.Index);
				tracer.TraceEvent(TraceEventType.Information, 0, "Forced \"{0}\" at {1}.{2}", settings.Classification, this.devicesHost, index);
			}
			else
			{
				tracer.TraceEvent(TraceEventType.Information, 0, "Failed to force \"{0}\" at {1}.{2}", settings.Classification, this.devicesHost, IndexOrDefault(settings.Index));
			}
		}

		private void ClearDevice(int? deviceIndex)
		{
			// The checked cast throws OverflowException for an index below 0 or above 65535, for
			// example -1 or 70000. ApplyDeviceSettings catches it and logs it.
			ushort index = checked((ushort)IndexOrDefault(deviceIndex));
			DeviceDriverBase deviceAtIndex = this.devicesHost.GetDeviceAtIndex((int)index);
			// An empty slot needs no clearing, so it returns without a message or a trace entry.
			if (deviceAtIndex == null)
			{
				return;
			}
			// The description is built before the clear call so that the messages can still name
			// the device's classification and name.
			string description = string.Format("{0} (\"{1}\")", deviceAtIndex.Classification, deviceAtIndex.Name);
			if (this.deviceManager.ClearDevice(this.devicesHost.Id, index, DeviceCollection.RemovalPolicy.Normal))
			{
				string message = string.Format("Cleared {0} at {1}.{2}", description, this.devicesHost, index);
				// Success sends a medium-duration status message and an Information trace. Failure
				// sends a warning message and a Warning trace.
				this.SendMessage(new MsgEventArgs(message, StatusMessageDuration.Medium, default(Guid)));
				tracer.TraceEvent(TraceEventType.Information, 0, message);
				return;
			}
			string failureMessage = string.Format("Failed to clear \"{0}\"", deviceAtIndex);
			this.SendMessage(new WarningMsgEventArgs(failureMessage, StatusMessageDuration.Medium, default(Guid)));
			tracer.TraceEvent(TraceEventType.Warning, 0, failureMessage);
		}
	}
}
