using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.OscControl;
using PRIRORA.Severity;
using PRIRORA.PriroraRugOsc.Core;


namespace AudioServer
{
	/// <summary>
	/// GenericFunction for Spacemap path name.
	/// </summary>
	class SolutionLayout : TextGenericFunction, ISendsAndReceivesOscMessages
	{
		/// <summary>
		/// Set this variable to true to avoid sending an OSC message back to the handler that just sent us a new value at /layout (otherwise we would end up with a feedback loop).
		/// </summary>
		private bool receivingFromOsc = false;

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("OscPathTextFunction");

		/// <summary>
		/// Initial (empty) text value.
		/// </summary>
		private static readonly TextValueEventArgs emptyText = new TextValueEventArgs(string.Empty);

		/// <summary>
		/// Type of OSC parameter being sent and received (path name or layout).
		/// </summary>
		private DeviceParameterId deviceParameterId;

		/// <summary>
		/// Shared target OSC device to send/receive messages to/from.
		/// </summary>
		private readonly ComponentInvoker oscTarget;
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="functionId">Function ID/name.</param>
		/// <param name="keywords">Possible keywords.</param>
		/// <param name="target">Target OSC device to send messages to.</param>
		public SolutionLayout(FunctionId functionId, string[] keywords, ComponentInvoker target) : base(emptyText, false)
		{
			oscTarget = target;

			// Snapshot storage is bound to the target's AutoSection, so stored snapshots follow
			// the shared OSC target, not this function.
			SetFunctions(new TextGenericAssignerFunction(functionId, keywords, this), new SnapshotStorageGenericStorage(this, target.AutoSection), new NoGenericGrouping(this));
		}

		/// <summary>
		/// Type of OSC parameter being sent and received (path name or layout).
		/// </summary>
		public DeviceParameterId DeviceParameterId
		{
			get => deviceParameterId;
			set => deviceParameterId = value;
		}

		/// <summary>
		/// Notifies that a new value has been received from OSC.
		/// </summary>
		internal event EventHandler handlerLength;

		/// <summary>
		/// Method called to update hardware, if appropriate.
		/// </summary>
		protected override void UpdateHardware()
		{
			// Values arriving from OSC are not echoed back to the device that sent them. The
			// AddPartition flag on the target forces the send anyway, even while a received value
			// is being applied.
			if (!receivingFromOsc || oscTarget.AddPartition)
			{
				SendValue(DeviceParameterId, CurrentTextValue.TxtValue);
			}
		}

		/// <summary>
		/// Sends a new value to Spacemap.
		/// </summary>
		/// <param name="parameterId">OSC Parameter ID the value should be sent to.</param>
		/// <param name="argument">Value to be sent.</param>
		public void SendValue(DeviceParameterId parameterId, object argument)
		{
			oscTarget.TestDockingPane(parameterId, argument);
		}

		/// <summary>
		/// Resend the current value required, probably because the hardware device being connected to has changed.
		/// </summary>
		void ISendsAndReceivesOscMessages.ReSendCurrentValue()
		{
			// The full refresh path is used here so that a changed device receives the current
			// text.
			RefreshHardware();
		}

		private void HandleReceivedText(string text)
		{
			trace.TraceEvent(TraceEventType.Verbose, 0, "HandleOscMessage: {0}", text.ToString());

			// The flag stays set only for the duration of SetValue. That is what lets
			// UpdateHardware, if it runs inside SetValue, tell an OSC-originated change from a
			// local one.
			receivingFromOsc = true;

			SetValue(new TextValueEventArgs(text));

			// If SetValue throws, this line is never reached and the flag stays true. Later local
			// edits would then only be sent when AddPartition is set.
			receivingFromOsc = false;

			// Raise our event notifying of a new path having been received from OSC.
			handlerLength?.Invoke(this, EventArgs.Empty);
		}

		public void HandleOscMessage(OscMessage argument)
		{
			// Messages with no arguments, or whose first argument is not a string, are ignored
			// without any trace.
			if (argument.Count > 0 && argument[0] is string text)
			{
				HandleReceivedText(text);
			}
		}
	}
}
