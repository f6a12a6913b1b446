namespace PRIRORA.IOCard
{
    using System.Collections.Generic;

    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Memory;
    using PRIRORA.IODevice.Memory.BlockOfMemory;
    using PRIRORA.IODevice.Parameter;
    using PRIRORA.NetworkTypes;
    using PRIRORA.IOCard;
    using PRIRORA.IOCard.Dac;

    /// <summary>
    /// Access to the gain memory word for a particular instance of DAC on a board,
    /// as well as storage for the corresponding gain parameters.
    /// </summary>
    internal sealed class DacGainWord : WordInMemory
        , IHostsGainParameters, IHostsDeviceParameters
    {
        /// <summary>
        /// The gain is held in bits 13..0 of the word.
        /// </summary>
        private const ushort GainMask = 0x3fff;

        // Property variables
        private readonly CardDriver cardDriver;
        private readonly ushort dacIndex;
        private readonly bool canWrite;

        // The value - protected by lockObject
        private ushort wordValue;

        // Locks the word value and the hardware device
        private readonly object lockObject = new object();

        // DeviceParameter variables
        private readonly GainDeviceParameter gainParameter;
        private readonly AchievedGainDeviceParameter achievedGainParameter;

        /// <summary>
        /// Constructor
        /// </summary>
        public DacGainWord(CardDriver cardDriver, ushort index)
            : base(cardDriver.CardHost, GetAddress(cardDriver, index))
        {
            this.cardDriver = cardDriver;
            this.dacIndex = index;
            this.gainParameter = new DacGainParameter(this);
            this.achievedGainParameter = new AchievedGainDeviceParameter(this, ParameterId.AchievedGain.ToString());
            // When canWrite is false, writes report success without touching memory.
            this.canWrite = true;

            // Set the actual gain from here
            this.gainParameter.ConvertFormattedValueToNativeValue(this.gainParameter.FormattedValue, out var nativeGain);
            // Seeds the cached word from the default gain before InitialiseMemory runs.
            this.wordValue = nativeGain;

            this.InitialiseMemory();
        }

        private static uint GetAddress(CardDriver cardDriver, ushort index)
        {
            // DAC gain words follow one per index, starting 18 words past the card's base address;
            // ADC gain words start at offset 2.
            return (uint)(cardDriver.AddressInHostMemory + 18 + index);
        }

        /// <summary>
        /// Gets a map, indexed by ParameterId, from parameter id to the corresponding
        /// DeviceParameter for all device parameters in this word.
        /// </summary>
        public Dictionary<ParameterId, DeviceParameter> ParametersById
        {
            get
            {
                // A new dictionary is built on each call; DacIO keeps the one it receives.
                return new Dictionary<ParameterId, DeviceParameter>
                {
                    { ParameterId.Gain, this.gainParameter },
                    { ParameterId.AchievedGain, this.achievedGainParameter }
                };
            }
        }

        /// <summary>
        /// Gets the device parameters this object contains imeplenting
        /// the IHostsDeviceParameters interface
        /// </summary>
        public override DeviceParameter[] DeviceParameters => new DeviceParameter[] { this.gainParameter };

        /// <summary>
        /// Gets the current value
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

        #region IHostsGainParameters Members
        /// <summary>
        /// Gets the object that should be locked when processing gain parameters.
        /// Required by the IHostsGainParameters interface.
        /// </summary>
        object IHostsGainParameters.LockObject => this.lockObject;

        /// <summary>
        /// Gets the current gain value from this class.
        /// </summary>
        public ushort CurrentGain => this.Value;

        /// <summary>
        /// Gets the OperatingLevel provider, as required by the IHostsGainParameters interface.
        /// </summary>
        public IProvidesOperatingLevel OperatingLevel => this.cardDriver.CardHost.OperatingLevel;

        /// <summary>
        /// Gets the InputGainParameter.
        /// </summary>
        public GainDeviceParameter InputGainParameter => this.gainParameter;

        /// <summary>
        /// Gets the AchievedInputGainParameter.
        /// </summary>
        public AchievedGainDeviceParameter AchievedGainParameter => this.achievedGainParameter;

        /// <summary>
        /// Called when a gain parameter value has changed and the native value
        /// should be set in memory.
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

            this.wordValue = nativeValue;
            // A null MemoryWriter counts as a failed write, but wordValue has already been
            // updated.
            if (!(this.MemoryWriter?.WriteMemory(this.LocalAddress, this.wordValue) ?? false))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the current gain from memory into variable given as an out
        /// parameter. Required by IHostsGainParameters
        /// </summary>
        bool IHostsGainParameters.ReadGainFromMemory(out ushort nativeValue)
        {
            return this.ReadValueFromMemory(out nativeValue);
        }
        #endregion

        /// <summary>
        /// Process a new value from memory
        /// </summary>
        protected override void ProcessNewWordFromMemory(ushort newWord)
        {
            // The achieved gain is updated before taking the lock.
            ushort nativeGain = (ushort)(newWord & GainMask);
            // The achieved gain always follows the hardware, even when the word is unchanged or
            // rejected.
            this.AchievedGainParameter.ProcessNativeValue(nativeGain);
            lock (this.lockObject)
            {
                // Compares the whole word, including the bits outside GainMask.
                if (this.wordValue == newWord)
                {
                    return;
                }

                // We'll write the value to memory in this method
                if (this.InputGainParameter.ProcessNativeValue(nativeGain))
                {
                    this.wordValue = newWord;
                    return;
                }

                if (this.CanBeWrittenTo)
                {
                    this.MemoryWriter?.WriteMemory(this.LocalAddress, this.wordValue);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    this.gainParameter.Dispose();
                    this.achievedGainParameter.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }


        public override string ToString()
        {
            return $"{this.cardDriver}.Dac[{this.dacIndex}]GainWord[@{this.LocalAddress}][v:{this.wordValue}]";
        }

        PRIRORA.SolraLor.Parameters.Families IHostsDeviceParameters.Family => PRIRORA.SolraLor.Parameters.Families.ADC;
    }
}
