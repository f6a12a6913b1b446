/*
 * Presents an ADC's gain as a slider in dBFS, shown as the gain plus the ADC's gain offset. Slider
 * input has the offset subtracted before it is requested as the new gain. The slider's range is
 * the gain parameter's limits shifted by the same offset. Setting Adc moves the event handlers to
 * the new ADC, then refreshes the prepare data, the displays and the validity. With no ADC, the
 * value shows 0, the range is 0 to 0.1, and input and output are both prohibited.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.IOCard.Adc;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace RouterCard.GenericControl
{
	/// <summary>
	/// An assigner function that controls the gain of a <see cref="CardInput"/>.
	/// </summary>
	internal sealed class AdcGainAssignerFunction : AssignerFunction
	{
		/// <summary>
		/// With no ADC, 0 serves as the displayed gain, the offset and the minimum.
		/// </summary>
		private const double DefaultGain = 0.0;
		private const double DefaultMaximumGain = 0.1;
		private static readonly SeverityTraceSource Trace =
			new SeverityTraceSource("BulkIO.GenericControl.AdcGainAssignerFunction");

		public AdcGainAssignerFunction(FunctionId functionId)
			: base(functionId, DisplayAs.Slider, DefaultValue, InputValidity.Required, OutputValidity.Required,
			DisplayUnits.DecibelsFullScale, LedColourType.Logarithmic, true)
		{
			AddLegends(Legends);
		}

		/// <summary>
		/// Static initializers finish before the first instance is built, so the base constructor
		/// receives a ready DefaultValue.
		/// </summary>
		private static readonly RealValueEventArgs DefaultValue = new RealValueEventArgs(DefaultGain);
		private static readonly string[] Legends = new[] { "Gain" };
		private CardInput adc;

		public CardInput Adc
		{
			get
			{
				return adc;
			}
			set
			{
				// Assigning the same ADC again returns early, which avoids subscribing the
				// handlers twice.
				if (adc == value)
				{
					return;
				}

				// Handlers come off the old ADC first, so its events no longer reach this
				// function.
				if (adc != null)
				{
					adc.GainParameter.ValueUpdated -= OnGainValueUpdated;
					adc.GainParameter.RangeChanged -= OnGainRangeChanged;
					adc.GainOffsetParameter.ValueUpdated -= OnGainOffsetValueUpdated;
				}

				adc = value;

				if (adc != null)
				{
					adc.GainParameter.ValueUpdated += OnGainValueUpdated;
					adc.GainParameter.RangeChanged += OnGainRangeChanged;
					adc.GainOffsetParameter.ValueUpdated += OnGainOffsetValueUpdated;
				}

				// The range is re-prepared before the value is sent, and validity is updated last.
				PrepareAgainNoDisplay();
				SendGainToDisplays();
				UpdateValidity();
			}
		}

		private GainParameter AdcGainParameter
		{
			get
			{
				var input = adc;
				return input == null ? null : input.GainParameter;
			}
		}

		private double DisplayedGain
		{
			get
			{
				var input = adc;
				// For example, a gain of 10 with an offset of -3 displays 7.
				return input == null ? DefaultGain : input.GainParameter.FormattedValue + input.GainOffsetParameter.FormattedValue;
			}
		}

		private double MinimumGain
		{
			get
			{
				var input = adc;
				return input == null ? DefaultGain : input.GainParameter.LowerLimitDecibels + input.GainOffsetParameter.FormattedValue;
			}
		}

		private double MaximumGain
		{
			get
			{
				var input = adc;
				return input == null ? DefaultMaximumGain : input.GainParameter.UpperLimitDecibels + input.GainOffsetParameter.FormattedValue;
			}
		}

		private double GainOffset
		{
			get
			{
				var input = adc;
				return input == null ? DefaultGain : input.GainOffsetParameter.FormattedValue;
			}
		}

		private InputValidity RequiredInputValidity
		{
			get
			{
				var input = Adc;
				if (input == null)
				{
					return InputValidity.Prohibited;
				}

				// When the host can't set the gain, input is prohibited but output stays required,
				// so the gain is shown only.
				if (!input.GainParameter.CanSetValueInHost)
				{
					return InputValidity.Prohibited;
				}

				return InputValidity.Required;
			}
		}

		private OutputValidity RequiredOutputValidity
		{
			get
			{
				return Adc == null ? OutputValidity.Prohibited : OutputValidity.Required;
			}
		}

		private void OnGainValueUpdated(object sender, ParameterValueEventArgs<double> e)
		{
			SendGainToDisplays();
		}

		private void OnGainRangeChanged(object sender, EventArgs e)
		{
			// Range and offset changes both move the minimum and maximum, so the prepare data is
			// rebuilt. A plain value update only needs the display.
			PrepareAgainNoDisplay();
			SendGainToDisplays();
		}

		private void OnGainOffsetValueUpdated(object sender, ParameterValueEventArgs<double> e)
		{
			PrepareAgainNoDisplay();
			SendGainToDisplays();
		}

		private void SendGainToDisplays()
		{
			SendToDisplays(new RealValueEventArgs(DisplayedGain));
		}

		protected override void Input(ValueEventArgs e)
		{
			var realEventArgs = e as RealValueEventArgs;
			if (realEventArgs != null)
			{
				var gainParameter = AdcGainParameter;
				if (gainParameter == null)
				{
					return;
				}
				// This inverts DisplayedGain: a slider value of 7 with an offset of -3 requests
				// 10.
				var valueInDb = RemoveGainOffset(realEventArgs.RealValue);
				gainParameter.RequestSet(valueInDb);
			}
			else if (!(e is TouchValueEventArgs))
			{
				Trace.TraceEvent(TraceEventType.Error, 0, "Unexpected event args: " + e);
			}
		}

		private double RemoveGainOffset(double displayedValue)
		{
			return displayedValue - GainOffset;
		}

		protected override void CollatePrepareData()
		{
			// The args object is created before the base call, so the base fills its common fields
			// into it.
			if (PrepareData == null)
			{
				PrepareData = new RealPrepareEventArgs();
			}

			base.CollatePrepareData();

			var prepare = PrepareData as RealPrepareEventArgs;
			if (prepare == null)
			{
				Trace.TraceEvent(TraceEventType.Error, 0, "Unexpected prepare event args {0}", this);
				return;
			}

			// The scaled range and the travel range are set the same. For example, limits of -10
			// to 50 with an offset of 2 give -8 to 52.
			var min = MinimumGain;
			prepare.ScaledMin = min;
			prepare.TravelMin = min;
			var max = MaximumGain;
			prepare.ScaledMax = max;
			prepare.TravelMax = max;
		}

		private void UpdateValidity()
		{
			SetInputValidity(RequiredInputValidity, true);
			SetOutputValidity(RequiredOutputValidity, true);
		}
	}
}
