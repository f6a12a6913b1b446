using System;
using System.Diagnostics;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.IOCard;
using Parameter = PRIRORA.SolraLor.Parameters.Parameter;
using BoolParameter = PRIRORA.SolraLor.Parameters.BoolParameter;
using Adc = PRIRORA.IOCard.Adc;

namespace PRIRORA.IOCard
{
    /// <summary>
    ///     Representing the "High Sensitivity" parameter, which is repsponsible for the enabling and disabling of
    ///     high sensitivity mode in a specific channel of a Universal Preamp.
    /// </summary>
    internal sealed class HighSensitivityParameter : PreampParameter
    {
        #region Constructors
        internal HighSensitivityParameter(AdcGainWord gainWord) : base(gainWord)
        {
            // The typed reference is kept because the sensitivity read and write calls exist only
            // on AdcGainWord.
            this.gainWord = gainWord;

            // The default is false, which is not sensitive and native value 1.
            InitialiseFormattedValue(DefaultFormattedValue);
        }
        #endregion //Constructors

        #region Properties
        /// <summary>
        ///     Gets the name of this parameter suitable for display.
        /// </summary>
        public override string Name
        {
            get { return Adc.ParameterId.HighSensitivity.ToString(); }
        }
        #endregion //Properties

        #region Methods
        /// <summary>
        ///     Writes the native equivalent of the supplied value to the supplied location in memory.
        /// </summary>
        /// <param name="value">true if high sensitivity; false if low.</param>
        /// <returns>true if Successful; otherwise false.</returns>
        protected override bool SetValueInHost(bool value)
        {
            // The reference is copied to a local so that Dispose clearing the field cannot cause a
            // null reference midway.
            AdcGainWord host = gainWord;
            if (null == host) return false;

            ushort nativeValue;
            if (!ConvertFormattedValueToNativeValue(value, out nativeValue))
                return false;

            // The gain word's lock is taken here because SetHighSensitivityInMemory changes the
            // shared currentValue without locking.
            lock (host.LockObject)
            {
                if (!host.SetHighSensitivityInMemory(nativeValue))
                {
                    Trace.TraceEvent(TraceEventType.Warning, 0,
                        "{0} SetValueInHardware({1}): FAILED to set memory to {1}", this, value);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        ///     Builds a network parameter that represents this ADC parameter and assigns it to the relevant property.
        /// </summary>
        public override void BuildNetParameter()
        {
            // The network parameter is a bool and is named after the ParameterId.
            NetParameter = new BoolParameter(Name, this);
        }

        /// <summary>
        ///     Gets the current raw value of the device parameter.
        /// </summary>
        /// <param name="nativeValue">(out) Variable to receive the native value.</param>
        /// <returns>True if the nativeValue could be read from memory; otherwise false.</returns>
        public override bool GetCurrentNativeValue(out ushort nativeValue)
        {
            nativeValue = 0;
            AdcGainWord host = gainWord;
            // When the word has been released this returns false, and nativeValue stays 0.
            return host != null && host.ReadHighSensitivityFromMemory(out nativeValue);
        }

        /// <summary>
        ///     Release All unmanaged resources owned by this instance, and optionally any Managed resources. Releases reference to
        ///     the gain word.
        /// </summary>
        /// <param name="disposing">
        ///     True to release both Managed and unmanaged resources;
        ///     false to release only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Releasing the reference makes later reads and writes return false instead of
                    // reaching a disposed word.
                    gainWord = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        ///     Builds a string representing this instance
        /// </summary>
        /// <returns>
        ///     String representing this instance
        /// </returns>
        public override string ToString()
        {
            return string.Format("{0}.HighSensitivityParameter[{1}]", gainWord, FormattedValue);
        }
        #endregion

        #region Fields
        public const bool DefaultFormattedValue = false;

        /// <summary>
        ///     Reference to the AdcGainWord object that owns the WordInMemory that defines High Sensitivity state.
        /// </summary>
        private AdcGainWord gainWord;
        #endregion
    }

    /// <summary>
    ///     Abstract class to represent those Device parameters heavily dependant on the card and channel index
    ///     of the Universal Preamp, the cards constituent Channel Preamps rely on these values to configure their data word so
    ///     that the correct data is sent to the correct ADC.
    /// </summary>
    internal abstract class PreampParameter : BoolDeviceParameter
    {
        #region Constructors
        protected PreampParameter(IHostsDeviceParameters host) : base(host)
        {
        }
        #endregion //Constructors

        #region Methods
        /// <summary>
        ///     Converts the supplied 16-bit nativeValue to this host parameter's value type.
        /// </summary>
        /// <param name="nativeValue">The unsigned 16-bit value to convert.</param>
        /// <param name="formattedValue">(out) The converted value.</param>
        /// <returns>True if the conversion is successful; otherwise false.</returns>
        public override bool ConvertNativeValueToFormattedValue(ushort nativeValue, out bool formattedValue)
        {
            // The logic is inverted: native 0 means true (sensitive), and any non-zero value, such
            // as 1 or 16384, means false.
            formattedValue = nativeValue == 0;
            return true;
        }

        /// <summary>
        ///     Converts the supplied formattedValue to the 16-bit native value.
        /// </summary>
        /// <param name="formattedValue">The value to convert.</param>
        /// <param name="nativeValue">(out) The converted value.</param>
        /// <returns>True if the conversion is successful; otherwise false.</returns>
        public override bool ConvertFormattedValueToNativeValue(bool formattedValue, out ushort nativeValue)
        {
            // true writes 0 and false writes 1; the gain word turns 1 into bit 14.
            nativeValue = (ushort)(formattedValue ? 0 : 1);
            return true;
        }
        #endregion
    }
}
