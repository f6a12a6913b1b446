namespace PRIRORA.IOCard
{
    using System.Diagnostics;
    
    using PRIRORA.IOCard;
    using PRIRORA.IOCard.Adc;
    using PRIRORA.SolraLor.Parameters;

    /// <summary>
    /// Represents an ADC 'High Sensitivity' parameter.
    /// </summary>
    internal sealed class HighSensitivityParameter : InvertedBoolDeviceParameter
    {
        /// <summary>
        /// Cleared on dispose; every use copies it to a local and checks for null.
        /// </summary>
        private AdcGainWord gainWord;

        /// <summary>
        /// The default false is written as native 1, which sets bit 14.
        /// </summary>
        public const bool DefaultValue = false;

        /// <summary>
        /// Constructor
        /// </summary>
        internal HighSensitivityParameter(AdcGainWord gainWord)
            : base(gainWord)
        {
            this.gainWord = gainWord;
            this.InitialiseFormattedValue(DefaultValue);
        }

        /// <summary>
        /// Gets the name of this parameter. Implementing the DeviceParameter interface.
        /// </summary>
        public override string Name => ParameterId.HighSensitivity.ToString();

        /// <summary>
        /// Called when the high sensitivity formatted value has changed and the native value
        /// should be set in memory.
        /// </summary>
        /// <returns>True if the write was successful.</returns>
        protected override bool SetValueInHost(bool value)
        {
            AdcGainWord word = this.gainWord;
            if (word == null)
            {
                return false;
            }

            if (!this.ConvertFormattedValueToNativeValue(value, out var nativeValue))
            {
                return false;
            }

            // Takes the word's lock so the read-modify-write of the shared gain word does not
            // interleave with a gain update.
            lock (word.LockObject)
            {
                if (word.SetHighSensitivityInMemory(nativeValue))
                {
                    return true;
                }

                this.Trace.TraceEvent(TraceEventType.Warning, 0, $"{this} SetValueInHardware({value}): FAILED to set memory to {value}");
                return false;
            }
        }

        /// <summary>
        /// Build the Net parameter for the high sensitivity parameter.
        /// </summary>
        public override void BuildNetParameter()
        {
            this.NetParameter = new BoolParameter(
                this.Name, this);
        }

        /// <summary>
        /// Get value from memory
        /// </summary>
        public override bool GetCurrentNativeValue(out ushort nativeValue)
        {
            nativeValue = 0;
            AdcGainWord word = this.gainWord;
            if (word == null)
            {
                return false;
            }
            // Returns raw bit 14, 0 or 0x4000; the inverted conversion maps 0 to true.
            return word.ReadHighSensitivityFromMemory(out nativeValue);
        }


        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    this.gainWord = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }


        public override string ToString()
        {
            return $"{this.gainWord}.HighSensitivityParameter[{this.FormattedValue}]";
        }
    }
}
