using System;

using PX=PRIRORA.IODevice.Parameter;
using PRIRORA.IOCard;

namespace PRIRORA.IOCard
{
/// <summary>
/// Access and control a DAC output gain <see cref="PX.DeviceParameter" />
/// in memory on a particular <see cref="CardDriver" />
/// </summary>
sealed class DacGainDeviceParameter:
	GainDeviceParameter
	{
	// Public constructors
	public DacGainDeviceParameter(IHostsGainParameters host)
		: base(host)
		{
		// The range is set before the initial value so that value can be checked against the
		// limits.
		GainRange = CreateGainRange();
		InitialiseFormattedValue(0);
		}

	/// <summary>
	/// Returns <c>Gain</c> constant
	/// </summary>
	public override String Name
		{ get { return TreeNodeOptionsBuilderType.Gain.ToString(); } }

	/// <summary>
	/// Creates the <see cref="GainRange" /> object for the gain
	/// </summary>
	private GainRange CreateGainRange()
		{
		var rv = new GainRange() { 
			LowerLimit = GetLowerLimit,
			UpperLimit = GetUpperLimit};
		return rv;
		}
	#region GainDeviceParameter

	/// <summary>
	/// Converts the <see cref="PX.DeviceParameter{T}.FormattedValue"/>
	/// (converts dB into words)
	/// </summary>
	public override bool ConvertFormattedValueToNativeValue(Double formattedValue, out UInt16 nativeValue)
		{
		#region Conversion equation
		var level	= formattedValue
							+ GetOperatingLevelDecibels();
		// Full scale 16383 corresponds to 26.05 dB of level; with operating level 0 dB a gain of
		// 6.05 dB gives 10^(-1) scale, so native value 1638.
		var scale	= Math.Pow(10.0,
				(level - 26.05)
				/ 20.0);								// 20dB/decade
		// Levels above 26.05 dB make the result exceed the 14-bit field; Convert.ToUInt16 throws
		// once it passes 65535.
		nativeValue = Convert.ToUInt16(Math.Floor(16383.0 * scale));
		#endregion

		return true;
		}

	public override bool ConvertNativeValueToFormattedValue(UInt16 nativeValue, out double formattedValue)
		{
		// A native value of 0 gives log of zero, so the formatted value is negative infinity.
		var scale = Convert.ToDouble(nativeValue) / 16383.0;

		var level	= 26.05
							+ 20.0								// 20dB/decade
							* Math.Log(scale, 10.0);
		formattedValue = level
							- GetOperatingLevelDecibels();
		return true;
		}

	/// <summary>
	/// Gets the lower gain limit
	/// </summary>
	private double GetLowerLimit() { return -20 - GetOperatingLevelDecibels(); }

	/// <summary>
	/// Gets the upper gain limit
	/// </summary>
	private double GetUpperLimit() { return +26.05 - GetOperatingLevelDecibels(); }
	#endregion

	private const Double MaxNativeValue = 16383.0;
	}
}
