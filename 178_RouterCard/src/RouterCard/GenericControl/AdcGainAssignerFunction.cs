/*
 * Shows one input's gain as a decibel knob, whose displayed value is the input's gain parameter
 * plus its gain offset. Assigning GainInput moves three event subscriptions from the old input to
 * the new one. It then refreshes the knob range, the displayed value and the validity. A knob turn
 * arrives through Input, has the offset subtracted and is requested from the gain parameter; the
 * display is refreshed only when the parameter's events report back. Range and offset changes also
 * re-prepare the knob, because its limits include the offset.
 */
using PRIRORA.AssignerLib;
using PRIRORA.IOCard.Adc;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System;
using System.Diagnostics;

namespace RouterCard.GenericControl
{
	/// <summary>
	/// Implements a function to control the input gain level.
	/// </summary>
	internal sealed class AdcGainAssignerFunction : AssignerFunction
	{
		/// <summary>
		/// The function starts at 0 with both validities Ok, until an assigned GainInput lets
		/// UpdateValidity recompute them.
		/// </summary>
		public AdcGainAssignerFunction(FunctionId functionId) : base(functionId, DisplayAs.Knob, initialValue, InputValidity.Ok, OutputValidity.Ok, DisplayUnits.Decibels, LedColourType.None, true)
		{
			AddLegends(legends);
		}

		public CardInput GainInput
		{
			get
			{
				return gainInput;
			}

			set
			{
				// Reassigning the same input returns early, so handlers are never subscribed twice
				// and no repeated refresh is sent.
				if (gainInput == value)
				{
					return;
				}

				// The old input is unsubscribed first, so its parameter events no longer drive
				// this function.
				if (gainInput is not null)
				{
					gainInput.GainParameter.ValueUpdated -= OnGainUpdated;
					gainInput.GainParameter.RangeChanged -= OnGainRangeChanged;
					gainInput.GainOffsetParameter.ValueUpdated -= OnGainOffsetUpdated;
				}

				gainInput = value;

				if (gainInput is not null)
				{
					gainInput.GainParameter.ValueUpdated += OnGainUpdated;
					gainInput.GainParameter.RangeChanged += OnGainRangeChanged;
					gainInput.GainOffsetParameter.ValueUpdated += OnGainOffsetUpdated;
				}

				// The range is refreshed before the value is sent, then validity is recomputed;
				// with a null input this gives the default range, a shown value of 0 and
				// NotConnected.
				PrepareAgainNoDisplay();
				SendDisplayedGain();
				UpdateValidity();
			}
		}

		private GainParameter CurrentGainParameter
		{
			get
			{
				CardInput _source = gainInput;
				if (_source is null)
				{
					return null;
				}
				return _source.GainParameter;
			}
		}

		/// <summary>
		/// Computed as GainParameter + GainOffset.
		/// </summary>
		private double DisplayedGain
		{
			get
			{
				CardInput _source = gainInput;
				if (_source is null)
				{
					return 0;
				}

				// Example: a gain of 10 with an offset of -3 is shown as 7.
				return _source.GainParameter.FormattedValue + _source.GainOffsetParameter.FormattedValue;
			}
		}

		/// <summary>
		/// Computed as the lower gain limit + GainOffset.
		/// </summary>
		private double MinimumGain
		{
			get
			{
				CardInput _source = gainInput;
				if (_source is null)
				{
					// With no input the knob range falls back to 0 to 0.1.
					return DefaultLowerLimit;
				}

				// Example: limits 0 to 60 with an offset of 6 give a knob range of 6 to 66.
				return _source.GainParameter.LowerLimitDecibels + _source.GainOffsetParameter.FormattedValue;
			}
		}

		/// <summary>
		/// Computed as the upper gain limit + GainOffset.
		/// </summary>
		private double MaximumGain
		{
			get
			{
				CardInput _source = gainInput;
				if (_source is null)
				{
					return DefaultUpperLimit;
				}

				return _source.GainParameter.UpperLimitDecibels + _source.GainOffsetParameter.FormattedValue;
			}
		}

