/*
 * Keeps one ADC's 16-bit gain word in card memory: the low 14 bits hold the gain and bit 14
 * (0x4000) holds the high-sensitivity flag. The gain and high-sensitivity parameters write through
 * SetGainInMemory and SetHighSensitivityInMemory, which replace their own bits in currentValue and
 * write the whole word back. Words read from memory arrive in ProcessNewWordFromMemory, which
 * splits them and hands each part to its parameter. HighSensitivityParameter takes the same lock
 * object as ProcessNewWordFromMemory, so a write and an incoming word do not interleave.
 */
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Memory.BlockOfMemory;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.IOCard;
using PRIRORA.IOCard.Adc;

namespace PRIRORA.IOCard
{
    sealed class AdcGainWord : WordInMemory, IHostsGainParameters, IHostsDeviceParameters
    {
        static readonly ushort HighSensitivityMask = 0x4000;
        /// <summary>
        /// Covers native gains 0 to 16383.
        /// </summary>
        static readonly ushort GainMask = 0x3fff;
        CardDriver cardDriver;
        readonly ushort adcIndex;
        /// <summary>
        /// This is false while the constructor builds the parameters, so any Set*InMemory call made
        /// during that construction returns true without touching memory.
        /// </summary>
        readonly bool initialised;

        readonly object lockObject = new object();
        readonly HighSensitivityParameter highSensitivityParameter;
        readonly GainParameter inputGainParameter;
        readonly AchievedGainDeviceParameter achievedGainParameter;

        ushort currentValue;

        internal AdcGainWord(CardDriver driver, ushort index)
            : base(driver.CardHost, GetAddress(driver, index))
        {
            cardDriver = driver;
            adcIndex = index;
            highSensitivityParameter = new HighSensitivityParameter(this);
            inputGainParameter = new GainParameter(this);
            achievedGainParameter = new AchievedInputGainDeviceParameter(this, ParameterId.AchievedGain.ToString());

            initialised = true;

            ushort j;
            // The initial word comes from the parameters' default values. HighSensitivityParameter
            // defaults to false, which the inverted mapping turns into native 1, so bit 14 starts
            // set: for a gain of 100, the word is 0x4064.
            inputGainParameter.ConvertFormattedValueToNativeValue(inputGainParameter.FormattedValue, out j);

            ushort k;
            highSensitivityParameter.ConvertFormattedValueToNativeValue(highSensitivityParameter.FormattedValue, out k);

            currentValue = CombineWord(j, k);

            // currentValue is assigned before this call, so Value already returns the combined
            // word here.
            InitialiseMemory();
        }

        public override DeviceParameter[] DeviceParameters
        {
            get
            {
                return new DeviceParameter[]
                {
                        inputGainParameter, 
                        achievedGainParameter, 
                        highSensitivityParameter,
                };
            }
        }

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

        public object LockObject
        {
            get
            {
                return lockObject;
            }
        }

        public IProvidesOperatingLevel OperatingLevel
        {
            get
            {
                // A local copy is taken because Dispose sets cardDriver to null; after disposal
                // this returns null.
                CardDriver localDriver = cardDriver;
                return localDriver == null ? null : localDriver.CardHost.OperatingLevel;
            }
        }

        public GainDeviceParameter InputGainParameter
        {
            get
            {
                return inputGainParameter;
            }
        }

        public AchievedGainDeviceParameter AchievedGainParameter
        {
            get
            {
                return achievedGainParameter;
            }
        }

        public Dictionary<ParameterId, DeviceParameter> ParametersById
        {
            get
            {
                return new Dictionary<ParameterId, DeviceParameter>()
                {
                    {ParameterId.Gain, inputGainParameter},
                    {ParameterId.AchievedGain, achievedGainParameter},
                    {ParameterId.HighSensitivity, highSensitivityParameter},
                };
            }
        }

        /// <summary>
        /// Any nonzero high-sensitivity value sets bit 14. This accepts both native 1 from the
        /// parameter and 0x4000 from GetHighSensitivityBits. The gain is not masked here.
        /// </summary>
        static ushort CombineWord(ushort gain, ushort highSensitivity)
        {
            return highSensitivity == 0 ? gain : (ushort)(gain | HighSensitivityMask);
        }

