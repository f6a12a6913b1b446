/*
 * Shows one ADC's gain in decibels as a continuous control and passes gain changes from the
 * control back to the ADC. The shown gain and its limits are the gain register's value and limits
 * shifted by the offset register's value. Assigning Adc moves the event handlers to the new ADC
 * and refreshes the range, the value and the validity. After that, register events keep the
 * display current. Input subtracts the offset before it asks the gain register to set the value.
 */
using System;
using System.Diagnostics;
using IOCard;
using PRIRORA.AssignerLib;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace RouterCard.GenericControl
{
	/// <summary>
	/// An assigner function that shows and sets the gain of an ADC, in
	/// decibels, as a continuous control.
	/// </summary>
	internal sealed class AdcGainAssignerFunction : AssignerFunction
	{
		#region Constants ========================================================

		/// <summary>
		/// Fallback range used by MinimumGain and MaximumGain while no ADC is attached.
		/// </summary>
		private const double defaultMinimumGain = 0;
		private const double defaultMaximumGain = 0.1;

		#endregion

		private static readonly SeverityTraceSource traceSource =
			new SeverityTraceSource("BulkIO.GenericControl.AdcGainAssignerFunction", true);
		/// <summary>
		/// One shared instance is passed to the base constructor as the starting value, before any
		/// ADC supplies a gain.
		/// </summary>
		private static readonly RealValueEventArgs initialValue = new RealValueEventArgs(0);

		private EmulatorTreeRegistryTree adc;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="functionId">A function id for this function.</param>
		public AdcGainAssignerFunction(FunctionId functionId) : base(functionId, DisplayAs.Continuous, initialValue, InputValidity.Normal,
			OutputValidity.Normal, DisplayUnits.Decibels, LedColourType.Primary, true)
		{
			AddLegend("Gain");
		}

		/// <summary>
		/// The ADC whose gain this function shows and sets.</summary>
		public EmulatorTreeRegistryTree Adc
		{
			get => adc;
			set
			{
				// Assigning the same ADC again returns early, so no handler is subscribed twice.
				if (ReferenceEquals(adc, value)) return;

				// Handlers leave the old ADC before they join the new one, so only the current ADC
				// drives this control.
				if (adc != null)
				{
					adc.RegisterDiskAndTestStream.ValueUpdated -=
						gain_ValueUpdated;
					adc.RegisterDiskAndTestStream.RangeChanged -=
						gain_RangeChanged;
					adc.RegisterStreamAndTestStream.ValueUpdated -=
						offset_ValueUpdated;
				}

				adc = value;

				if (adc != null)
				{
					adc.RegisterDiskAndTestStream.ValueUpdated +=
						gain_ValueUpdated;
					adc.RegisterDiskAndTestStream.RangeChanged +=
						gain_RangeChanged;
					adc.RegisterStreamAndTestStream.ValueUpdated +=
						offset_ValueUpdated;
				}

				// Range, value and validity all depend on which ADC, if any, is attached, so all
				// three are refreshed.
				PrepareAgainNoDisplay();
				SendCurrentValue();
				UpdateValidity();
			}
		}


		private DeploymentLayoutRegistryTree GainRegister =>
			adc?.RegisterDiskAndTestStream;
		/// <summary>
		/// The operands are summed before the null fallback applies. With no ADC both are null, so
		/// the sum is null and the result is 0. A register value of 10 with an offset of 3 shows
		/// 13.
		/// </summary>
		private double CurrentGain => adc?.
			RegisterDiskAndTestStream.FormattedValue +
				adc?.RegisterStreamAndTestStream.FormattedValue ?? 0;

		#region Properties =======================================================

		/// <summary>
		/// The limits shift by the same offset as the value, so register limits of -10 and 50 with
		/// an offset of 3 give a range of -7 to 53.
		/// </summary>
		private double MinimumGain =>
			adc?.RegisterDiskAndTestStream.LowerLimitDecibels +
				adc?.RegisterStreamAndTestStream.FormattedValue ?? defaultMinimumGain;


		private double MaximumGain =>
			adc?.RegisterDiskAndTestStream.UpperLimitDecibels +
				adc?.RegisterStreamAndTestStream.FormattedValue ??
			defaultMaximumGain;


		private double GainOffset =>
			adc?.RegisterStreamAndTestStream.FormattedValue ?? 0;


		/// <summary>
		/// Input is Normal only when an ADC is attached and its gain register reports that the host
		/// can set it.
		/// </summary>
		private InputValidity CurrentInputValidity
		{
			get
			{
				var current = Adc;
				if (current is null) return InputValidity.LocalOnly;

				return current.RegisterDiskAndTestStream.CanSetValueInHost
					? InputValidity.Normal
					: InputValidity.LocalOnly;
			}
		}


		private OutputValidity CurrentOutputValidity
		{
			get
			{
				var current = Adc;
				return current is null ? OutputValidity.Unavailable : OutputValidity.Normal;
			}
		}

		#endregion

		private void gain_ValueUpdated(object p, ParameterValueEventArgs<double> e) { SendCurrentValue(); }


		/// <summary>
		/// A limit change needs a new range as well as a new value.
		/// </summary>
		private void gain_RangeChanged(object p, EventArgs e)
		{
			PrepareAgainNoDisplay();
			SendCurrentValue();
		}


		/// <summary>
		/// The offset moves the limits as well as the value, so the range is prepared again first.
		/// </summary>
		private void offset_ValueUpdated(object p, ParameterValueEventArgs<double> e)
		{
			PrepareAgainNoDisplay();
			SendCurrentValue();
		}


		private void SendCurrentValue()
			=> SendToDisplays(new RealValueEventArgs(CurrentGain));


		/// <summary>
		/// Argument types other than real are traced as errors and ignored. Nothing is requested
		/// while no ADC is attached.
		/// </summary>
		protected override void Input(ValueEventArgs e)
		{
			if (!(e is RealValueEventArgs real))
			{
				traceSource.TraceEvent(TraceEventType.Error, 0,
					"Unexpected event args: " + e);
				_ = ProcessUtil.IsOnAConsole;
				return;
			}

			var register = GainRegister;
			if (register is null) return;

			double rel = ToRegisterGain(real.RealValue);

			register.RequestSet(rel);
		}


		/// <summary>
		/// Reverses the offset added in CurrentGain: with an offset of 3, a requested 15 dB sets
		/// the register to 12.
		/// </summary>
		private double ToRegisterGain(double current) { return current - GainOffset; }


		/// <summary>
		/// The prepare data is created as real before the base collates it. Its scaled and travel
		/// ranges both get the offset-shifted gain limits.
		/// </summary>
		protected override void CollatePrepareData()
		{
			if (PrepareData is null) PrepareData = new RealPrepareEventArgs();

			base.CollatePrepareData();

			if (!(PrepareData is RealPrepareEventArgs real))
			{
				traceSource.TraceEvent(TraceEventType.Error, 0,
					"Unexpected prepare event args {0}", this);
				return;
			}

			double min = MinimumGain;

			real.ScaledMin = min;
			real.TravelMin = min;

			double max = MaximumGain;

			real.ScaledMax = max;
			real.TravelMax = max;
		}


		#region Assigner operations ==============================================

		private void UpdateValidity()
		{
			SetInputValidity(CurrentInputValidity, true);
			SetOutputValidity(CurrentOutputValidity, true);
		}
		#endregion
	}
}