		/// <summary>
		/// The current GainOffset.
		/// </summary>
		private double GainOffset
		{
			get
			{
				CardInput _source = gainInput;
				if (_source is null)
				{
					return 0;
				}

				return _source.GainOffsetParameter.FormattedValue;
			}
		}

		private InputValidity CurrentInputValidity
		{
			get
			{
				CardInput _source = GainInput;
				if (_source is null)
				{
					return InputValidity.NotConnected;
				}
				else if (!_source.GainParameter.CanSetValueInHost)
				{
					return InputValidity.NotConnected;
				}

				return InputValidity.Ok;
			}
		}

		private OutputValidity CurrentOutputValidity
		{
			get
			{
				if (GainInput is null)
				{
					return OutputValidity.NotConnected;
				}

				return OutputValidity.Ok;
			}
		}

		private void OnGainUpdated(object sender, PRIRORA.SolraLor.ParameterValueEventArgs<double> e)
		{
			SendDisplayedGain();
		}

		/// <summary>
		/// The limits feed the knob range, so the function re-prepares as well as resending the
		/// value.
		/// </summary>
		private void OnGainRangeChanged(object sender, EventArgs e)
		{
			PrepareAgainNoDisplay();
			SendDisplayedGain();
		}

		/// <summary>
		/// The offset shifts both the limits and the shown value, so both are refreshed; a plain
		/// gain update only resends the value.
		/// </summary>
		private void OnGainOffsetUpdated(object sender, PRIRORA.SolraLor.ParameterValueEventArgs<double> e)
		{
			PrepareAgainNoDisplay();
			SendDisplayedGain();
		}

		private void SendDisplayedGain()
		{
			SendToDisplays(new RealValueEventArgs(DisplayedGain));
		}

		protected override void Input(ValueEventArgs e)
		{
			if (e is RealValueEventArgs _realArgs)
			{
				GainParameter parameter = CurrentGainParameter;
				if (parameter is null)
				{
					// Knob input that arrives with no attached input is dropped silently.
					return;
				}

				// Example: a knob value of 7 with an offset of -3 requests 10; the display follows
				// later through OnGainUpdated.
				double newValueInHostUnits = ToHostGain(_realArgs.RealValue);
				parameter.RequestSet(newValueInHostUnits);
			}
			else if (e is TouchValueEventArgs)
			{
				// Do nothing.
			}
			else
			{
				// Event types other than real values and touch events are only logged.
				traceSource.TraceEvent(TraceEventType.Error, 0, "Unexpected event args: " + e);
			}
		}

		private double ToHostGain(double value)
		{
			return value - GainOffset;
		}

		protected override void CollatePrepareData()
		{
			// Real prepare data is created before the base collation runs, so the base fills its
			// fields into a RealPrepareEventArgs.
			if (PrepareData is null)
			{
				PrepareData = new RealPrepareEventArgs();
			}

			base.CollatePrepareData();

			RealPrepareEventArgs _prepareData = PrepareData as RealPrepareEventArgs;
			// If PrepareData already holds another type, the range is left unset.
			if (_prepareData is null)
			{
				traceSource.TraceEvent(TraceEventType.Error, 0, "Unexpected prepare event args {0}", this);
				return;
			}

			double _minimum = MinimumGain;
			// Scaled and travel limits are set to the same values, so knob travel maps one to one
			// onto the decibel range.
			_prepareData.ScaledMin = _minimum;
			_prepareData.TravelMin = _minimum;

			double _maximum = MaximumGain;
			_prepareData.ScaledMax = _maximum;
			_prepareData.TravelMax = _maximum;
		}

		private void UpdateValidity()
		{
			SetInputValidity(CurrentInputValidity, true);
			SetOutputValidity(CurrentOutputValidity, true);
		}

		private const double DefaultLowerLimit = 0d;

		private const double DefaultUpperLimit = 0.1;

		private static readonly SeverityTraceSource traceSource = new("BulkIO.GenericControl.AdcGainAssignerFunction");

		private static readonly RealValueEventArgs initialValue = new(0d);

		private CardInput gainInput;

		private static readonly string[] legends = { "Gain" };
	}
}
