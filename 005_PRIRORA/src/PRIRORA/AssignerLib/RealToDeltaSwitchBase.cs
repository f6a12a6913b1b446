using System;

using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AssignerLib {
	/// <summary>
	/// Takes a real-keyed control and applies a function's value to it (or the generic to switch if possible)
	/// A button press increases/decreases the applied value by a certain amount (or tells the assigner to The switch on)
	/// The intended use is for increment/decrement of times/numbers/ratios/positions/gains/etc
	/// </summary>
	public abstract class RealToDeltaSwitchBase {
		/// <param name="realFunctionId">The assigner function Id to take data from</param>
		/// <param name="switchFunctionName">The name of the assigner function that visualised the control</param>
		/// <param name="switchFunctionLegends">The legends for the switch (leave null for pass-through legends)</param>
		protected RealToDeltaSwitchBase(FunctionId realFunctionId, string switchFunctionName, string[] switchFunctionLegends = null)
		{
			// Legends are passed through from the source only when the caller gives none. The
			// default keywords below are still added as the function's own legends.
			PassLegendsThrough = switchFunctionLegends == null;
			string controlName = switchFunctionName + "RealToDeltaSwitchControl";           // relationship between the function name and the control's name is arbitrary, can follow whatever scheme you wish
			// The control takes the source's regularity, regular and index, so it lines up with
			// the switch function created below.
			inputControl = new RealControl(controlName, realFunctionId.Regularity, realFunctionId.Regular, realFunctionId.Index, this);

			// create the assigner's switch function
			if (switchFunctionLegends == null)
				switchFunctionLegends = keywords;

			// The switch function must exist before AssignById. RealControl.Prepare reads
			// parent.switchFunction, and data can arrive as soon as the assignment is made.
			switchFunction = new DeltaSwitchFunction(switchFunctionName, realFunctionId.Regularity, realFunctionId.Regular, realFunctionId.Index, switchFunctionLegends, this);
			// This comes last because callbacks may run during or right after this call and use
			// fields set above.
			Assigner.TheAssigner.AssignById(inputControl, realFunctionId);  // this attaches the control up to the source - the inputControl should start receiving data after this call
		}

		protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource("RealToDeltaSwitchBase");

		// legends for the assigner function
		private static readonly string[] keywords = { "RtoD" };

		private readonly RealControl inputControl;   // the control attached to the source function

		/// <summary>
		/// The AssignerFunction's that this control has created in the Assigner.
		/// </summary>
		public AssignerFunction SwitchFunction { get { return switchFunction; } }
		private DeltaSwitchFunction switchFunction;  // the function that inputControl translates to

		/// <summary>
		/// If true (default) the legends will be pass through automatically
		/// </summary>
		protected bool PassLegendsThrough { get; private set; }

		/// <summary>
		/// Called by RealControl when new prepare data comes in.
		/// This figures out if we can do the addition/subtraction that will change the control's value
		/// </summary>
		private void PrepareDataReceived() {
			// The subclass stores its state first, so the validity check below sees the new
			// prepare data.
			ApplyControlPrepareData(inputControl.LatestPrepareEventArgs);
			UpdateInputValidity();
		}

		/// <summary>
		/// Called by RealControl when new value data comes in.
		/// </summary>
		private void DisplayDataReceived()
		{
			// Validity is not updated here. A subclass that depends on the value must call
			// UpdateInputValidity itself.
			ApplyControlDisplayData(inputControl.LatestValueEventArgs);
		}

		/// <summary>
		/// Pull out and save the needed information from prepare args
		/// </summary>
		protected virtual void ApplyControlPrepareData(PrepareEventArgs e) {
		}

		/// <summary>
		/// Pull out and save the needed information from value args
		/// </summary>
		protected virtual void ApplyControlDisplayData(ValueEventArgs e)
		{
		}

		/// <summary>
		/// Figures out what the switch's input validity should be
		/// </summary>
		protected void UpdateInputValidity() {
			// Any validity change also turns the switch LED off; see
			// DeltaSwitchFunction.SetInputValidity.
			switchFunction.SetInputValidity(SwitchInputShouldBeValid() ? InputValidity.InputValid : InputValidity.InputInvalid, true);
		}

		/// <summary>
		/// Will increasing / decreasing our delta keep the output value within the limits?
		/// </summary>
		protected virtual bool SwitchInputShouldBeValid() {
			// The latest prepare is read from the control, not from state saved by a subclass.
			RealPrepareEventArgs prepare = inputControl.LatestPrepareEventArgs as RealPrepareEventArgs;
			if (prepare == null)
				return false;

			return prepare.InputValid == InputValidity.InputValid;
		}

		/// <summary>
		/// Work out what the value our switch should update the target control with, and send it via the inputControl
		/// </summary>
		/// <param name="surfaceId">the "action" for this switch action event</param>
		private void SendSwitchAction(short surfaceId) {
			ValueEventArgs actionValue = GetSwitchActionValue(surfaceId);
			// A null action value means nothing can be computed yet, so no event is sent.
			if (actionValue != null)
				inputControl.Send(actionValue);
		}

		/// <param name="surfaceId">the "action" for this switch action event</param>
		/// <returns>the ValueEvent to pass to the input control</returns>
		protected abstract ValueEventArgs GetSwitchActionValue(short surfaceId);

		/// <summary>
		/// This control listens for RealValueEventArgs and feeds them to the parent so that the function can work out what it needs to send to its attached controls
		/// </summary>
		protected class RealControl : AssignerControl {
			private readonly RealToDeltaSwitchBase parent;
			private ValueEventArgs latestValueEventArgs = null; // save this for limit checks
			private PrepareEventArgs latestPrepareEventArgs = null;

			public RealControl(string controlName, AssignerRegularity controlRegularity, int controlRegular, int controlIndex, RealToDeltaSwitchBase adaptor) : base(controlName, controlRegularity, controlRegular, controlIndex)
			{
				parent = adaptor;
			}

			public ValueEventArgs LatestValueEventArgs {
				get { return latestValueEventArgs; }
				private set { latestValueEventArgs = value; }
			}

			public PrepareEventArgs LatestPrepareEventArgs {
				get { return latestPrepareEventArgs; }
				private set { latestPrepareEventArgs = value; }
			}

			public override void Display(ValueEventArgs e) {
				LatestValueEventArgs = e;    // save this for limit checks

				parent.DisplayDataReceived();
			}

			public override void Prepare(PrepareEventArgs e) {
				// Prepare data is forwarded to the switch function before it is stored. The parent
				// then sees the new args in LatestPrepareEventArgs when PrepareDataReceived runs.
				HelperFunctions.PassOnPrepareData(e, parent.switchFunction, parent.PassLegendsThrough, true, true, false);
				LatestPrepareEventArgs = e; // save this for limit checks

				parent.PrepareDataReceived();
			}
		}

		/// <summary>
		/// This function passes on events to the parent, which works out when displays should be turned on/off and what to send to input controls
		/// </summary>
		protected class DeltaSwitchFunction : AssignerFunction {
			private readonly RealToDeltaSwitchBase parent;

			public DeltaSwitchFunction(string functionToCreateName, AssignerRegularity functionToCreateRegularity, int functionToCreateRegular, int functionToCreateIndex, string[] legends, RealToDeltaSwitchBase adaptor) :
				base(functionToCreateName, functionToCreateRegularity, functionToCreateRegular, functionToCreateIndex, DisplayAs.DisplayAsSwitch, null, InputValidity.InputInvalid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true) {
				parent = adaptor;
				AddLegends(legends);
			}

			protected internal override void Input(ValueEventArgs e) {
				SwitchValueEventArgs switchValue = e as SwitchValueEventArgs;
				if (switchValue == null) {
					s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "RealToDeltaSwitch.DeltaSwitchFunction received invalid input {0}", e);
					return;
				}

				SwitchEventType switchType = switchValue.SwitchValue;

				// SwitchOn lights the LED and SwitchOff clears it. The LED only mirrors the press
				// and not the value.
				if (switchType == SwitchEventType.Press)
					SendToDisplays(LedValueEventArgs.On);
				else if (switchType == SwitchEventType.Release)
					SendToDisplays(LedValueEventArgs.Off);

				// other switch types leave the led alone, but Switch still triggers the action below
				if (switchType == SwitchEventType.Press || switchType == SwitchEventType.On) {
					// Only SwitchOn and Switch send the step. SwitchOff and other types never
					// change the value.
					parent.SendSwitchAction(switchValue.SurfaceId);
				}
			}

			public override bool SetInputValidity(InputValidity validity, bool prepareAgain = true) {
				// The LED is cleared before validity changes, so a press in progress is not shown
				// as active after the input is disabled.
				if (validity != InputValid)
					SendToDisplays(LedValueEventArgs.Off);
				return base.SetInputValidity(validity, prepareAgain);
			}
		}
	}
}
