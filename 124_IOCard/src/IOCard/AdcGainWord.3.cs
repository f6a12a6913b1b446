namespace PRIRORA.IOCard
{
    using System.Collections.Generic;
    using System.Diagnostics;

    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Memory;
    using PRIRORA.IODevice.Memory.BlockOfMemory;
    using PRIRORA.IODevice.Parameter;
    using PRIRORA.SolraLor.Parameters;
    using PRIRORA.IOCard;
    using PRIRORA.IOCard.Adc;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Access to the gain memory word for a particular instance of ADC on a board,
    /// as well as storage for the corresponding gain parameters.
    /// </summary>
    internal sealed class AdcGainWord : WordInMemory
        , IHostsGainParameters, IHostsDeviceParameters
    {
        /// <summary>
        /// Set when high sensitivity is off, because the parameter is inverted: true is written as
        /// 0.
        /// </summary>
        private const ushort HighSensitivityBit = 0x4000;      // b14
        private const ushort GainMask = 0x3fff;                // b13..0

        private CardDriver cardDriver;

        private readonly ushort adcIndex;
        private readonly bool canWrite;

        // The read and write lock and the value
        readonly object lockObject = new object();

        private ushort wordValue;

        #region Device Parameter Variables
        private readonly HighSensitivityParameter highSensitivityParameter;
        private readonly GainParameter gainParameter;
        private readonly AchievedGainDeviceParameter achievedGainParameter;
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        internal AdcGainWord(CardDriver cardDriver, ushort index)
            : base(cardDriver.CardHost, GetAddress(cardDriver, index))
        {
            this.cardDriver = cardDriver;
            this.adcIndex = index;
            this.highSensitivityParameter = new HighSensitivityParameter(this);
            this.gainParameter = new GainParameter(this);
            // Typed as AchievedGainDeviceParameter but built as the input variant.
            this.achievedGainParameter = new AchievedInputGainDeviceParameter(this,
                ParameterId.AchievedGain.ToString());
            this.canWrite = true;

            // Initialise the gain from here
            this.gainParameter.ConvertFormattedValueToNativeValue(
                    this.gainParameter.FormattedValue, out var nativeGain);
            this.highSensitivityParameter.ConvertFormattedValueToNativeValue(
                this.highSensitivityParameter.FormattedValue, out var nativeHighSensitivity);
            // With high sensitivity at its default false, the native value is 1, so bit 14 is set
            // in the initial word.
            this.wordValue = CombineWord(nativeGain, nativeHighSensitivity);

            this.InitialiseMemory();
        }


        /// <summary>
        /// Gets the device parameters this object contains implementing
        /// the IHostsDeviceParameters interface
        /// </summary>
        public override DeviceParameter[] DeviceParameters => new DeviceParameter[] { this.gainParameter, this.achievedGainParameter, this.highSensitivityParameter };


        /// <summary>
        /// Gets the current value.
        /// </summary>
        public override ushort Value
        {
            get
            {
                lock (this.lockObject)
                {
                    return this.wordValue;
                }
            }
        }


        #region IHostsGainParameters Implementation
        /// <summary>
        /// Gets the threading lock required by the IHostsGainParameters interface.
        /// </summary>
        public object LockObject => this.lockObject;

        /// <summary>
        /// Gets the OperatingLevel provider instance from the card host.
        /// required by the IHostsGainParameters interface.
        /// </summary>
        public IProvidesOperatingLevel OperatingLevel => this.cardDriver?.CardHost.OperatingLevel;

        /// <summary>
        /// Gets the GainParameter.
        /// </summary>
        public GainDeviceParameter InputGainParameter => this.gainParameter;

        /// <summary>
        /// Gets the AchievedInputGainParameter.
        /// </summary>
        public AchievedGainDeviceParameter AchievedGainParameter => this.achievedGainParameter;
        #endregion

        /// <summary>
        /// Gets a map, indexed by ParameterId, from parameter id to the corresponding
        /// DeviceParameter for all device parameters in this word.
        /// </summary>
        public Dictionary<ParameterId, DeviceParameter> ParametersById
        {
            get
            {
                return new Dictionary<ParameterId, DeviceParameter>
                {
                    { ParameterId.Gain, this.gainParameter },
                    { ParameterId.AchievedGain, this.achievedGainParameter },
                    { ParameterId.HighSensitivity, this.highSensitivityParameter },
                };
            }
        }

        private static ushort CombineWord(ushort gain, ushort highSensitivity)
        {
            // Any nonzero native value sets bit 14; the gain is assumed to fit in GainMask.
            if (highSensitivity == 0)
            {
                return gain;
            }

            return (ushort)(gain | HighSensitivityBit);
        }

        private static ushort GetHighSensitivityBits(ushort word)
        {
            // Returns 0 or 0x4000, never 1. The inverted conversion only tests for zero, so either
            // nonzero value reads as false.
            return (ushort)(word & HighSensitivityBit);
        }

        private static ushort GetGainBits(ushort word)
        {
            return (ushort)(word & GainMask);
        }

        /// <summary>
        /// ADC gain words are one per index, starting two words past the card's base address.
        /// </summary>
        private static uint GetAddress(CardDriver cardDriver, ushort index)
        {
            return (uint)(cardDriver.AddressInHostMemory + 2 + index);
        }

        /// <summary>
        /// Set the high sensitivity
        /// </summary>
        /// <returns>True if successful, otherwise false.</returns>
        public bool SetHighSensitivityInMemory(ushort nativeValue)
        {
            if (!this.canWrite)
            {
                return true;
            }

            if (!this.CanBeWrittenTo)
            {
                return false;
            }

            // Keeps the gain bits and replaces only bit 14. Callers hold LockObject.
            this.wordValue = CombineWord(GetGainBits(this.wordValue), nativeValue);
            return this.WriteCurrentValueToMemory();
        }

        /// <summary>
        /// Get the high sensitivity from memory
        /// </summary>
        public bool ReadHighSensitivityFromMemory(out ushort nativeValue)
        {
            nativeValue = 0;
            if (!this.ReadValueFromMemory(out var word))
            {
                return false;
            }

            nativeValue = GetHighSensitivityBits(word);
            return true;
        }

        /// <summary>
        /// Set the value of root word from the setting
        /// </summary>
        /// <returns>True if success.</returns>
        private bool ProcessHighSensitivity(ushort nativeValue)
        {
            // If the parameter rejects the value, the cached word is left as it was so the caller
            // can write it back.
            if (!this.highSensitivityParameter.ProcessNativeValue(nativeValue))
            {
                return false;
            }

            this.wordValue = CombineWord(GetGainBits(this.wordValue), nativeValue);
            return true;
        }

        #region IHostsGainParameters Members
        /// <summary>
        /// Called when a gain parameter value has changed and the native value
        /// should be set in memory
        /// </summary>
        /// <returns>True if the write was successful.</returns>
        bool IHostsGainParameters.SetGainInMemory(ushort nativeValue)
        {
            if (!this.canWrite)
            {
                return true;
            }

            if (!this.CanBeWrittenTo)
            {
                return false;
            }

            this.wordValue = CombineWord(nativeValue, GetHighSensitivityBits(this.wordValue));
            return this.WriteCurrentValueToMemory();
        }

        /// <summary>
        /// Gets the current gain from memory into variable given as an out parameter.
        /// Required by IHostsGainParameters.
        /// </summary>
        bool IHostsGainParameters.ReadGainFromMemory(out ushort nativeValue)
        {
            nativeValue = 0;
            if (!this.ReadValueFromMemory(out var word))
            {
                return false;
            }

            nativeValue = GetGainBits(word);
            return true;
        }

        /// <summary>
        /// Set the gain in memory.
        /// </summary>
        /// <returns>True if successful, otherwise false.</returns>
        private bool ProcessGain(ushort nativeValue)
        {
            if (!this.gainParameter.ProcessNativeValue(nativeValue))
            {
                return false;
            }

            // Keeps the current high-sensitivity bit and replaces only the gain bits.
            this.wordValue = CombineWord(nativeValue, GetHighSensitivityBits(this.wordValue));
            return true;
        }
        #endregion


        /// <summary>
        /// Process a new value from memory
        /// </summary>
        protected override void ProcessNewWordFromMemory(ushort newWord)
        {
            this.Trace.TraceEvent(TraceEventType.Verbose, 0, $"{this} ProcessNewWordFromMemory({newWord})");

            ushort highSensitivity = GetHighSensitivityBits(newWord);
            ushort gain = GetGainBits(newWord);
            lock (this.lockObject)
            {
                // Both halves are processed before deciding, so one write-back restores both
                // rejected fields together.
                bool writeBack = !this.ProcessHighSensitivity(highSensitivity);
                // The achieved gain always takes the hardware value, whether or not the requested
                // gain accepts it.
                this.AchievedGainParameter.ProcessNativeValue(gain);

                // We'll write the value to memory in this method
                if (!this.ProcessGain(gain))
                {
                    writeBack = true;
                }

                if (writeBack)
                {
                    // Pushes the cached word back over the rejected hardware value; the write
                    // result is not checked.
                    this.WriteCurrentValueToMemory();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Cleared after base disposal; OperatingLevel uses ?. to tolerate this.
            this.cardDriver = null;
        }


        public override string ToString()
        {
            return $"{this.cardDriver}.Adc[{this.adcIndex}]GainWord[@{this.LocalAddress}][v:{this.wordValue}]";
        }

        PRIRORA.SolraLor.Parameters.Families IHostsDeviceParameters.Family => PRIRORA.SolraLor.Parameters.Families.ADC;
    }
}
