using System;
using System.Collections.Generic;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Memory;
using PRIRORA.IOCard;
using Parameter = PRIRORA.SolraLor.Parameters.Parameter;
using Families = PRIRORA.SolraLor.Parameters.Families;
using Dac = PRIRORA.IOCard.Dac;

namespace PRIRORA.IOCard 
{
    /// <summary>
    ///     Extends the base Word class to Specifically handle the DAC Gain Word including the Gain and AchievedGain.
    /// </summary>
    internal sealed class DacGainWord : WordInMemory, IHostsGainParameters, IHostsDeviceParameters
    {
        #region Constants
        /// <summary>
        ///     Mask for extracting the Gain value from the memory word.
        /// </summary>
        private const ushort GainMask = 16383; // 0x3FFF; 0011 1111 1111 1111;
        #endregion //Constants

        #region ReadOnly Fields
        /// <summary>
        ///     Reference to the card driver that hosts this object.
        /// </summary>
        private readonly CardDriver cardDriver;

        /// <summary>
        ///     Index of the DAC channel within the card.
        /// </summary>
        private readonly ushort channelIndex;

        /// <summary>
        ///     Convenience Field to allow the Gain Words to be present for debugging, but not be used to set the DAC Gains.
        /// </summary>
        private readonly bool writeGainsEnabled;

        /// <summary>
        ///     Backing Field for the InputGainParameter Property.
        /// </summary>
        private readonly GainDeviceParameter inputGainParameter;

        /// <summary>
        ///     Backing field for the achieved Gain Parameter.
        /// </summary>
        private readonly AchievedGainDeviceParameter achievedGainParameter;
        #endregion ReadOnly Fields

        #region Fields
        /// <summary>
        ///     Backing field for the current value of the DAC setting in the hardware.
        /// </summary>
        private ushort currentValue;

        /// <summary>
        ///     Object to use to lock shared resources.
        /// </summary>
        private readonly object lockObject = new object();
        #endregion Fields

        #region Constructors
        /// <summary>
        ///     Initialises a new instance of the DacGainWord class.
        /// </summary>
        /// <param name="cardDriver">
        ///     Reference to the DAC Card driver that hosts this object.
        /// </param>
        /// <param name="channelIndex">Index of the DAC channel within the card.</param>
        public DacGainWord(CardDriver cardDriver, ushort channelIndex) : base(cardDriver.CardHost, FindAddress(cardDriver, channelIndex))
        {
            // The card driver is kept for the operating level and for ToString; this class never
            // clears it.
            this.cardDriver = cardDriver;
            this.channelIndex = channelIndex;
            inputGainParameter = new DacGainParameter(this);
            achievedGainParameter = new AchievedGainDeviceParameter(this, Dac.ParameterId.AchievedGain.ToString());
            // The flag is always true here, so gain writes are never skipped.
            writeGainsEnabled = true;

            // The starting word is the native form of the initial formatted gain, and it is
            // computed before InitialiseMemory, which may use Value.
            inputGainParameter.ConvertFormattedValueToNativeValue(inputGainParameter.FormattedValue, out currentValue);

            InitialiseMemory();
        }
        #endregion //Constructors

        #region Properties
        /// <summary>
        ///     Gets a dictionary of DacParameters for this instance, indexed by the value of the ParameterId enum
        ///     associated with each.
        /// </summary>
        public Dictionary<Dac.ParameterId, DeviceParameter> DeviceParametersById
        {
            // Each call builds a new dictionary around the same two parameter objects.
            get
            {
                return new Dictionary<Dac.ParameterId, DeviceParameter>
                {
                    {Dac.ParameterId.Gain, inputGainParameter},
                    {Dac.ParameterId.AchievedGain, achievedGainParameter}
                };
            }
        }

        /// <summary>
        ///     Gets the DAC Gain device parameter.
        /// </summary>
        public override DeviceParameter[] DeviceParameters
        {
            // Only the gain is listed here; the achieved gain is exposed through
            // DeviceParametersById.
            get { return new DeviceParameter[] {inputGainParameter}; }
        }

        /// <summary>
        ///     Gets the current value of the Data Word.
        /// </summary>
        public override ushort Value
        {
            get
            {
                lock (lockObject)
                {
                    return currentValue;
                }
            }
        }

        /// <summary>
        ///     Gets LockObject.
        /// </summary>
        object IHostsGainParameters.LockObject
        {
            get { return lockObject; }
        }

        /// <summary>
        ///     Gets the data word.
        /// </summary>
        public ushort DataWord
        {
            get { return Value; }
        }

        /// <summary>
        ///     Gets the source of the Operating level for the host of this gain word.
        /// </summary>
        public IProvidesOperatingLevel OperatingLevel
        {
            get { return cardDriver.CardHost.OperatingLevel; }
        }

