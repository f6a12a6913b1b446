/*
 * Maps the High-Sensitivity flag of an ADC gain word to a boolean device parameter with inverted
 * logic: native 0 means true and any nonzero native value means false. Writes go through the gain
 * word's SetHighSensitivityInMemory while holding the word's lock. Reads go through
 * ReadHighSensitivityFromMemory. Dispose drops the reference to the word, after which both reads
 * and writes return false.
 */
using System;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.IOCard.Adc
{
    /// <summary>
    ///   The "High Sensitivity" flag of an ADC Gain Word.
    /// </summary>
    internal sealed class HighSensitivityParameter : InvertedBoolParameter
    {
        /// <summary>
        /// Under the inverted mapping false converts to native 1, so by default the
        /// High-Sensitivity bit is packed as set.
        /// </summary>
        public const bool DefaultValue = false;

        #region Constructors

        internal HighSensitivityParameter(AdcGainWord gainWord)
            : base(gainWord)
        {
            adcGainWord = gainWord;
            InitialiseFormattedValue(DefaultValue);
        }

        #endregion

        #region Overrides of DeviceParameterBase<bool>

        public override string Name
        {
            get { return ParameterId.HighSensitivity.ToString(); }
        }

        #region Overrides of BoolDeviceParameter

        protected override bool SetValueInHost(bool value)
        {
            // The field is copied to a local so that a concurrent Dispose clearing it cannot leave
            // a null between the check and its use.
            AdcGainWord gainWord = adcGainWord;
            if (gainWord == null)
            {
                return false;
            }
            ushort nativeValue;
            if (!ConvertFormattedValueToNativeValue(value, out nativeValue))
            {
                return false;
            }
            // The gain word's lock keeps this read-modify-write of the word from interleaving with
            // ProcessNewWordFromMemory, which takes the same lock.
            lock (gainWord.LockObject)
            {
                if (!gainWord.SetHighSensitivityInMemory(nativeValue))
                {
                    Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "{0} SetValueInHardware({1}): FAILED to set memory to {1}", this, value);
                    return false;
                }
            }

            return true;
        }

        public override void BuildNetParameter()
        {
            NetParameter = new BoolParameter(Name, this);
        }

        #endregion

        #endregion

        #region Overrides of DeviceParameterBase<bool>

        /// <summary>
        /// Returns false once disposed. Otherwise the native value is the masked flag bit, 0 or
        /// nonzero, which the inverted conversion turns into true or false.
        /// </summary>
        public override bool GetCurrentNativeValue(out ushort nativeValue)
        {
            nativeValue = 0;
            AdcGainWord gainWord = adcGainWord;
            return gainWord != null && gainWord.ReadHighSensitivityFromMemory(out nativeValue);
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    adcGainWord = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #region Overrides of Object

        /// <summary>
        ///   Provides a string representation of this object.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // After Dispose the gain word is null, and string.Format renders it as an empty
            // string.
            return string.Format("{0}.HighSensitivityParameter[{1}]", adcGainWord, FormattedValue);
        }

        #endregion

        #region member fields

        private AdcGainWord adcGainWord;

        #endregion
    }

    /// <summary>
    ///   Common base class for inverted Logic type <see cref = "IParameter" /> objects.
    /// </summary>
    internal abstract class InvertedBoolParameter : BoolDeviceParameter
    {
        #region Constructors

        protected InvertedBoolParameter(IHostsDeviceParameters host)
            : base(host)
        {
        }

        #endregion

        /// <summary>
        /// Any nonzero native value, such as the masked 0x4000 flag bit read from the word, gives
        /// false; only 0 gives true.
        /// </summary>
        public override bool ConvertNativeValueToFormattedValue(ushort nativeValue, out bool formattedValue)
        {
            formattedValue = (nativeValue == 0);
            return true;
        }

        public override bool ConvertFormattedValueToNativeValue(bool formattedValue, out ushort nativeValue)
        {
            // Both conversions accept every input, so they always return true.
            nativeValue = formattedValue ? (ushort) 0 : (ushort) 1;
            return true;
        }
    }
}
