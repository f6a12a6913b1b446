using System;
using System.Linq;               // added for SortedDictionary.LastOrDefault() in linq
using System.Collections.Generic;

using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AssignerLib {
	/// <summary>
	/// Turns a Led or Switch function into a representation of an Real value
	/// (eg a Switch into a Par-Gain)
	/// </summary>
	public class RealToLed {
		/// <summary>
		/// The AssignerFunction's that this control has created in the Assigner.
		/// </summary>
		public AssignerFunction LedFunction { get { return ledFunction; } }

		/// <summary>
		/// Constructor using FunctionId structs
		/// </summary>
		/// <param name="realFunctionId">The assigner function Id to take data from</param>
		/// <param name="ledFunctionName">The name of the assigner function that visualised the control</param>
		/// <param name="ledFunctionLegends">The legends for the led</param>
		/// <param name="ledStates">All the led values we might need to change. (key is the realValue that the ledValue represents)</param>
		/// <param name="defaultLedState">The led state used when no entry of ledStates applies</param>
		public RealToLed(FunctionId realFunctionId, string ledFunctionName, string[] ledFunctionLegends, SortedDictionary<double, LedValueEventArgs> ledStates, LedValueEventArgs defaultLedState) {
			// All fields used by the callbacks are set before AssignById, because the control may
			// receive data during that call.
			var assigner = Assigner.TheAssigner;
			this.ledStates = ledStates;
			this.defaultLedState = defaultLedState;
			string controlName = ledFunctionName + "RealToLedControl";			// relationship between the function name and the control's name is arbitrary, can follow whatever scheme you wish
			realControl = new RealControl(controlName, realFunctionId.Regularity, realFunctionId.Regular, realFunctionId.Index, this);

			// create the assigner's led function
			ledFunction = new RealLedFunction(ledFunctionName, realFunctionId.Regularity, realFunctionId.Regular, realFunctionId.Index, ledFunctionLegends, this);
			// Assignment comes last, since RealControl.Prepare and Display use parent.ledFunction
			// and parent.ledStates.
			assigner.AssignById(realControl, realFunctionId);     // this attaches the control up to the source - the RealControl should start receiving data after this call
		}

		/// <summary>
		/// Constructor using the source function's name, regularity, regular and index
		/// </summary>
		/// <param name="realFunctionName">The name of the assigner function to take data from</param>
		/// <param name="realFunctionRegularity">The assigner function regularity to take data from</param>
		/// <param name="realFunctionRegular">The assigner function regular to take data from</param>
		/// <param name="realFunctionIndex">The assigner function index to take data from</param>
		/// <param name="ledFunctionName">The name of the assigner function that visualised the control</param>
		/// <param name="ledFunctionLegends">The legends for the led</param>
		/// <param name="ledStates">All the led values we might need to change. (key is the realValue that the ledValue represents)</param>
		/// <param name="defaultLedState">The led state used when no entry of ledStates applies</param>
		public RealToLed(string realFunctionName, AssignerRegularity realFunctionRegularity, int realFunctionRegular, int realFunctionIndex, string ledFunctionName, string[] ledFunctionLegends, SortedDictionary<double, LedValueEventArgs> ledStates, LedValueEventArgs defaultLedState) :
			this(new FunctionId(realFunctionName, realFunctionRegularity, realFunctionRegular, realFunctionIndex), ledFunctionName, ledFunctionLegends, ledStates, defaultLedState) {
		}
	
		protected class RealControl : AssignerControl {
			private readonly RealToLed parent;

			public RealControl(string controlName, AssignerRegularity controlRegularity, int controlRegular, int controlIndex, RealToLed adaptor) : base(controlName, controlRegularity, controlRegular, controlIndex) {
				parent = adaptor;
			}
			public override void Display(ValueEventArgs e) {
				RealValueEventArgs realValue = e as RealValueEventArgs;
				if (realValue == null) {
					// A value of any other type is logged and ignored, so the LED keeps its
					// previous state.
					s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "RealToLed.Control Display() called but ValueEventArgs ({0}) isn't RealValueEventArgs", e.GetType());
					return;
				}
				parent.RealValueChanged(realValue.RealValue);
			}
			public override void Prepare(PrepareEventArgs e) {
				// Legends are never passed through here; the flags control what else is forwarded
				// to the LED function.
				HelperFunctions.PassOnPrepareData(e, parent.ledFunction, false, true, true, true);
			}
			public void SetRealValue(double newValue) {
				// This sends the value back to the source with no surface id.
				Send(new RealValueEventArgs(newValue));
			}
		}

		protected class RealLedFunction : AssignerFunction {
			public const int ShortLegendLength = 4; //number of characters at which home legends should be displayed

			private readonly RealToLed parent;

			public RealLedFunction(string functionToCreateName, AssignerRegularity functionToCreateRegularity, int functionToCreateRegular, int functionToCreateIndex, string[] legends, RealToLed adaptor) :
				base(functionToCreateName, functionToCreateRegularity, functionToCreateRegular, functionToCreateIndex, DisplayAs.DisplayAsSwitch, null, InputValidity.InputInvalid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true) {
				parent = adaptor;
				AddLegends(legends);
			}

			// event handlers (the function)
			protected internal override void Input(ValueEventArgs e) {}   // ignore input

			public void SetLedState(LedValueEventArgs newLedState) {
				SendToDisplays(newLedState);
			}
		}

		/// <summary>
		/// Keys are thresholds in ascending order, because the dictionary is sorted. Each state
		/// applies from its key up to the next key.
		/// </summary>
		SortedDictionary<double, LedValueEventArgs> ledStates;		// our LED Switch states
		LedValueEventArgs defaultLedState;							// used when no led state applies to the real value
		
		static readonly SeverityTraceSource s_trace = new SeverityTraceSource("RealToLed");

		/// <summary>
		/// The real value has changed, let our led react
		/// </summary>
		/// <param name="newValue"></param>
		protected void RealValueChanged(double newValue) {
			// The last key not above the value is chosen. For keys {0: A, 5: B}, value 3 gives A,
			// 5 gives B and 7 gives B. A value of -1 matches no key, so LastOrDefault yields a
			// default pair with a null Value, and the ?? gives defaultLedState. Thresholds work
			// only because of the ascending order.
			var ledState = ledStates.LastOrDefault(n => newValue >= n.Key).Value ?? defaultLedState;  // store the last value <= to our realValue, and use it if there's one, otherwise use the default
			ledFunction.SetLedState(ledState);
		}

		private RealControl realControl;        // stored here so we can get it in our event handlers
		private RealLedFunction ledFunction;    // stored here so we can send to it
	}

	/// <summary>
	/// Turns a Real value into a Switch - limits provided, passes though legends
	/// </summary>
	public class RealToSwitch {
		/// <summary>
		/// Constructor using the source function's name, regularity, regular and index
		/// </summary>
		/// <param name="realFunctionName">The name of the assigner function to take data from</param>
		/// <param name="realFunctionRegularity">The assigner function regularity to take data from</param>
		/// <param name="realFunctionRegular">The assigner function regular to take data from</param>
		/// <param name="realFunctionIndex">The assigner function index to take data from</param>
		/// <param name="switchFunctionName">The name of the assigner the function that visualised the control</param>
		/// <param name="switchFunctionLegends">The legends for the switch (leave null for pass-through legends)</param>
		/// <param name="realValue">The real value to represent</param>
		/// <param name="onLedValue">The value of the switch when the underlying value is at the realValue</param>
		/// <param name="offLedValue">The value of the switch when the udnerlying value is away from the realValue</param>
		/// <param name="ledTolerance">How far from the real value must the underlying value be to display offLedValue</param>
		/// <param name="switchFunctionBaseColour">Set to see a custom base colour or null for passthrough</param>
		/// <param name="displayOnly">If true, this function will be un-attachable</param>
		public RealToSwitch(string realFunctionName, AssignerRegularity realFunctionRegularity, int realFunctionRegular, int realFunctionIndex, string switchFunctionName, string[] switchFunctionLegends, double realValue, LedValueEventArgs onLedValue = null, LedValueEventArgs offLedValue = null, double ledTolerance = DefaultLedTolerance,
			LedColourType? switchFunctionBaseColour = null, double? switchOffValue = null, bool displayOnly = false) :
			this(new FunctionId(realFunctionName, realFunctionRegularity, realFunctionRegular, realFunctionIndex), new FunctionId(switchFunctionName, realFunctionRegularity, realFunctionRegular, realFunctionIndex), switchFunctionLegends, realValue, onLedValue, offLedValue, ledTolerance, switchFunctionBaseColour, switchOffValue, displayOnly) {
		}

		/// <summary>
		/// Constructor using FunctionId structs
		/// </summary>
		/// <param name="realFunctionName">The name of the assigner function to take data from</param>
		/// <param name="realFunctionRegularity">The assigner function regularity to take data from</param>
		/// <param name="realFunctionRegular">The assigner function regular to take data from</param>
		/// <param name="realFunctionIndex">The assigner function index to take data from</param>
		/// <param name="switchFunctionId">The function id for the switch's switch function</param>
		/// <param name="switchFunctionLegends">The legends for the switch (leave null for pass-through legends)</param>
		/// <param name="realValue">The real value to represent</param>
		/// <param name="onLedValue">The value of the switch when the underlying value is at the realValue</param>
		/// <param name="offLedValue">The value of the switch when the udnerlying value is away from the realValue</param>
		/// <param name="ledTolerance">How far from the real value must the underlying value be to display offLedValue</param>
		/// <param name="switchFunctionBaseColour">Set to see a custom base colour or null for passthrough</param>
		/// <param name="displayOnly">If true, this function will be un-attachable</param>
		public RealToSwitch(string realFunctionName, AssignerRegularity realFunctionRegularity, int realFunctionRegular, int realFunctionIndex, FunctionId switchFunctionId, string[] switchFunctionLegends, double realValue, LedValueEventArgs onLedValue = null, LedValueEventArgs offLedValue = null, double ledTolerance = DefaultLedTolerance,
			LedColourType? switchFunctionBaseColour = null, double? switchOffValue = null, bool displayOnly = false) :
			this(new FunctionId(realFunctionName, realFunctionRegularity, realFunctionRegular, realFunctionIndex), switchFunctionId, switchFunctionLegends, realValue, onLedValue, offLedValue, ledTolerance, switchFunctionBaseColour, switchOffValue, displayOnly) {
		}

		/// <summary>
		/// Constructor using FunctionId structs
		/// </summary>
		/// <param name="realFunctionId">The assigner function Id to take data from</param>
		/// <param name="switchFunctionName">The name of the assigner the function that visualised the control</param>
		/// <param name="switchFunctionLegends">The legends for the switch (leave null for pass-through legends)</param>
		/// <param name="realValue">The real value to represent</param>
		/// <param name="onLedValue">The value of the switch when the underlying value is at the realValue</param>
		/// <param name="offLedValue">The value of the switch when the udnerlying value is away from the realValue</param>
		/// <param name="ledTolerance">How far from the real value must the underlying value be to display offLedValue</param>
		/// <param name="switchFunctionBaseColour">Set to see a custom base colour or null for passthrough</param>
		/// <param name="displayOnly">If true, this function will be un-attachable</param>
		public RealToSwitch(FunctionId realFunctionId, string switchFunctionName, string[] switchFunctionLegends, double realValue, LedValueEventArgs onLedValue = null, LedValueEventArgs offLedValue = null, double ledTolerance = DefaultLedTolerance,
			LedColourType? switchFunctionBaseColour = null, double? switchOffValue = null, bool displayOnly = false) : this(realFunctionId, new FunctionId(switchFunctionName, realFunctionId.Regularity, realFunctionId.Regular, realFunctionId.Index), switchFunctionLegends, realValue, onLedValue, offLedValue, ledTolerance, switchFunctionBaseColour, switchOffValue, displayOnly) {
		}

		/// <summary>
		/// Constructor using FunctionId structs
		/// </summary>
		/// <param name="realFunctionId">The assigner function Id to take data from</param>
		/// <param name="switchFunctionId">The function id for the switch's switch function</param>
		/// <param name="switchFunctionLegends">The legends for the switch (leave null for pass-through legends)</param>
		/// <param name="realValue">The real value to represent</param>
		/// <param name="onLedValue">The value of the switch when the underlying value is at the realValue</param>
		/// <param name="offLedValue">The value of the switch when the udnerlying value is away from the realValue</param>
		/// <param name="ledTolerance">How far from the real value must the underlying value be to display offLedValue</param>
		/// <param name="switchFunctionBaseColour">Set to see a custom base colour or null for passthrough</param>
		/// <param name="displayOnly">If true, this function will be un-attachable</param>
		public RealToSwitch(FunctionId realFunctionId, FunctionId switchFunctionId, string[] switchFunctionLegends, double realValue, LedValueEventArgs onLedValue = null, LedValueEventArgs offLedValue = null, double ledTolerance = DefaultLedTolerance,
			LedColourType? switchFunctionBaseColour = null, double? switchOffValue = null, bool displayOnly = false) {
			// Missing on or off states fall back to plain LED On and Off.
			switchOnData = onLedValue ?? LedValueEventArgs.On;
			switchOffData = offLedValue ?? LedValueEventArgs.Off;
			this.realValue = realValue;
			this.switchOffValue = switchOffValue;
			this.ledTolerance = ledTolerance;
			// A null base colour means the source's base colour is passed through.
			// GetValueOrDefault below then only supplies a placeholder colour to the constructor.
			this.passBaseColourThrough = !switchFunctionBaseColour.HasValue;
			this.displayOnly = displayOnly;
			string controlName = switchFunctionId.Name + "RealToSwitchControl";					// relationship between the function name and the control's name is arbitrary, can follow whatever scheme you wish
			// The control is named and indexed after the switch function, not after the source.
			realControl = new RealControl(controlName, switchFunctionId.Regularity, switchFunctionId.Regular, switchFunctionId.Index, this);

			// create the assigner's switch function
			switchFunction = new RealSwitchFunction(switchFunctionId, switchFunctionLegends, this, switchFunctionBaseColour.GetValueOrDefault());
			// All fields are set before this call, since data may arrive as soon as the control is
			// assigned.
			Assigner.TheAssigner.AssignById(realControl, realFunctionId);     // this attaches the control up to the source - the RealControl should start receiving data after this call
		}

		static readonly SeverityTraceSource s_trace = new SeverityTraceSource("RealToSwitch");
		
		protected class RealControl : AssignerControl {
			private readonly RealToSwitch parent;

			public RealControl(string controlName, AssignerRegularity controlRegularity, int controlRegular, int controlIndex, RealToSwitch adaptor) : base(controlName, controlRegularity, controlRegular, controlIndex) {
				parent = adaptor;
			}
			public override void Display(ValueEventArgs e) {
				RealValueEventArgs realValue = e as RealValueEventArgs;
				if (realValue == null) {
					// A value of any other type is logged and ignored, so the LED keeps its last
					// state.
					s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "RealToSwitch.Control Display() called but ValueEventArgs ({0}) isn't RealValueEventArgs", e.GetType());
					return;
				}
				parent.UpdateLedState(realValue.RealValue);
			}
			public override void Prepare(PrepareEventArgs e) {
				// Output attachability is passed on only when the switch is not display-only. That
				// stops other controls attaching to a display-only switch.
				HelperFunctions.PassOnPrepareData(e, parent.switchFunction, false, parent.PassBaseColourThrough, true, !parent.DisplayOnly);
			}
		}

		/// <summary>
		/// The switch that is created for this control.
		/// Attach or link your switch function to this one to drive this control
		/// </summary>
		public AssignerFunction SwitchFunction { get { return switchFunction; } }

		private bool PassBaseColourThrough { get { return passBaseColourThrough; } }

		private bool DisplayOnly { get { return displayOnly; } }

		protected class RealSwitchFunction : AssignerFunction {
			public const int ShortLegendLength = 4; //number of characters at which home legends should be displayed

			private readonly RealToSwitch parent;
			/// <summary>
			/// This is the last LED state shown, and SwitchOn uses it to decide which way to
			/// toggle.
			/// </summary>
			private bool switchOn;	// the current led state

			public RealSwitchFunction(FunctionId functionToCreateId, string[] legends, RealToSwitch adaptor, LedColourType baseColour) :
				base(functionToCreateId, DisplayAs.DisplayAsSwitch, null, InputValidity.InputInvalid, OutputValidity.OutputInvalid, DisplayUnits.DisplayUnitsUnknown, baseColour, true) {
				parent = adaptor;
				AddLegends(legends);
			}

			// event handlers (the function)
			protected internal override void Input(ValueEventArgs e) {
				SwitchValueEventArgs switchValue = e as SwitchValueEventArgs;
				if (switchValue == null) {
					s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "RealToSwitch.Function received invalid input {0}", e);
					return;
				}

				double? outputValue = null;
				switch (switchValue.SwitchValue) {
					case SwitchEventType.On:
						// Switch always sets the represented value.
						outputValue = parent.realValue;
						break;
					case SwitchEventType.Off:
						// TogglePrevious sends switchOffValue. With no off value it sends nothing.
						outputValue = parent.switchOffValue;
						break;
					case SwitchEventType.Press:
						// Without an off value SwitchOn only sets the value. With one it toggles,
						// so a lit LED sends the off value and an unlit LED sends the represented
						// value.
						if (!parent.switchOffValue.HasValue)
							outputValue = parent.realValue;
						else
							outputValue = switchOn ? parent.switchOffValue : (double?)parent.realValue;
						break;
				}

				// Other switch types, and a TogglePrevious with no off value, send nothing.
				if (outputValue.HasValue)
					parent.SendRealValue(outputValue.Value, switchValue.SurfaceId);
			}

			public void SetLedState(bool newLedState) {
				// The LED state follows the received value, not the press, so a toggle takes
				// effect only once the source echoes the new value.
				switchOn = newLedState;
				SendToDisplays(switchOn ? parent.switchOnData : parent.switchOffData);
			}
		}

		/// <summary>
		/// Figures out if the LED should be on or off for the new value
		/// </summary>
		/// <param name="newValue"></param>
		private void UpdateLedState(double newValue) {
			// The comparison is strict. With realValue 2 and the default tolerance of 1E-7, a
			// value of 2.00000005 lights the LED and 2.0000002 does not. A tolerance of zero or
			// less never lights it.
			bool newState = Math.Abs(newValue - realValue) < ledTolerance;
			switchFunction.SetLedState(newState);
		}

		/// <summary>
		/// Updates the Real control - called by the function on input and the switchValue is passed in because the function knows what "on" and "off" mean
		/// </summary>
		/// <param name="newValue"></param>
		private void SendRealValue(double newValue, short surfaceId) {
			RealValueEventArgs realValue = new RealValueEventArgs(newValue, surfaceId);
			// The surface id of the press goes with the value sent to the source.
			realControl.Send(realValue);
		}

		/// <summary>
		/// This is small enough to absorb rounding in a round-tripped double, while neighbouring
		/// set values still show as off.
		/// </summary>
		public const double DefaultLedTolerance = 1E-7;

		private readonly RealControl realControl;            // stored here so we can send to it
		private readonly RealSwitchFunction switchFunction;  // stored here so we can send to it
		private readonly double realValue;                   // the real value this switch represents
		/// <summary>
		/// With this set, SwitchOn toggles between the two values instead of only setting
		/// realValue.
		/// </summary>
		private readonly double? switchOffValue;             // if provided pressing previous uses this
		private readonly double ledTolerance;                // how close to the real value must we be to display the switchOnData 
		private readonly LedValueEventArgs switchOnData, switchOffData;	 // the switch colour when on or off
		private readonly bool passBaseColourThrough;		// if true, the BaseColourEvent from our input is passed on to our switchFunction
		private readonly bool displayOnly;                  // if true, the display switch cannot be attached directly by another control, i.e. it must be used as a display switch
	}
}
