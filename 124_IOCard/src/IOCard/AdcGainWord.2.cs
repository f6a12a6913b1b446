using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Memory;
using PRIRORA.IOCard;
using Parameter = PRIRORA.SolraLor.Parameters.Parameter;
using Families = PRIRORA.SolraLor.Parameters.Families;
using Adc = PRIRORA.IOCard.Adc;

namespace PRIRORA.IOCard
{
    /// <summary>
    ///     Class for the ADC Gain Word including the Gain and AchievedGain.
    /// </summary>
    internal sealed class AdcGainWord : WordInMemory, IHostsGainParameters, IHostsDeviceParameters
    {
        #region Constants
        /// <summary>
        ///     Mask bit for the HighSensitivity Option.
        /// </summary>
        private const ushort HighSensitivityMask = 0x4000; // 0100 0000 0000 0000;

        /// <summary>
        ///     Mask for extracting the Gain value from the memory word.
        /// </summary>
        private const ushort GainMask = 16383; // 0x3FFF; 0011 1111 1111 1111;
        #endregion

        #region Fields

        /// <summary>
        ///     Reference to the card driver that hosts this object.
        /// </summary>
        private CardDriver cardDriver;

        /// <summary>
        ///     Field for the Input Gain ChannelIndex.
        /// </summary>
        private readonly ushort channelIndex;

        /// <summary>
        ///     Convenience Field to allow the Gain Words to be present for debugging, but not be used to set the ADC Gains.
        /// </summary>
        private readonly bool writeGainsEnabled;

        /// <summary>
        ///     Backing field for the HighSensitivity Parameter.
        /// </summary>
        private readonly HighSensitivityParameter highSensitivityParameter;

        /// <summary>
        ///     Backing field for the InputGainParameter Property.
        /// </summary>
        private readonly Adc.GainParameter inputGainParameter;

        /// <summary>
        ///     Backing field for the AchievedGainParameter Property.
        /// </summary>
        private readonly AchievedGainDeviceParameter achievedGainParameter;

        /// <summary>
        ///     Backing field for the current value of the data word.
        /// </summary>
        private ushort currentValue;

        /// <summary>
        ///     Object to use to lock shared resources.
        /// </summary>
        private readonly object lockObject = new object();
        #endregion Fields

        #region Constructors
        /// <summary>
        ///     Initialises a new instance of the AdcGainWord class.
        /// </summary>
        /// <param name="cardDriver">
        ///     Reference to the ADC Card driver that hosts this object.
        /// </param>
        /// <param name="channelIndex">Index of the ADC channel within the card.</param>
        internal AdcGainWord(CardDriver cardDriver, ushort channelIndex)
            : base(cardDriver.CardHost, FindAddress(cardDriver, channelIndex))
        {
            // The card driver is cleared on Dispose, so OperatingLevel and ToString must cope with
            // null.
            this.cardDriver = cardDriver;
            this.channelIndex = channelIndex;
            highSensitivityParameter = new HighSensitivityParameter(this);
            inputGainParameter = new Adc.GainParameter(this);
            // The achieved gain uses the ADC-specific type but is stored through its base type.
            achievedGainParameter = new Adc.AchievedInputGainDeviceParameter(this, Adc.ParameterId.AchievedGain.ToString());

            // The flag is always true here, so gain and sensitivity writes are never skipped.
            writeGainsEnabled = true;

            ushort gainValue;
            // The gain and sensitivity parameters are created first, because their initial values
            // give the starting word.
            inputGainParameter.ConvertFormattedValueToNativeValue(inputGainParameter.FormattedValue, out gainValue);

            ushort highSensitivityValue;
            // With the default false, PreampParameter gives native 1, so the starting word has bit
            // 14 set.
            highSensitivityParameter.ConvertFormattedValueToNativeValue(highSensitivityParameter.FormattedValue,
                                                                        out highSensitivityValue);

            // The starting word is built before InitialiseMemory, so the first write holds both
            // fields.
            currentValue = ComposeWord(gainValue, highSensitivityValue);

            InitialiseMemory();
        }
        #endregion //Constructors

