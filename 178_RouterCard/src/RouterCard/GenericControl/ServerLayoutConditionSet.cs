/*
 * Exposes one card input's gain as an assigner function shown as a decibel taper. Displays see the
 * gain plus the input's gain offset, and values coming back from a control have that offset
 * removed before being requested on the gain parameter. Assigning ProcessMemory moves the event
 * subscriptions from the old input to the new one, then refreshes the range, value and validity.
 * Later gain value changes only resend the value, while range or offset changes also refresh the
 * prepare data, because the minimum and maximum include the offset. With no input the function
 * reports unavailable validity and a 0.0 to 0.1 range.
 */
namespace RouterCard.GenericControl
{
	using System.Diagnostics;

	using PRIRORA.AssignerLib;
	using PRIRORA.NetworkTypes;
	using PRIRORA.Severity;
	using PRIRORA.BulkIO.GenericControl;
	using PRIRORA.IOCard.Adc;
	using PRIRORA.IOCard;
	using PRIRORA.IODevice.Parameter;
	using PRIRORA.UtilsLib;

	using NetworkTypes = PRIRORA.NetworkTypes;

	internal sealed class ServerLayoutConditionSet : AssignerFunction
	{
		#region Fields (6) 

		private const double DefaultValue = 0.0;
		/// <summary>
		/// Kept above DefaultValue, so the range sent while no input is set still has a maximum
		/// above its minimum.
		/// </summary>
		private const double DefaultMaximum = 0.1;
		private static readonly NetworkTypes.RealValueEventArgs
			InitialValue = new NetworkTypes.RealValueEventArgs(DefaultValue);
		private static readonly string[] Legends = new string[] { "Gain" };
		private static readonly SeverityTraceSource Log
			= new SeverityTraceSource("BulkIO.GenericControl.AdcGainAssignerFunction");
		/// <summary>
		/// Null means no input is covered. The gain and gain offset getters below then fall back to
		/// the defaults.
		/// </summary>
		private CardInput cardInput;

		#endregion Fields 

		#region Constructors (1) 

		public ServerLayoutConditionSet(NetworkTypes.FunctionId functionId) : 
            base(functionId, NetworkTypes.DisplayAs.Taper, 
            ServerLayoutConditionSet.InitialValue, 
            NetworkTypes.InputValidity.Conditional, 
            NetworkTypes.OutputValidity.Conditional, 
            NetworkTypes.DisplayUnits.Decibel, 
            NetworkTypes.LedColourType.Indexed, true)
		{
			// The function carries a single legend, "Gain".
			AddLegends(ServerLayoutConditionSet.Legends);
		}

		#endregion Constructors 

		#region Properties (8) 

		public CardInput ProcessMemory
		{
			get
			{
				return cardInput;
			}

			// Passing the same input again returns at once and keeps the current subscriptions.
			// Otherwise the handlers move from the old input to the new one, so events from an
			// input that has been replaced no longer reach this function.
			set // Sets which input this function covers
			{
				if (cardInput == value)
				{
					return;
				}

				if (cardInput != null)
				{
					cardInput.GainParameter.ValueUpdated -= OnGainValueUpdated;
					cardInput.GainParameter.RangeChanged -= OnGainRangeChanged;
					cardInput.GainOffsetParameter.ValueUpdated -= OnGainOffsetValueUpdated;
				}

				cardInput = value;

				if (cardInput != null)
				{
					cardInput.GainParameter.ValueUpdated += OnGainValueUpdated;
					cardInput.GainParameter.RangeChanged += OnGainRangeChanged;
					cardInput.GainOffsetParameter.ValueUpdated += OnGainOffsetValueUpdated;
				}

				// This runs for null as well, so clearing the input resets the displays to the
				// default range and value and marks both validities unavailable.
				PrepareAgainNoDisplay();
				SendValueToDisplays();
				UpdateValidity();
			}
		}

		private GainParameter Gain
		{
			get
			{
				var input = ProcessMemory;
				return input == null ? null : input.GainParameter;
			}
		}

		/// <summary>
		/// Example: a gain of 6 dB with an offset of -10 dB is displayed as -4 dB.
		/// </summary>
		private double DisplayValue // DSP-side values
		{
			get
			{
				var input = ProcessMemory;
				return input == null ? DefaultValue :
					input.GainParameter.FormattedValue + input.GainOffsetParameter.FormattedValue;
			}
		}

		/// <summary>
		/// Both range ends are shifted by the same offset as the displayed value, so the displayed
		/// value stays inside the displayed range.
		/// </summary>
		private double MinimumValue
		{
			get
			{
				var input = ProcessMemory;
				return input == null ? DefaultValue : input.GainParameter.LowerLimitDecibels +
					input.GainOffsetParameter.FormattedValue;
			}
		}

