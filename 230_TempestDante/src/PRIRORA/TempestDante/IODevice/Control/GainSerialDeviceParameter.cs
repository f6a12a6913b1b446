/*
 * Gain parameter exchanged with the device as text, where the device's native dB value equals the
 * shown value plus Offset. Range is kept in native terms, and both the net parameter's range and
 * the clamp in LimitValue use Range minus Offset. Example: a Range of -10 to 50 dB with Offset 10
 * shows -20 to 40 dB, and a shown 5.4 dB is sent as "15".
 */
namespace PRIRORA.TempestDante.IODevice.Control {
	using System;
	using System.Globalization;

	using PRIRORA.IODevice.Control;
	using PRIRORA.IODevice.Parameter;
	using PRIRORA.SolraLor.Parameters;
	using PRIRORA.UtilsLib.Ranges;

	[ParameterType(typeof(GainParameter))]
	public sealed class GainSerialDeviceParameter : SerialDeviceParameter<float> {
		public GainSerialDeviceParameter(ParameterContext context, string parameterName, DecibelRange range, float offset = 0) : base(context.Host, parameterName) {
			this.Name = context.Name;
			this.Range = range;
			this.Offset = offset;
		}

		/// <summary>
		/// Hides the base Range with the native-unit range; AcceptedValues reports it without
		/// subtracting the offset.
		/// </summary>
		public new DecibelRange Range { get; private set; }
		public float Offset { get; private set; }

		public override void BuildNetParameter() {
			this.NetParameter = new FloatGainParameter(this.Name, this, new DecibelRange {
				LowerLimitDecibels = this.Range.LowerLimitDecibels - this.Offset,
				UpperLimitDecibels = this.Range.UpperLimitDecibels - this.Offset
			});
		}

		protected override bool SetValue(string paramValue) {
			// Text passed here is treated as a native value, so the offset is subtracted before
			// the set request.
			return this.ConvertNativeValueToFormattedValue(paramValue, out float value) && this.RequestSet(value);
		}

		public override string AcceptedValues {
			get { return this.Range?.ToString() ?? "None"; }
		}

		protected override float LimitValue(float value) {
			return RangeLimitHelper.RangeLimit(value, (float)this.Range.LowerLimitDecibels - this.Offset, (float)this.Range.UpperLimitDecibels - this.Offset);
		}

		protected override bool AreConsideredEqual(float first, float second) {
			return DecibelUtils.GainsAreConsideredEqual(first, second);
		}

		public override bool ConvertFormattedValueToNativeValue(float formattedValue, out string nativeValue) {
			// Math.Round rounds midpoints to even, so 12.5 becomes "12"; the text is always a
			// whole number.
			nativeValue = Math.Round(formattedValue + this.Offset).ToString(CultureInfo.InvariantCulture);
			return true;
		}

		public override bool ConvertNativeValueToFormattedValue(string nativeValue, out float formattedValue) {
			bool parsed = float.TryParse(nativeValue, NumberStyles.Float, CultureInfo.InvariantCulture, out formattedValue);
			// On a failed parse the output is minus Offset, but the false result tells the caller
			// to discard it.
			formattedValue = formattedValue - this.Offset;
			return parsed;
		}
	}
}