        #region Properties
        /// <summary>
        ///     Gets the DeviceParameters that are accessed from the DataWord.
        /// </summary>
        public override DeviceParameter[] DeviceParameters
        {
            // All three parameters read from this one word, so writes to any of them must keep the
            // other fields.
            get { return new DeviceParameter[] {inputGainParameter, achievedGainParameter, highSensitivityParameter}; }
        }

        /// <summary>
        ///     Gets the current value of the Data Word.
        /// </summary>
        public override ushort Value
        {
            get
            {
                // The same lock is shared with HighSensitivityParameter, and
                // ProcessNewWordFromMemory takes it too.
                lock (lockObject)
                {
                    return currentValue;
                }
            }
        }

        /// <summary>
        ///     Gets an object for synchronising access to shared resources.
        /// </summary>
        public object LockObject
        {
            get { return lockObject; }
        }

        /// <summary>
        ///     Gets the source of the Operating level for the host of this gain word.
        /// </summary>
        public IProvidesOperatingLevel OperatingLevel
        {
            get
            {
                CardDriver cd = cardDriver;
                // The card driver is copied to a local first because Dispose may set the field to
                // null at the same moment.
                return (cd == null) ? null : cd.CardHost.OperatingLevel;
            }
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

        /// <summary>
        ///     Gets a dictionary of DeviceParameters for this instance,
        ///     indexed by the value of the ParameterId enum associated with each.
        /// </summary>
        public Dictionary<Adc.ParameterId, DeviceParameter> DeviceParametersById
        {
            get
            {
                return new Dictionary<Adc.ParameterId, DeviceParameter>
                {
                    {Adc.ParameterId.Gain, inputGainParameter},
                    {Adc.ParameterId.AchievedGain, achievedGainParameter},
                    {Adc.ParameterId.HighSensitivity, highSensitivityParameter}
                };
            }
        }
        #endregion //Properties

        #region Methods
        /// <summary>
        ///     Combines the gain value and the HighSensitivity flag into a DataWord.
        /// </summary>
        /// <param name="currentGainValue">
        ///     The low 14 bits of the DataWord for the gain state of this channel.
        /// </param>
        /// <param name="highSensitivityEnabled">
        ///     Non-zero to set the HighSensitivity bit of the DataWord.
        /// </param>
        /// <returns>The 16-bit DataWord.</returns>
        private static ushort ComposeWord(ushort currentGainValue, ushort highSensitivityEnabled)
        {
            // Any non-zero flag sets bit 14. Gain bits above 13 are not masked. For example, gain
            // 100 with flag 1 gives 16484.
            if (highSensitivityEnabled == 0) return currentGainValue;
            return (ushort)(currentGainValue | HighSensitivityMask);
        }

        /// <summary>
        ///     Extracts the HighSensitivity value from the supplied DataWordValue.
        /// </summary>
        /// <param name="dataWord">The value from which to extract the HighSensitivity value.</param>
        /// <returns>
        ///     0 if HighSensitivity is enabled; 16384 if HighSensitivity is disabled.
        /// </returns>
        private static ushort ExtractHighSensitivity(ushort dataWord)
        {
            // The bit is returned in place, so the result is 0 or 16384, not 0 or 1. Because of
            // that, PreampParameter reads 16384 as false (not sensitive).
            return (ushort) (dataWord & HighSensitivityMask);
        }

        /// <summary>
        ///     Extracts the Gain (Time-Varying) Value from the supplied DataWordValue.
        /// </summary>
        /// <param name="dataWord">The value from which to extract the 14-bit Gain Value.</param>
        /// <returns>The 14-bit Gain Value.</returns>
        private static ushort ExtractGain(ushort dataWord)
        {
            return (ushort) (dataWord & GainMask);
        }


        /// <summary>
        ///     Finds the Address of this word in the Host's memory Given the card driver and this channel's ChannelIndex.
        /// </summary>
        /// <param name="cardDriver">The underlying object that hosts this member object.</param>
        /// <param name="channelIndex">The ChannelIndex of this Channel Preamplifier within the card.</param>
        /// <returns>
        ///     Returns the memory address of this object, based on the supplied card and this channel's (sub-card) ChannelIndex.
        /// </returns>
        private static uint FindAddress(CardDriver cardDriver, ushort channelIndex)
        {
            // ADC gain words sit at offset 2 from the card base, one per channel. For example,
            // channel 3 is at base + 5.
            return (uint) (cardDriver.AddressInHostMemory + 2 + channelIndex);
        }

        /// <summary>
        ///     Writes the supplied HighSensitivity value to memory, while retaining the current Gain setting in the DataWord.
        /// </summary>
        /// <param name="nativeValue">
        ///     The native HighSensitivity value; non-zero sets the HighSensitivity bit.
        /// </param>
        /// <returns>true if successfully written to memory; otherwise false.</returns>
        public bool SetHighSensitivityInMemory(ushort nativeValue)
        {
            // When writes are disabled the call reports success, so the parameter treats the
            // request as accepted.
            if (!writeGainsEnabled)
                return true;

            if (!CanBeWrittenTo)
                return false;

            // Keep the Gain value, but set the HighSensitivity bit.
            currentValue = ComposeWord(ExtractGain(currentValue), nativeValue);

            return WriteCurrentValueToMemory();
        }

        /// <summary>
        ///     Reads the high Sensitivity value from memory and returns it as stored in the DataWord.
        /// </summary>
        /// <param name="nativeValue">(out) The HighSensitivity bit of the DataWord.</param>
        /// <returns>True if Successful; otherwise false.</returns>
        public bool ReadHighSensitivityFromMemory(out ushort nativeValue)
        {
            // nativeValue is reset to 0 so it is defined on the failure path, where 0 would read
            // as sensitive.
            nativeValue = 0;
            ushort gainWordValue;
            if (!ReadValueFromMemory(out gainWordValue))
                return false;

            // The result is 0 or 16384, and PreampParameter treats any non-zero value as not
            // sensitive.
            nativeValue = ExtractHighSensitivity(gainWordValue);
            return true;
        }

        /// <summary>
        ///     Sets a new value in the HighSensitivity DataWord component, while retaining the current Gain settings in
        ///     the DataWord.
        /// </summary>
        /// <param name="highSensitivityFlag">
        ///     The value to write to the High Sensitivity DataWord component, 0 means Sensitive, 1
        ///     means Non-Sensitive.
        /// </param>
        /// <returns>true if the HighSensitivity parameter accepted the value; otherwise false.</returns>
        private bool ProcessHighSensitivity(ushort highSensitivityFlag)
        {
            // If the parameter rejects the flag, currentValue keeps its last accepted sensitivity.
            if (!highSensitivityParameter.ProcessNativeValue(highSensitivityFlag))
                return false;

            // The gain bits are kept and only the sensitivity bit is replaced.
            currentValue = ComposeWord(ExtractGain(currentValue), highSensitivityFlag);

            return true;
        }

        /// <summary>
        ///     Writes the supplied nativeValue to memory to effect the Gain setting.
        /// </summary>
        /// <param name="nativeValue">Native value to write as the ADC gain.</param>
        /// <returns>True if Successful; otherwise false.</returns>
        bool IHostsGainParameters.SetGainInMemory(ushort nativeValue)
        {
            if (!writeGainsEnabled)
                return true;

            // Unlike the sensitivity setter, no lock is taken here; the gain parameter is expected
            // to lock through IHostsGainParameters.LockObject.
            if (!CanBeWrittenTo)
                return false;

            // Sets the gain bits, leaving the HighSensitivity bit of the DataWord unchanged.
            currentValue = ComposeWord(nativeValue, ExtractHighSensitivity(currentValue));

            return WriteCurrentValueToMemory();
        }

        /// <summary>
        ///     Attempts to read the native value of the Input Gain.
        /// </summary>
        /// <param name="nativeValue">(out) Variable to receive the read InputGain Value.</param>
        /// <returns>True if Successful; otherwise false.</returns>
        bool IHostsGainParameters.ReadGainFromMemory(out ushort nativeValue)
        {
            nativeValue = 0;
            ushort gainWordValue;
            if (!ReadValueFromMemory(out gainWordValue))
                return false;

            // Bit 14 is removed, so the gain parameter only ever sees values from 0 to 16383.
            nativeValue = ExtractGain(gainWordValue); //Extract only the gain bits from the word.
            return true;
        }

        /// <summary>
        ///     Sets a new value in the Gain DataWord component, while retaining the current HighSensitivity setting in the
        ///     DataWord.
        /// </summary>
        /// <param name="nativeValue">
        ///     The Gain Value to write to the Gain DataWord component, ranges from 0 to 16383.
        /// </param>
        /// <returns>true if the Gain parameter accepted the value; otherwise false.</returns>
        private bool ProcessGain(ushort nativeValue)
        {
            if (!inputGainParameter.ProcessNativeValue(nativeValue))
                return false;

            // currentValue changes only when the gain is accepted, so a rejected gain keeps the
            // earlier gain bits.
            currentValue = ComposeWord(nativeValue, ExtractHighSensitivity(currentValue));

            return true;
        }

        /// <summary>
        ///     Processes the new data word from memory.
        /// </summary>
        /// <param name="newWord">New data word from memory.</param>
        protected override void ProcessNewWordFromMemory(ushort newWord)
        {
            Trace.TraceEvent(TraceEventType.Verbose, 0,
                             "{0} ProcessNewWordFromMemory({1})", this, newWord);

            // Both fields are split from the word before locking, so each parameter is judged on
            // its own part.
            ushort highSensitivityValue = ExtractHighSensitivity(newWord); //Bit 14
            ushort gainValue = ExtractGain(newWord); //Bits [13..0]

            // Sensitivity and gain are processed under one lock, so currentValue is composed from
            // a consistent pair.
            lock (lockObject)
            {
                //Update memory if HighSensitivity won't take the value in memory.
                bool updateMemory = !ProcessHighSensitivity(highSensitivityValue);

                // The achieved gain records the raw hardware gain even if the requested gain
                // parameter rejects it.
                AchievedGainParameter.ProcessNativeValue(gainValue);
                //Update memory if Gain won't take the value in memory.
                if (!ProcessGain(gainValue))
                    updateMemory = true;

                // One write-back restores every rejected field with its last accepted value, while
                // accepted fields keep the new values.
                if (updateMemory)
                    WriteCurrentValueToMemory();
            }
        }

        /// <summary>
        ///     Release All unmanaged resources owned by this instance, and optionally any Managed resources. Releases the
        ///     reference to the card driver.
        /// </summary>
        /// <param name="disposing">
        ///     True to release both managed and unmanaged resources; false to release only unmanaged
        ///     resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // The card driver is cleared only after the base dispose, so it is still available
            // while the base class disposes.
            base.Dispose(disposing);
            // Afterwards OperatingLevel returns null and ToString prints an empty driver part.
            cardDriver = null;
        }

        /// <summary>
        ///     Builds a string representing this instance
        /// </summary>
        /// <returns>
        ///     String representing this instance
        /// </returns>
        public override string ToString()
        {
            return string.Format("{0}.Adc[{1}]GainWord[@{2}][v:{3}]", cardDriver, channelIndex,
                LocalAddress, currentValue);
        }

        /// <summary>
        ///     Gets the family for the ParameterValues that this interface is associated with.
        /// </summary>
        Families IHostsDeviceParameters.Family
        {
            get { return Families.Analogue; }
        }
        #endregion
    }
}
