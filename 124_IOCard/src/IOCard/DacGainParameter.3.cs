using System;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IOCard;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using Dac = PRIRORA.IOCard.Dac;

namespace PRIRORA.IOCard
{
    /// <summary>
    ///     Represents the Gain device parameter of a DAC Channel.
    /// </summary>
    internal sealed class DacGainParameter : GainDeviceParameter
    {
        #region Constants
        /// <summary>
        ///     Native value that corresponds to the upper limit of the gain range.
        /// </summary>
        private const double MaxNativeValue = 16383d;
        #endregion //Constants

        #region Constructors
        /// <summary>
        ///     Initialises a new instance of the <see cref="DacGainParameter" /> class.
        /// </summary>
        /// <param name="host">
        ///     Reference to the IHostsGainParameters interface of the card that hosts the gain
        ///     device.
        /// </param>
        public DacGainParameter(IHostsGainParameters host) : base(host)
        {
            //Set gainRange Object.
            GainRange = CreateGainRange();

            // The starting formatted value is 0 dB relative to the operating level.
            InitialiseFormattedValue(0);
        }
        #endregion //Constructors

        #region Properties
        /// <summary>
        ///     Gets the name of the Parameter
        /// </summary>
        public override string Name
        {
            get { return Dac.ParameterId.Gain.ToString(); }
        }
        #endregion //Properties

        #region Methods
        /// <summary>
        ///     Creates the GainRange LookUp table data for the Gain Parameter.
        /// </summary>
        /// <returns>Returns a relevant GainRange object.</returns>
        private GainRange CreateGainRange()
        {
            // The limits are delegates rather than fixed numbers, so they follow changes in the
            // operating level.
            return new GainRange
            {
                LowerLimit = GetLowerLimit,
                UpperLimit = GetUpperLimit
            };
        }

        /// <summary>
        ///     Converts a Formatted Value to a NativeValue.
        /// </summary>
        /// <param name="formattedValue">The formatted value to be converted.</param>
        /// <param name="nativeValue">(out) The converted hardware value.</param>
        /// <returns>True.</returns>
        public override bool ConvertFormattedValueToNativeValue(double formattedValue, out ushort nativeValue)
        {
            // The formatted gain is relative to the operating level; adding the level gives an
            // absolute dB value before scaling.
            var valueDb = formattedValue + GetOperatingLevelDecibels();
            // 26.05 dB maps to full scale. For example, 6.05 dB is 20 dB below it, so v = 0.1.
            var v = Math.Pow(10, (valueDb - 26.05) / 20.0);
            // For v = 0.1 the native value is floor(1638.3) = 1638. Convert.ToUInt16 throws
            // OverflowException if the result is above 65535.
            nativeValue = Convert.ToUInt16(Math.Floor(MaxNativeValue * v));
            return true;
        }

        /// <summary>
        ///     Converts a NativeValue to a Formatted Value
        /// </summary>
        /// <param name="nativeValue">The value to be converted</param>
        /// <param name="formattedValue">(out) The converted value.</param>
        /// <returns>True.</returns>
        public override bool ConvertNativeValueToFormattedValue(ushort nativeValue, out double formattedValue)
        {
            // A native value of 0 gives d = 0 and a formatted value of negative infinity.
            var d = Convert.ToDouble(nativeValue) / MaxNativeValue;
            // This is the inverse of the forward formula. For example, native 16383 gives d = 1
            // and 26.05 dB.
            var valueDB = 26.05 + 20*Math.Log(d, 10);
            formattedValue = valueDB - GetOperatingLevelDecibels();
            return true;
        }

        /// <summary>
        ///     Finds and returns the value of the Lower Limit of the range.
        /// </summary>
        private double GetLowerLimit()
        {
            // The lower limit is -20 dB absolute, expressed relative to the current operating
            // level.
            return -20 - GetOperatingLevelDecibels();
        }

        /// <summary>
        ///     Returns the value of the Upper Limit of the Gain range.
        /// </summary>
        private double GetUpperLimit()
        {
            // The upper limit is the full-scale level of 26.05 dB, which corresponds to native
            // 16383.
            return 26.05 - GetOperatingLevelDecibels();
        }
        #endregion //Methods
    }
}