        static ushort GetHighSensitivityBits(ushort word)
        {
            return (ushort)(word & HighSensitivityMask);
        }

        static ushort GetGainBits(ushort word)
        {
            return (ushort)(word & GainMask);
        }

        static uint GetAddress(CardDriver driver, ushort index)
        {
            // Each ADC's gain word sits at the driver's base address plus 2 plus its index, so ADC
            // 3 is at base + 5.
            return (uint)(driver.AddressInHostMemory + 2 + index);
        }

        /// <summary>
        /// Only bit 14 changes; the gain bits from currentValue are kept. The call returns false
        /// when the word is not writable, and otherwise returns the result of the memory write.
        /// </summary>
        public bool SetHighSensitivityInMemory(ushort highSensitivity)
        {
            if (!initialised)
                return true;
            if (!CanBeWrittenTo)
                return false;
            currentValue = CombineWord(GetGainBits(currentValue), highSensitivity);
            return WriteCurrentValueToMemory();
        }

        public bool ReadHighSensitivityFromMemory(out ushort highSensitivity)
        {
            highSensitivity = 0;
            ushort newWord;
            if (!ReadValueFromMemory(out newWord))
                return false;
            // The result is 0 or 0x4000, not 0 or 1. The inverted conversion only tests for zero,
            // so 0x4000 reads as false.
            highSensitivity = GetHighSensitivityBits(newWord);
            return true;
        }

        bool ProcessHighSensitivity(ushort highSensitivity)
        {
            if (!highSensitivityParameter.ProcessNativeValue(highSensitivity))
                return false;
            // currentValue changes only when the parameter accepts the value; a rejected value
            // leaves the old bit in place.
            currentValue = CombineWord(GetGainBits(currentValue), highSensitivity);
            return true;
        }

        bool IHostsGainParameters.SetGainInMemory(ushort gain)
        {
            if (!initialised)
                return true;
            if (!CanBeWrittenTo)
                return false;
            currentValue = CombineWord(gain, GetHighSensitivityBits(currentValue));
            return WriteCurrentValueToMemory();
        }

        bool IHostsGainParameters.ReadGainFromMemory(out ushort gain)
        {
            gain = 0;
            ushort newWord;
            if (!ReadValueFromMemory(out newWord))
                return false;
            gain = GetGainBits(newWord);
            return true;
        }

        bool ProcessGain(ushort gain)
        {
            if (!inputGainParameter.ProcessNativeValue(gain))
                return false;
            // The gain half of currentValue is updated only if the requested-gain parameter
            // accepts the value from memory.
            currentValue = CombineWord(gain, GetHighSensitivityBits(currentValue));
            return true;
        }

        protected override void ProcessNewWordFromMemory(ushort newWord)
        {
            Trace.TraceEvent(
                TraceEventType.Verbose,
                0,
                "{0} ProcessNewWordFromMemory({1})",
                this,
                newWord);

            ushort wordAsNative = GetHighSensitivityBits(newWord);
            ushort gainAsNative = GetGainBits(newWord);

            // The achieved gain always takes the gain bits from memory. If either requested
            // parameter rejects its part, currentValue still holds the previous bits for that
            // part, and the combined word is written back to memory.
            lock (lockObject)
            {
                var mustWrite = !ProcessHighSensitivity(wordAsNative);
                AchievedGainParameter.ProcessNativeValue(gainAsNative);
                if (!ProcessGain(gainAsNative))
                    mustWrite = true;
                if (mustWrite)
                {
                    WriteCurrentValueToMemory();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // After disposal, OperatingLevel returns null and ToString prints an empty driver.
            cardDriver = null;
        }

        public override string ToString()
        {
            return string.Format("{0}.Adc[{1}]GainWord[@{2}][v:{3}]", cardDriver, adcIndex, LocalAddress, currentValue);
        }

        Families IHostsDeviceParameters.Family
        {
            get { return Families.Iocard; }
        }

        string IHostsDeviceParameters.ParameterNamePrefix
        {
            get { return "IOCard.ADC.GainWord."; }
        }

        string IHostsDeviceParameters.ParameterNameSuffix
        {
            get { return string.Empty; }
        }
    }
}
