namespace PRIRORA.IOCard
{
using System;
using System.Linq;
using PRIRORA.IOCard;
using PRIRORA.IOCard.Dac;
using PRIRORA.IODevice.Parameter;

internal sealed class DacGainDeviceParameter : GainDeviceParameter
{
	// ReSharper disable once RedundantNameQualifier
 	private const double MaxNativeValue = 16383d;

    public DacGainDeviceParameter(IHostsGainParameters host)
		: base(host)
    {
		// The range is set before the initial value so that the value can be checked against the
		// limits.
		GainRange = CreateGainRange();
		
		// Starts at 0 dB relative to the operating level.
		InitialiseFormattedValue(0);
    }

  
    public override String Name
    {
      get { return ParameterId.Gain.ToString(); }
    }

  

  
    private GainRange CreateGainRange()
    {
      // The card's gain ranges from -20dB to +26.05dB.

      // Hence the limits are adjusted by the operating level.

	// ReSharper disable once UseObjectOrCollectionInitializer
      var service = new GainRange();
      // Limits are delegates, so they follow operating-level changes without rebuilding the range.
      service.LowerLimit = GetLowerLimit;
      service.UpperLimit = GetUpperLimit;
      
      return service;
    }

  
    public override Boolean ConvertFormattedValueToNativeValue(Double formattedValue, out UInt16 nativeValue)
    {
		// the native value is linear in amplitude, with full scale at +26.05dB.
		var level = formattedValue + GetOperatingLevelDecibels();
		// For example, a level of +26.05 dB gives ratio 1 and word 16383, while a level of 20 dB
		// gives ratio about 0.498 and word 8159.
		var ratio = Math.Pow(10, (level - 26.05) / 20);

		// Floor truncates toward zero. A ratio above 1, that is a level over +26.05 dB, yields a
		// value greater than 16383, and Convert throws above 65535.
		nativeValue = Convert.ToUInt16(Math.Floor(MaxNativeValue * ratio));
		return true;
    }

  
    public override Boolean ConvertNativeValueToFormattedValue(UInt16 nativeValue, out double formattedValue)
    {
		// A native value of 0 gives a ratio of 0, and the log is then negative infinity.
		var ratio = Convert.ToDouble(nativeValue) / MaxNativeValue;
		var level = 26.05 + 20 * Math.Log(ratio, 10);

		formattedValue = level - GetOperatingLevelDecibels();
		return true;
    }

  
    /// <summary>
    /// The lower limit, -20dB adjusted by the operating level.
    /// </summary>
    // ReSharper disable once RedundantNameQualifier
    private Double GetLowerLimit()
    {
      // At an operating level of +4 dB the lower limit is -24 dB.
      return -20 - GetOperatingLevelDecibels();
    }

    /// <summary>
    /// The upper limit, +26.05dB adjusted by the operating level.
    /// </summary>
    private Double GetUpperLimit()
    {
		// ReSharper disable once RedundantNameQualifier
      	return 26.05 - GetOperatingLevelDecibels();
    }
}
}
