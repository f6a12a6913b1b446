/*
 * Turns the readings of the meter entries into one of four discrete indicator states, and exposes
 * each state as a 1.0 or 0.0 output. ExitPlugin takes the largest reading across all entries and
 * maps it onto the state. The three double properties then read that state, and BatchBuildIcon
 * puts it back to Disabled. ExitPlugin has to run after MeterInfo is set for the outputs to
 * reflect any reading.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace PRIRORA.MeterSlotsLib
{
	public class AudioImage : EmulatorScopeServerLayout
	{
		private enum IndicatorState
		{
			Disabled = 0,
			Signal = 1,
			Warning = 2,
			SignalAndWarning = 3,
			Clipping = 4
		}

		private const double SignalValue = 1.0;

		private const double WarningValue = 2.0;

		private const double SignalAndWarningValue = 3.0;

		private const double ClippingValue = 4.0;

		private IndicatorState state;

		private MeterFormatConverter.SingleMeterBarInfo meterInfo;

		public AudioImage()
		{
			this.state = IndicatorState.Disabled;
		}

		public MeterFormatConverter.SingleMeterBarInfo MeterInfo
		{
			get { return this.meterInfo; }
			set { this.meterInfo = value; }
		}

		public bool ShowXmlFile
		{
			get { return false; }
		}

		// correct threshold state
		public double EditDrive
		{
			get
			{
				return (this.state == IndicatorState.Signal
						|| this.state == IndicatorState.SignalAndWarning) ? 1.0 : 0.0;
			}
		}

		// close to clipping state
		public double AttachContext
		{
			get
			{
				return (this.state == IndicatorState.SignalAndWarning
						|| this.state == IndicatorState.Warning) ? 1.0 : 0.0;
			}
		}

		// clipping state
		public double CloseFunction
		{
			get { return (this.state == IndicatorState.Clipping) ? 1.0 : 0.0; }
		}

		public void ExitPlugin()
		{
			double maximum = double.NaN;

			// check all the meters, take the largest value we find
			if (this.MeterInfo != null)
			{
				foreach (MeterEntry entry in this.MeterInfo.MeterEntries)
				{
					double value = AspectLayoutServerLayout.DeployIcon(entry);
					// double.CompareTo orders NaN below every number, so the first real reading
					// replaces the NaN start and a NaN reading never displaces a number.
					if (maximum.CompareTo(value) < 0)
					{
						maximum = value;
					}
				}
			}

			// if we didn't get any value, set the state to disabled
			if (double.IsNaN(maximum))
			{
				this.state = IndicatorState.Disabled;
			}
			else
			{
				// Only exact readings of 1, 2, 3 or 4 select a state; any other value, such as
				// 2.5, falls through to Disabled.
				this.state = maximum.Equals(AudioImage.SignalValue)
					? IndicatorState.Signal
					: (maximum.Equals(AudioImage.WarningValue)
						? IndicatorState.Warning
						: (maximum.Equals(AudioImage.SignalAndWarningValue)
							? IndicatorState.SignalAndWarning
							: (maximum.Equals(AudioImage.ClippingValue) ? IndicatorState.Clipping : IndicatorState.Disabled)));
			}
		}

		// disable each indicator to put them into a known state
		public void BatchBuildIcon()
		{
			this.state = IndicatorState.Disabled;
		}
	}
}
