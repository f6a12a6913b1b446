/*
 * Maps one ADC channel's 16-bit register word onto three parameters: the low 14 bits carry the
 * gain, bit 14 carries the high-sensitivity flag, and the achieved gain takes the gain bits read
 * back from memory. Parameter writes go through SetGainInMemory or SetHighSensitivityInMemory,
 * which replace only their own field in currentValue and then call WriteCurrentValueToMemory.
 * Words read from memory are split and offered to each parameter, and if a part is rejected,
 * currentValue is written back. lockObject guards currentValue and is shared with the parameters
 * through LockObject.
 */
using System.Collections.Generic;
using System.Diagnostics;

using PRIRORA.IOCard;

using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Parameter;

using PRIRORA.SolraLor.Parameters;

using PRIRORA.UtilsLib;

using AchievedInputGainDeviceParameter = PRIRORA.IOCard.Adc.AchievedInputGainDeviceParameter;
using GainParameter = PRIRORA.IOCard.Adc.GainParameter;
using ParameterId = PRIRORA.IOCard.Adc.ParameterId;

namespace PRIRORA.IOCard
{
    internal sealed class AdcGainWord : WordInMemory, IHostsGainParameters, IHostsDeviceParameters
    {
        /// <summary>
        /// Bit 14 of the word; it is set whenever the high-sensitivity native value is nonzero,
        /// which the inverted parameter produces for a formatted false.
        /// </summary>
        private const ushort HighSensitivityBit = 16384;
        /// <summary>
        /// Low 14 bits, 0 to 16383, hold the gain; bits 14 and 15 are excluded.
        /// </summary>
        private const ushort GainBits = 16383;
        /// <summary>
        /// ADC gain words start 2 words after the card's base address, one word per channel, so
        /// channel 3 sits at base + 5.
        /// </summary>
        private const uint ChannelRegistersOffset = 2;

        private CardDriver
            cardDriver;
        private readonly ushort channelIndex;

        private readonly object
            lockObject = new object();
        /// <summary>
        /// Stays false while the parameters are being constructed; until it is set, SetGainInMemory
        /// and SetHighSensitivityInMemory report success without changing anything.
        /// </summary>
        private readonly bool
            initialised;

        /// <summary>
        /// The combined word the driver holds; it is read under lockObject through Value and
        /// written back to memory when a parameter rejects a word read from it.
        /// </summary>
        private ushort currentValue;

        private readonly HighSensitivityParameter
            highSensitivityParameter;

        private readonly GainParameter
            gainParameter;
        private readonly AchievedGainDeviceParameter
            achievedGainParameter;
        internal AdcGainWord(CardDriver cardDriver, ushort channelIndex)
            : base(cardDriver.CardHost, GetAddress(cardDriver, channelIndex))
        {
            this.cardDriver = cardDriver;
            this.channelIndex = channelIndex;

            // The parameters are created before initialised is set, so any write they request
            // during construction is ignored until currentValue has been computed below.
            highSensitivityParameter = new HighSensitivityParameter(this);
            gainParameter = new GainParameter(this);
            achievedGainParameter = new AchievedInputGainDeviceParameter(this, ParameterId.AchievedGain.ToString());

            initialised = true;

            // Seeds currentValue from the parameters' initial formatted values rather than from
            // memory; the high-sensitivity default false converts to native 1, so the seeded word
            // has bit 14 set.
            gainParameter.ConvertFormattedValueToNativeValue(
                gainParameter.FormattedValue,
                out ushort initGainWord);

            highSensitivityParameter.ConvertFormattedValueToNativeValue(
                highSensitivityParameter.FormattedValue,
                out ushort initInputGainReg);

            currentValue = CombineWord(initGainWord, initInputGainReg);

            InitialiseMemory();
        }

        /// <summary>
        /// Lists all three parameters; ParametersById exposes the same three keyed by ParameterId.
        /// </summary>
        public override DeviceParameter[] DeviceParameters => new DeviceParameter[] { gainParameter, achievedGainParameter, highSensitivityParameter };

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
        /// Shared so HighSensitivityParameter can hold the same lock while it calls
        /// SetHighSensitivityInMemory.
        /// </summary>
        public object LockObject => lockObject;