        /// <summary>
        ///     Gets the Input gain Parameter.
        /// </summary>
        public GainDeviceParameter InputGainParameter
        {
            get { return inputGainParameter; }
        }

        /// <summary>
        ///     Gets the Achieved Gain Parameter.
        /// </summary>
        public AchievedGainDeviceParameter AchievedGainParameter
        {
            get { return achievedGainParameter; }
        }
        #endregion //Properties

        #region Methods
        /// <summary>
        ///     Finds the Address of this word in the Host's memory given the card driver and this channel's index.
        /// </summary>
        /// <param name="cardDriver">The card driver that hosts this object.</param>
        /// <param name="channelIndex">The index of this DAC channel within the card.</param>
        /// <returns>The memory address of this object.</returns>
        private static uint FindAddress(CardDriver cardDriver, ushort channelIndex)
        {
            // DAC gain words sit at offset 18 from the card base, one word per channel. For
            // example, channel 2 is at base + 20.
            return (uint) (cardDriver.AddressInHostMemory + 18 + channelIndex);
        }

        /// <summary>
        ///     Writes the supplied nativeValue to memory to effect the DAC Gain setting.
        /// </summary>
        /// <param name="nativeValue">Native value to write as the DAC gain.</param>
        /// <returns>True if Successful; otherwise false.</returns>
        bool IHostsGainParameters.SetGainInMemory(ushort nativeValue)
        {
            // When writes are disabled the call reports success, so callers see the request as
            // accepted.
            if (!writeGainsEnabled)
                return true;

            if (!CanBeWrittenTo) return false;

            
            // currentValue is assigned before the write, so it holds the new value even if
            // WriteMemory fails. This method takes no lock of its own.
            currentValue = nativeValue;

            IWritesMemory memoryWriter = MemoryWriter;

            return memoryWriter != null && memoryWriter.WriteMemory(LocalAddress, currentValue);
        }

        /// <summary>
        ///     Attempts to read the native value of the DAC Gain.
        /// </summary>
        /// <param name="nativeValue">(out) Variable to receive the read DacGain Value.</param>
        /// <returns>True if Successful; otherwise false.</returns>
        bool IHostsGainParameters.ReadGainFromMemory(out ushort nativeValue)
        {
            // The full word is returned with no masking, unlike the gain bits extracted in
            // ProcessNewWordFromMemory.
            return base.ReadValueFromMemory(out nativeValue);
        }

        /// <summary>
        ///     Processes the new data word from memory.
        /// </summary>
        /// <param name="newWord">New data word from memory.</param>
        protected override void ProcessNewWordFromMemory(ushort newWord)
        {
            // Only bits 13 to 0 hold the gain, so any upper bits are dropped before the value is
            // processed.
            ushort gainValue = (ushort) (newWord & GainMask); //Bits [13..0]

            // Important to do this outside lock, as the achievedGainValue Parameter has it's own synchronisation.
            AchievedGainParameter.ProcessNativeValue(gainValue);

            // Synchronise access to shared resource (currentValue) from here to end.
            lock (lockObject)
            {
                // If we already have a good gain value, do nothing.
                if (currentValue == newWord) return;
                // currentValue keeps the unmasked word, while the parameters receive only the
                // masked gain.
                if (InputGainParameter.ProcessNativeValue(gainValue))
                {
                    // If the gain parameter rejects the value, currentValue keeps its last
                    // accepted word.
                    currentValue = newWord;
                    return;
                }

                //Update memory with the current value, replacing the invalid value read from memory.
                if (CanBeWrittenTo)
                {
                    IWritesMemory memoryWriter = MemoryWriter;

                    // Writing the last accepted word back restores memory after a rejected value.
                    if (memoryWriter != null) memoryWriter.WriteMemory(LocalAddress, currentValue);
                }
            }
        }

        /// <summary>
        ///     Release All unmanaged resources owned by this instance, and optionally any Managed resources. Disposes the
        ///     InputGainParameter and the AchievedGainParameter.
        /// </summary>
        /// <param name="disposing">
        ///     True to release both managed and unmanaged resources; false to release only unmanaged
        ///     resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // These parameters are the same objects that DacChannel receives and disposes,
                    // so each may be disposed twice.
                    inputGainParameter.Dispose();
                    achievedGainParameter.Dispose();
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
            // cardDriver is not cleared by Dispose, so this stays usable after disposal.
            return string.Format("{0}.Dac[{1}]GainWord[@{2}][v:{3}]", cardDriver, channelIndex, LocalAddress, currentValue);
        }

        /// <summary>
        ///     Gets the family for the ParameterValues that this interface is associated with.
        /// </summary>
        Families IHostsDeviceParameters.Family
        {
            // Both gain words report the Analogue family for their network parameters.
            get { return Families.Analogue; }
        }
        #endregion
    }
}
