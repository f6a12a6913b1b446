using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AssignerLib {
	/// <summary>
	/// Takes a real-keyed control and applies a function's value to it (or the generic to switch if possible)
	/// A button press increases/decreases the applied value by a certain amount (or tells the assigner to The switch on)
	/// The intended use is for increment/decrement of times/numbers/ratios/positions/gains/etc
	/// </summary>
	public class RealToDeltaSwitch : RealToDeltaSwitchBase {
		/// <summary>
		/// Delta may be negative, so one class serves both the increment and the decrement button.
		/// </summary>
		public RealToDeltaSwitch(FunctionId realFunctionId, string switchFunctionName, string[] switchFunctionLegends, double delta) : base(realFunctionId, switchFunctionName, switchFunctionLegends)
		{
			this.Delta = delta;
			// Data may already have arrived during base construction, so re-check the range now.
			UpdateInputValidity();
		}

		/// <summary>
		/// The amount that the switch's button action will increase/decrease
		/// </summary>
		public double Delta { get; set; }

		RealPrepareEventArgs controlPrepare = null; // save this for limit checks
		RealValueEventArgs controlValue = null;     // save this for limit checks

		protected override void ApplyControlPrepareData(PrepareEventArgs e)
		{
			controlPrepare = e as RealPrepareEventArgs;
			if (controlPrepare == null) {
				// A plain PrepareEventArgs whose input and output are both invalid is accepted
				// without tracing an error. Any other non-real prepare is logged, and
				// controlPrepare stays null, which keeps the switch invalid.
				if (!(e?.GetType() == typeof(PrepareEventArgs) && e.OutputValid == OutputValidity.OutputInvalid && e.InputValid == InputValidity.InputInvalid))
					s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, "Expected RealPrepareEventArgs, got " + e?.GetType());
			}

			// Clearing the saved value makes SwitchInputShouldBeValid return false until a fresh
			// value arrives with valid output.
			if (e.OutputValid != OutputValidity.OutputValid) {
				controlValue = null;             // force re-check of input validity
			}
		}
		protected override void ApplyControlDisplayData(ValueEventArgs e) {
			controlValue = e as RealValueEventArgs;
			if (controlValue == null) {
				s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, "Expected RealValueEventArgs, got " + e?.GetType());
			}

			// Validity is recomputed on every value because the range check depends on the current
			// value.
			UpdateInputValidity();
		}

		protected override bool SwitchInputShouldBeValid() {
			// will the addition/subtraction remain within the control's range?
			bool switchInputValid = false;
			// Both the base rule, a real prepare with valid input, and the range check must pass.
			if (base.SwitchInputShouldBeValid()) {
				RealPrepareEventArgs prepare = controlPrepare;
				RealValueEventArgs value = controlValue;
				// With no prepare or no value yet, the switch stays invalid.
				if (prepare != null && value != null) {
					double realValue = value.RealValue;
					double min = prepare.TravelMin;
					double max = prepare.TravelMax;
					double newValue = realValue + Delta;
					// Both limits are inclusive. For example, with value 9, Delta 1 and travel
					// 0..10, the result 10 is valid. With value 10 the result 11 is not, so the
					// switch goes invalid at the limit.
					switchInputValid = newValue >= min && newValue <= max;
				}
			}
			return switchInputValid;
		}

		/// <summary>
		/// The result is null when no value has been received, and SendSwitchAction then sends
		/// nothing.
		/// </summary>
		protected override ValueEventArgs GetSwitchActionValue(short surfaceId) {
			ValueEventArgs actionValue = null;
			RealValueEventArgs value = controlValue;
			if (value != null)
				actionValue = new RealValueEventArgs(value.RealValue + Delta, surfaceId);
			return actionValue;
		}
	}

	/// <summary>
	/// Takes a scroll control and applies a function's value to it
	/// A button press scrolls the control by a certain amount
	/// </summary>
	public class ScrollToDeltaSwitch : RealToDeltaSwitchBase {
		/// <param name="realFunctionId">The assigner function Id to take data from</param>
		/// <param name="switchFunctionName">The name of the assigner function that visualised the control</param>
		/// <param name="scrollValue">The amount by which the scroll control is pushed on switch</param>
		/// <param name="switchFunctionLegends">The legends for the switch (any number of legends is supported)</param>
		public ScrollToDeltaSwitch(FunctionId realFunctionId, string switchFunctionName, int scrollValue, string[] switchFunctionLegends = null) : base(realFunctionId, switchFunctionName, switchFunctionLegends)
		{
			this.ScrollValue = scrollValue;
		}

		/// <summary>
		/// The amount that the switch's button action will scroll by
		/// </summary>
		public int ScrollValue { get; set; }

		/// <summary>
		/// Only the type is checked and nothing is stored, so validity comes from the base rule
		/// alone.
		/// </summary>
		protected override void ApplyControlPrepareData(PrepareEventArgs e) {
			if (!(e is ScrollPrepareEventArgs)) {
				if (!(e?.GetType() == typeof(PrepareEventArgs) && e.OutputValid == OutputValidity.OutputInvalid && e.InputValid == InputValidity.InputInvalid))
					s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, "Expected ScrollPrepareEventArgs, got " + e?.GetType());
			}
		}

		/// <summary>
		/// The scroll amount is sent unchanged, whatever the control's current value, and no range
		/// check applies.
		/// </summary>
		protected override ValueEventArgs GetSwitchActionValue(short surfaceId) {
			return new ScrollValueEventArgs(ScrollValue, surfaceId);
		}
	}
}