        /// <summary>
        /// Null once Dispose has cleared cardDriver.
        /// </summary>
        public IProvidesOperatingLevel OperatingLevel => cardDriver?.CardHost.OperatingLevel;

        public GainDeviceParameter InputGainParameter => gainParameter;

        public AchievedGainDeviceParameter AchievedGainParameter => achievedGainParameter;
        /// <summary>
        /// Builds a new dictionary on every access; the parameter objects inside are the same each
        /// time.
        /// </summary>
        public Dictionary<ParameterId, DeviceParameter>
            ParametersById => new Dictionary<ParameterId, DeviceParameter>
                                        {
                                             { ParameterId.Gain, gainParameter },
                                             { ParameterId.AchievedGain, achievedGainParameter },
                                             { ParameterId.HighSensitivity, highSensitivityParameter }
                                         };

        /// <summary>
        /// Only whether highSensitivityBits is zero matters: (256, 1) and (256, 16384) both give
        /// 16640, while (256, 0) gives 256.
        /// </summary>
        private static ushort CombineWord(ushort gainWord, ushort highSensitivityBits)
        {
            return highSensitivityBits == 0U
                ? gainWord
                : (ushort)(gainWord | HighSensitivityBit);
        }

        /// <summary>
        /// Returns 0 or 16384, never 1; the inverted parameter treats any nonzero native value as
        /// false, so 16384 reads as false.
        /// </summary>
        private static ushort GetHighSensitivityBits(ushort word)
        {
            return (ushort)(word & HighSensitivityBit);
        }

        private static ushort GetGainBits(ushort word)
        {
            return (ushort)(word & GainBits);
        }

        private static uint GetAddress(CardDriver cardDriver, ushort channelIndex)
        {
            return cardDriver.AddressInHostMemory + ChannelRegistersOffset + channelIndex;
        }

        /// <summary>
        /// Takes no lock itself, and HighSensitivityParameter.SetValueInHost calls it under
        /// LockObject; it keeps the gain bits of currentValue, replaces only bit 14, then writes
        /// the word.
        /// </summary>
        public bool SetHighSensitivityInMemory(ushort highSensitivityBits)
        {
            if (!initialised)
            {
                return true;
            }

            // Returns false without touching currentValue when the word can't be written.
            if (!CanBeWrittenTo)
            {
                return false;
            }

            currentValue = CombineWord(
                GetGainBits(currentValue),
                highSensitivityBits);

            return WriteCurrentValueToMemory();
        }

        /// <summary>
        /// Reads the live register, not currentValue; if the read fails, highSensitivityBits stays
        /// 0 and the method returns false.
        /// </summary>
        public bool ReadHighSensitivityFromMemory(out ushort highSensitivityBits)
        {
            highSensitivityBits = 0;

            if (!ReadValueFromMemory(out ushort registerValue))
            {
                return false;
            }

            highSensitivityBits = GetHighSensitivityBits(registerValue);

            return true;
        }

        /// <summary>
        /// Changes bit 14 of currentValue only when the parameter accepts the native value; on
        /// rejection the previous bit stays.
        /// </summary>
        private bool ProcessHighSensitivityBits(ushort highSensitivityBits)
        {
            if (!highSensitivityParameter.ProcessNativeValue(highSensitivityBits))
            {
                return false;
            }

            currentValue
                = CombineWord(
                    GetGainBits(currentValue),
                    highSensitivityBits);

            return true;
        }

        /// <summary>
        /// Counterpart of SetHighSensitivityInMemory for the gain field: it keeps bit 14 of
        /// currentValue, replaces the rest with gainWord and writes the word.
        /// </summary>
        bool IHostsGainParameters.SetGainInMemory(ushort gainWord)
        {
            if (!initialised)
            {
                return true;
            }

            if (!CanBeWrittenTo)
            {
                return false;
            }

            currentValue
                = CombineWord(
                    gainWord,
                    GetHighSensitivityBits(currentValue));

            return WriteCurrentValueToMemory();
        }

