/*
 * Represents the high-sensitivity flag of one ADC gain word, using the inverted mapping so that
 * true means native 0 (bit 14 clear). Writes go through the gain word under its lock, and reads
 * take the bit straight from memory. The default of false leaves the bit set.
 */
using PRIRORA.IODevice.Parameter;
using PRIRORA.IOCard.Adc;
using System.Diagnostics;

namespace PRIRORA.IOCard
{
    sealed class HighSensitivityParameter : InvertedBoolDeviceParameter
    {
        public const bool DefaultValue = false;

        AdcGainWord gainWord;

        internal HighSensitivityParameter(AdcGainWord host)
            : base(host)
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
            var card = gainWord;
            // The gain word is read into a local once; after disposal it is null and the set
            // fails.
            if (card == null)
            {
                return false;
            }

            ushort value2;
            if (!this.ConvertFormattedValueToNativeValue(value, out value2))
            {
                return false;
            }

            // ProcessNewWordFromMemory takes the same lock, so this write cannot interleave with
            // processing of an incoming word.
            lock (card.LockObject)
            {
                if (!card.SetHighSensitivityInMemory(value2))
                {
                    Trace.TraceEvent(TraceEventType.Warning, 0, "{0} SetValueInHardware({1}): FAILED to set memory to {1}", this, value);
                    return false;
                }
            }
            return true;
        }

        public override void BuildNetParameter()
        {
            NetParameter = new PRIRORA.SolraLor.Parameters.BoolParameter(Name, this);
        }

        public override bool GetCurrentNativeValue(out ushort nativeValue)
        {
            nativeValue = 0;
            var localCard = gainWord;
            // The native value comes back as 0 or 0x4000, which the inverted conversion reads as
            // true or false.
            return localCard != null && localCard.ReadHighSensitivityFromMemory(out nativeValue);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Clearing the link makes later sets and reads fail instead of reaching a
                    // disposed word.
                    gainWord = null;
                }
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