		private double MaximumValue
		{
			get
			{
				var input = ProcessMemory;
				return input == null ? ServerLayoutConditionSet.DefaultMaximum
					: input.GainParameter.UpperLimitDecibels + input.GainOffsetParameter.FormattedValue;
			}
		}

		private double GainOffset
		{
			get
			{
				var input = ProcessMemory;
				return input == null ? DefaultValue : input.GainOffsetParameter.FormattedValue;
			}
		}

		private NetworkTypes.InputValidity CurrentInputValidity
		{
			get
			{
				var input = ProcessMemory;
				if (input == null)
				{
					return NetworkTypes.InputValidity.Unavailable;
				}
				// An input whose gain cannot be set in the host is shown, but control input is
				// marked unavailable.
				return !input.GainParameter.CanSetValueInHost ?
					NetworkTypes.InputValidity.Unavailable : NetworkTypes.InputValidity.Conditional;
			}
		}

		private NetworkTypes.OutputValidity CurrentOutputValidity
		{
			get
			{
				return ProcessMemory == null ? NetworkTypes.OutputValidity.Unavailable : NetworkTypes.OutputValidity.Conditional;
			}
		}

		#endregion Properties 

		#region Event Response and Signal Handling Functions (3) 

		/// <summary>
		/// A value change does not move the limits, so no new prepare data is needed.
		/// </summary>
		private void OnGainValueUpdated(object sender, PRIRORA.SolraLor.ParameterValueEventArgs<double> e)
		{
			SendValueToDisplays();
		}

		private void OnGainRangeChanged(object sender, System.EventArgs e)
		{
			PrepareAgainNoDisplay();
			SendValueToDisplays();
		}

		/// <summary>
		/// The offset shifts the displayed value and both range ends, so both the prepare data and
		/// the value are resent.
		/// </summary>
		private void OnGainOffsetValueUpdated(object sender, PRIRORA.SolraLor.ParameterValueEventArgs<double> e)
		{
			PrepareAgainNoDisplay();
			SendValueToDisplays();
		}

		#endregion Event Response and Signal Handling Functions 

		#region Methods (5) 

		// Private Methods (1) 

		/// <summary>
		/// Send events to all displays that have a valid updating link to this control.
		/// </summary>
		private void SendValueToDisplays()
		{
			SendToDisplays(new NetworkTypes.RealValueEventArgs(DisplayValue));
		}

		// Protected Methods (2) 

		protected override void Input(NetworkTypes.ValueEventArgs e)
		{
			// Touch events are ignored without logging, and any other type of event args is logged
			// as an error.
			var realValueEventArgs = e as NetworkTypes.RealValueEventArgs;
			if (realValueEventArgs != null)
			{
				var gainParameter = Gain;
				if (gainParameter == null)
				{
					// With no input assigned, the value from the control is dropped.
					return;
				}
				var value = ToGainParameterValue(realValueEventArgs.RealValue);
				gainParameter.RequestSet(value);
			}
			else if (!(e is NetworkTypes.TouchValueEventArgs))
			{
				Log.TraceEvent(TraceEventType.Error, 0, "Unexpected event args: " + e);
			}
		}

		/// <summary>
		/// Removes the gain offset from a displayed value.
		/// </summary>
		private double ToGainParameterValue(double displayedValue)
		{
			// Example: with an offset of -10 dB, a displayed value of 0 dB is requested on the
			// gain as 10 dB.
			return displayedValue - GainOffset;
		}

		protected override void CollatePrepareData()
		{
			// Supplies real-valued prepare data before the base collation runs, so the range
			// fields below have an object to fill.
			if (PrepareData == null)
			{
				PrepareData = new NetworkTypes.RealPrepareEventArgs();
			}

			base.CollatePrepareData();

			// If the prepare data is not real-valued after the base call, the error is logged and
			// the range fields are left unchanged.
			var realPrepareData = PrepareData as NetworkTypes.RealPrepareEventArgs;
			if (realPrepareData == null)
			{
				Log.TraceEvent(TraceEventType.Error, 0, 
					"Unexpected prepare event args {0}", this);
				return;
			}

			var minimum = MinimumValue;

			// The scaled range and the travel range both use the same offset-adjusted limits.
			realPrepareData.ScaledMin = minimum;
			realPrepareData.TravelMin = minimum;

			var maximum = MaximumValue;

			realPrepareData.ScaledMax = maximum;
			realPrepareData.TravelMax = maximum;
		}

		// Private Methods (1) 

		private void UpdateValidity()
		{
			// The true argument is passed for both calls.
			SetInputValidity(CurrentInputValidity, true);
			SetOutputValidity(CurrentOutputValidity, true);
		}

		#endregion Methods 
	}
}