        /// <summary>
        /// Returns only the low 14 bits of the live register, so 16640 read from memory yields 256.
        /// </summary>
        bool IHostsGainParameters.ReadGainFromMemory(out ushort gainWord)
        {
            gainWord = 0;

            if (!ReadValueFromMemory(out var registerValue))
            {
                return false;
            }

            gainWord = GetGainBits(registerValue);

            return true;
        }

        /// <summary>
        /// Like ProcessHighSensitivityBits but for the gain field; a rejected gain leaves the gain
        /// bits of currentValue as they were.
        /// </summary>
        private bool ProcessGainBits(ushort gainWord)
        {
            if (!gainParameter.ProcessNativeValue(gainWord))
            {
                return false;
            }

            currentValue
                = CombineWord(
                    gainWord,
                    GetHighSensitivityBits(currentValue));

            return true;
        }

        /// <summary>
        /// Splits a word read from memory, for example 16640 into high-sensitivity bits 16384 and
        /// gain 256, and offers each part to its parameter under lockObject.
        /// </summary>
        protected override void ProcessNewWordFromMemory(ushort newWord)
        {
            Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} ProcessNewWordFromMemory({1})", this, newWord);

            ushort inputGainReg = GetHighSensitivityBits(newWord);
            ushort gainWord     = GetGainBits(newWord);

            lock (lockObject)
            {
                // updateMemory becomes true if either parameter rejects its part; the held word,
                // which still has the old value for the rejected part, is then written back to
                // memory.
                bool updateMemory = !ProcessHighSensitivityBits(inputGainReg);
                
                // The achieved gain always takes the gain bits from memory, whether or not the
                // gain parameter accepts them.
                AchievedGainParameter.ProcessNativeValue(gainWord);

                if (!ProcessGainBits(gainWord))
                {
                    updateMemory = true;
                }

                if (updateMemory)
                {
                    WriteCurrentValueToMemory();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Cleared after base disposal; OperatingLevel then returns null and ToString prints an
            // empty driver part.
            cardDriver = null;
        }

        public override string ToString()
        {
            return string.Format("{0}.Adc[{1}]GainWord[@{2}][v:{3}]", cardDriver, channelIndex, LocalAddress, currentValue);
        }

        Families IHostsDeviceParameters.Family => Families.Server;
    }

    /// <summary>
    /// Bool parameter for bit 14 built on the inverted conversion: formatted true gives native 0,
    /// so the bit is clear, and false gives native 1, so the bit is set.
    /// </summary>
    internal sealed class HighSensitivityParameter
        : InvertedBoolDeviceParameter
    {
        public const bool DefaultValue = false;
        private AdcGainWord gainWord;
        internal HighSensitivityParameter(AdcGainWord gainWord)
            : base(gainWord)
        {
            this.gainWord = gainWord;

            InitialiseFormattedValue(false);
        }
        public override string Name => ParameterId.HighSensitivity.ToString();

        /// <summary>
        /// Converts the flag to 0 or 1 and hands it to the word under the word's LockObject; it
        /// returns false once Dispose has dropped the word, when conversion fails or when the
        /// memory write fails.
        /// </summary>
        protected override bool SetValueInHost(bool value)
        {
            AdcGainWord channel = gainWord;
            if (channel is null)
            {
                return false;
            }

            if (!ConvertFormattedValueToNativeValue(value, out ushort registerValue))
            {
                return false;
            }

            lock (channel.LockObject)
            {
                if (!channel.SetHighSensitivityInMemory(registerValue))
                {
                    Trace.TraceEvent(
                        TraceEventType.Warning,
                        0,
                        "{0} SetValueInHardware({1}): FAILED to set memory to {1}",
                        this,
                        value);

                    return false;
                }
            }

            return true;
        }

        public override void BuildNetParameter()
        {
            NetParameter = new BoolParameter(Name, this);
        }

        /// <summary>
        /// Reads the live register through the word; after Dispose it returns false and leaves
        /// nativeValue at 0.
        /// </summary>
        public override bool GetCurrentNativeValue(out ushort nativeValue)
        {
            nativeValue = 0;

            AdcGainWord channel = gainWord;
            if (channel is null)
            {
                return false;
            }

            return channel.ReadHighSensitivityFromMemory(out nativeValue);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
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
