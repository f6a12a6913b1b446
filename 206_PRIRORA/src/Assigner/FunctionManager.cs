/*
 * Two proxies that each stand in for a counterpart reached through a handle. ProxyAssignerControl
 * passes Display, Prepare and message calls to the shared Assigner service, together with its
 * subscriber's RebuildImage and its handles, and keeps the last display and prepare results it got
 * back. ProxyAssignerFunction sends input to its client's DeleteToolbox under the control handle,
 * checks sequence numbers on incoming prepare and display data, and treats itself as ready once
 * prepare data has arrived. Both classes have Expire, which sets their handles to -2 and drops
 * their references, and their ToString output still works after that.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
namespace PRIRORA.Assigner {
	internal class ProxyAssignerControl : AssignableControl {
		/// <summary>
		/// -2 marks a handle cleared by Expire, so it can't be confused with
		/// ProxyAssignerFunction.NoHandle (-1), which means no handle was assigned yet.
		/// </summary>
		public const int ExpiredHandle = -2;
		private int functionHandle;
		private int controlHandle;
		private EditorDesignerRegistryTree subscriber;
		private ValueEventArgs lastDisplayed;
		private PrepareEventArgs lastPrepared;
		public ProxyAssignerControl(string name, AssignerRegularity regularity, int regular, int index, int controlHandle, int functionHandle, EditorDesignerRegistryTree subscriber) : base(name, regularity, regular, index) {
			this.functionHandle = functionHandle;
			this.subscriber = subscriber;
			this.controlHandle = controlHandle;
		}
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("ProxyAssignerControl", true);
		public int ControlHandle {
			get {
				return controlHandle;
			}
		}
		public int FunctionHandle {
			get {
				return functionHandle;
			}
		}
		public void Expire() {
			functionHandle = ExpiredHandle;
			controlHandle = ExpiredHandle;
			subscriber = null;
			lastDisplayed = null;
			lastPrepared = null;
		}
		public override void Display(ValueEventArgs e) {
			// The call is only passed on while the inherited NavigateSelection is true; otherwise
			// an error is traced and lastDisplayed keeps its old value.
			if (NavigateSelection) {
				// e is passed by ref, so the service may replace it, and the stored lastDisplayed
				// is whatever comes back.
				PRIRORA.AssignerLib.Assigner.TheAssigner.Service.DeployClient(subscriber.RebuildImage, functionHandle, ref e);
				lastDisplayed = e;
				return;
			}
			trace.TraceEvent(TraceEventType.Error, 0, "Display: No function assigned!");
		}
		/// <summary>
		/// Returns true until both a Display and a Prepare have been passed on, and again after
		/// Expire nulls both results.
		/// </summary>
		internal bool IsIncomplete() {
			return lastDisplayed == null || lastPrepared == null;
		}
		/// <summary>
		/// Unlike the other forwarding methods, this one does nothing silently when
		/// NavigateSelection is false.
		/// </summary>
		public override void DisplayMessage(MsgEventArgs m) {
			if (NavigateSelection) {
				PRIRORA.AssignerLib.Assigner.TheAssigner.Service.TestClient(subscriber.RebuildImage, functionHandle, m);
			}
		}
		public override void AllDisplayMessage(MsgEventArgs m) {
			if (NavigateSelection) {
				PRIRORA.AssignerLib.Assigner.TheAssigner.Service.IncreaseStore(subscriber.RebuildImage, functionHandle, m);
				return;
			}
			trace.TraceEvent(TraceEventType.Error, 0, "AllDisplayMessage: No function assigned!");
		}
		public override void Prepare(PrepareEventArgs e) {
			if (NavigateSelection) {
				// Prepare is the only call that passes the control handle as well as the function
				// handle.
				PRIRORA.AssignerLib.Assigner.TheAssigner.Service.RebuildStub(subscriber.RebuildImage, functionHandle, controlHandle, ref e);
				lastPrepared = e;
				return;
			}
			trace.TraceEvent(TraceEventType.Error, 0, "Prepare: No function assigned!");
		}
		public override void Show(string preamble) {
			base.Show(preamble);
			Console.WriteLine("{0}Function handle: {1}", preamble, functionHandle);
			Console.WriteLine("{0}Control handle: {1}", preamble, controlHandle);
			if (lastPrepared == null) {
				Console.WriteLine("{0}Last returned prepare is NULL.", preamble);
			} else {
				Console.WriteLine("{0}Last returned prepare data:", preamble);
				Console.WriteLine("{0}  {1}", preamble, lastPrepared);
			}
			if (lastDisplayed == null) {
				Console.WriteLine("{0}Last returned display is NULL.", preamble);
			} else {
				Console.WriteLine("{0}Last returned display data:", preamble);
				Console.WriteLine("{0}  {1}", preamble, lastDisplayed);
			}
			Console.WriteLine("{0}Subscriber: {1}", preamble, subscriber);
		}
		public override string ToString() {
			// A null subscriber, as left by Expire, is printed as text instead of being
			// dereferenced.
			string instance = subscriber != null ? subscriber.RebuildImage.ProcessNetwork.ToString(CultureInfo.InvariantCulture) : "Null subscriber!";
			return string.Concat(base.ToString(), " Instance: ", instance, " FunHan: ", functionHandle, " ConHan: ", controlHandle);
		}
	}
	internal class ProxyAssignerFunction : AssignableFunction {
		public const int NoHandle = -1;
		public const int ExpiredHandle = -2;
		private IconSerializerRegistryTree client;
		private int functionHandle;
		private bool markedForRemoval;
		/// <summary>
		/// Starts at NoHandle, so SendInput and SetPrepareData hold back until a valid control
		/// handle is set.
		/// </summary>
		private int controlHandle = NoHandle;
		public ProxyAssignerFunction(FunctionId id, int functionHandle, IconSerializerRegistryTree client) : base(id, null) {
			this.client = client;
			this.functionHandle = functionHandle;
		}
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("ProxyAssignerFunction", true);
		public void MarkForRemoval() {
			markedForRemoval = true;
		}
		public bool IsMarkedForRemoval() {
			return markedForRemoval;
		}
		public void Expire() {
			controlHandle = ExpiredHandle;
			functionHandle = ExpiredHandle;
			client = null;
		}
		/// <summary>
		/// Both handles are compared and each mismatch is traced separately; the result is true
		/// only when both match.
		/// </summary>
		public bool CheckHadTheseFunctionAndControlHandles(int expectedFunctionHandle, int expectedControlHandle) {
			bool same = true;
			if (functionHandle != expectedFunctionHandle) {
				trace.TraceEvent(TraceEventType.Error, 0, "CheckHadTheseFunctionAndControlHandles: Function handle different. Had {0} not {1}", functionHandle, expectedFunctionHandle);
				same = false;
			}
			if (controlHandle != expectedControlHandle) {
				trace.TraceEvent(TraceEventType.Error, 0, "CheckHadTheseFunctionAndControlHandles: Control handle different. Had {0} not {1}", controlHandle, expectedControlHandle);
				same = false;
			}
			return same;
		}
		internal int FunctionHandle {
			get {
				return functionHandle;
			}
		}
		internal int ControlHandle {
			get {
				return controlHandle;
			}
			set {
				// Only values of 101 or more, or NoHandle, are accepted. For example, setting 50
				// traces an error and keeps the old value, and so does ExpiredHandle. Replacing
				// 120 with 150 traces an unexpected change but still stores 150, and setting 120
				// again is silent.
				if (value >= 101 || value == NoHandle) {
					if (controlHandle != NoHandle && value != controlHandle) {
						trace.TraceEvent(TraceEventType.Error, 0, "Unexpected change of control handle to {0} for {1}", value, this);
					}
					controlHandle = value;
					return;
				}
				trace.TraceEvent(TraceEventType.Error, 0, "Attempt to set control handle to an invalid value {0} for control {1}", value, this);
			}
		}
		/// <summary>
		/// Resets to NoHandle directly, without the setter's change trace.
		/// </summary>
		internal void ClearControlHandle() {
			controlHandle = NoHandle;
		}
		internal void SetFunctionHandle(int handle) {
			functionHandle = handle;
		}
		public override void Show(string preamble) {
			base.Show(preamble);
			Console.WriteLine("{0}Function handle: {1}", preamble, functionHandle);
			Console.WriteLine("{0}Control handle: {1}", preamble, controlHandle);
			if (client == null) {
				Console.WriteLine("{0}Client is NULL!", preamble);
				return;
			}
			Console.WriteLine("{0}Client: {1}", preamble, client);
		}
		private void SendInput(ValueEventArgs value) {
			try {
				// Input is only sent once a control handle is known; without one a warning is
				// traced and the value is dropped.
				if (controlHandle != NoHandle) {
					client.DeleteToolbox.SendProxyInputBatch(controlHandle, value);
					return;
				}
				trace.TraceEvent(TraceEventType.Warning, 0, "Can't input for function [{0}]", this);
			} catch (Exception) {
				trace.TraceEvent(TraceEventType.Error, 0, "ProxyAssignerFunction cannot send!");
			}
		}
		protected internal override void Input(ValueEventArgs e) {
			SendInput(e);
		}
		public override string ToString() {
			System.Text.StringBuilder a = new System.Text.StringBuilder(base.ToString());
			a.Append(" ");
			a.Append(client != null ? client.DeleteToolbox.ServerLocationFromClient.ToString() : "Expired");
			a.Append(" CH:").Append(controlHandle).Append(" FH:").Append(functionHandle);
			a.Append(" PrD:").Append(PrepareData == null ? "N" : "Y");
			a.Append(" LDV:").Append(LastDisplayedValue == null ? "N" : "Y");
			return a.ToString();
		}
		public void SetPrepareData(PrepareEventArgs prepareData, bool checkSequence = true) {
			// The sequence check can be skipped by passing false, but PrepareData is stored either
			// way.
			if (checkSequence) {
				client.DeleteToolbox.CheckSequence(prepareData.SequenceNo);
			}
			PrepareData = prepareData;
			// Without a control handle, the data is kept but the controls are not prepared. Once
			// prepared, they are told not to call Display.
			if (controlHandle == NoHandle) {
				trace.TraceEvent(TraceEventType.Error, 0, "Got prepare data but no control handle for {0}", this);
				return;
			}
			PrepareAllControls(PrepareDisplayAction.DontCallDisplay);
		}
		protected override bool FunctionReady() {
			return PrepareData != null;
		}
		public override void SendToDisplays(ValueEventArgs e) {
			// The sequence number is checked before the prepared test, so an unprepared display
			// still goes through the check before it is dropped.
			client.DeleteToolbox.CheckSequence(e.SequenceNo);
			if (PrepareData == null) {
				trace.TraceEvent(TraceEventType.Error, 0, "Call to display but never prepared for {0}", this);
				return;
			}
			base.SendToDisplays(e);
		}
		public void CheckSequence(AssignerArgs args) {
			client.DeleteToolbox.CheckSequence(args.SequenceNo);
		}
		public bool NeedsPrepare() {
			return PrepareData == null;
		}
		internal override void ReduceFileAndTestStream() {
			// Calls ExitIcon on the client only when the inherited counter is exactly 1.
			if (DeletePackageAndTestStream == 1) {
				client.ExitIcon(this);
			}
		}
		internal override void FreeAddinAndTestStream() {
			// Calls CloseNetwork on the client only when the inherited counter is exactly 0.
			if (DeletePackageAndTestStream == 0) {
				client.CloseNetwork(this);
			}
		}
	}
}
