/*
 * Maps a boolean high-sensitivity flag onto bit 0x4000 of a card ADC gain word owned by
 * SolutionFactoryEditorSerializer: true becomes native 0, which leaves the bit clear, and false
 * becomes 1, which sets it. Writes go through the owner under its lock; reads return the masked
 * bit, 0 or 0x4000, which the base converts back, with 0 giving true.
 */
using System.Diagnostics;
using PRIRORA.IOCard.Adc;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.IOCard
{
    /// <summary>
    /// High-sensitivity flag of a card ADC gain word.
    /// </summary>
    /// <remarks>
    /// The flag is stored 'active low' in the sensitivity bit of the host's memory word.
    /// </remarks>
    internal sealed class VectorTableEditorSerializer : CommandProviderEditorSerializer
    {
        public const bool DISABLED = false;
        /// <summary>
        /// Cleared on dispose; every host call afterwards returns false.
        /// </summary>
        SolutionFactoryEditorSerializer owner;

        /// <summary>
        /// Constructor
        /// </summary>
        internal VectorTableEditorSerializer(SolutionFactoryEditorSerializer host)
            : base(host)
        {
            this.owner = host;
            InitialiseFormattedValue(false);
        }

        public override string Name => ParameterId.HighSensitivity.ToString();

        protected override bool SetValueInHost(bool value)
        {
            SolutionFactoryEditorSerializer host = owner;
            if (host == null) return false;

            ushort nativeValue;
            if (!ConvertFormattedValueToNativeValue(value, out nativeValue)) return false;

            // Holds the owner's lock, since SetSensitivityInMemory rewrites the shared word
            // without locking it itself.
            lock (host.LockObject)
            {
                if (!host.SetSensitivityInMemory(nativeValue))
                {
                    Trace.TraceEvent(TraceEventType.Warning, 0, "{0} SetValueInHardware({1}): FAILED to set memory to {1}", this, value);
                    return false;
                }
            }

            return true;
        }

        public override void BuildNetParameter()
        {
            NetParameter = new BoolParameter(this.Name, this);
        }

        public override bool GetCurrentNativeValue(out ushort nativeValue)
        {
            nativeValue = 0;
            SolutionFactoryEditorSerializer host = owner;
            if (host == null) return false;

            // nativeValue comes back as 0 or 0x4000; only zero converts to true.
            return host.ReadSensitivityFromMemory(out nativeValue);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing) owner = null;
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        public override string ToString()
        {
            // After dispose owner is null and prints as empty.
            return $@"{owner}.HighSensitivityParameter[{FormattedValue}]";
        }
    }
}
