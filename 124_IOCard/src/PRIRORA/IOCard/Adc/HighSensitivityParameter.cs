/*
 * Exposes the high sensitivity flag of one ADC gain word as a boolean device parameter that starts
 * off. A write maps the flag through the inverted encoding to a native bit and hands it to the
 * gain word while holding the word's lock. A read fetches that bit back from the gain word's
 * memory. After disposal the gain word reference is null, so both writes and reads return false.
 */
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.IOCard.Adc;

namespace PRIRORA.IOCard.Adc
{
    /// <summary>
    /// The High Sensitivity parameter of an ADC gain word.
    /// </summary>
    internal sealed class HighSensitivityParameter : InvertedBoolDeviceParameter
    {
        /// <summary>
        /// High sensitivity is off by default.
        /// </summary>
        public const bool DefaultValue = false;

        /// <summary>
        /// Cleared on disposal. SetValueInHost and GetCurrentNativeValue copy it to a local first,
        /// so a clear between the null check and the call cannot dereference null.
        /// </summary>
        private AdcGainWord gainWord;

        internal HighSensitivityParameter(AdcGainWord host) : base(host)
        {
            gainWord = host;
            InitialiseFormattedValue(DefaultValue);
        }

        public override string Name
        {
            get { return ParameterId.HighSensitivity.ToString(); }
        }

        protected override bool SetValueInHost(bool value)
        {
            var host = gainWord;
            if (null == host)
                return false;

            ushort nativeValue;
            if (!ConvertFormattedValueToNativeValue(value, out nativeValue))
                return false;

            // Holding the gain word's lock keeps this write from running while the gain word
            // handles a new memory word, which rewrites the same shared word under that lock.
            lock (host.LockObject)
            {
                if (!host.SetHighSensitivityInMemory(nativeValue))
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

        public override bool GetCurrentNativeValue(out ushort nativeValue)
        {
            nativeValue = 0;

            var host = gainWord;
            return host != null && host.ReadHighSensitivityFromMemory(out nativeValue);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                    gainWord = null;
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        public override string ToString()
        {
            return string.Format("{0}.HighSensitivityParameter[{1}]", gainWord, FormattedValue);
        }
    }
}
