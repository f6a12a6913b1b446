/*
 * Keeps one DAC's gain word in card memory, with the native gain in its low 14 bits. The
 * requested-gain parameter writes through SetGainInMemory, which stores the gain as the whole
 * word. Words read from memory always update the achieved-gain parameter. A word that differs from
 * currentValue is then offered to the requested-gain parameter; if that parameter rejects it,
 * currentValue is written back when the word is writable. DeviceParameters lists only the
 * requested gain, while ParametersById lists both parameters.
 */
using System.Collections.Generic;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Memory.BlockOfMemory;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IOCard;
using PRIRORA.IOCard.Dac;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.IOCard
{
    sealed class DacGainWord : WordInMemory, IHostsGainParameters, IHostsDeviceParameters
    {
        const ushort GainMask = 0x3fff;

        readonly CardDriver cardDriver;
        readonly ushort dacIndex;
        /// <summary>
        /// This is false during parameter construction, so writes made then are skipped and
        /// reported as successful.
        /// </summary>
        readonly bool initialised;
        readonly object lockObject = new object();
        ushort currentValue;
        readonly GainDeviceParameter inputGainParameter;
        readonly AchievedGainDeviceParameter achievedGainParameter;

        public DacGainWord(CardDriver driver, ushort index)
            : base(driver.CardHost, GetAddress(driver, index))
        {
            cardDriver = driver;
            dacIndex = index;
            inputGainParameter = new DacGainParameter(this);
            achievedGainParameter = new AchievedGainDeviceParameter(this, ParameterId.AchievedGain.ToString());
            initialised = true;
            ushort j;
            // The starting word comes from the parameter's default of 0.0 dB. With operating level
            // 0 that is 10^(-26.05/20) × 16383, about 816.4, floored to 816.
            inputGainParameter.ConvertFormattedValueToNativeValue(inputGainParameter.FormattedValue, out j);
            currentValue = j;
            InitialiseMemory();
        }

        static uint GetAddress(CardDriver driver, ushort index)
        {
            // DAC gain words start at the driver's base plus 18, so DAC 0 is 16 words past ADC 0's
            // gain word.
            return (uint)(driver.AddressInHostMemory + 18 + index);
        }

        public Dictionary<ParameterId, DeviceParameter> ParametersById
        {
            get
            {
                return new Dictionary<ParameterId, DeviceParameter>()
                {
                    {ParameterId.Gain, inputGainParameter},
                    {ParameterId.AchievedGain, achievedGainParameter},
                };
            }
        }

        public override DeviceParameter[] DeviceParameters
        {
            get
            {
                return new DeviceParameter[] { inputGainParameter };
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

        object IHostsGainParameters.LockObject
        {
            get
            {
                return lockObject;
            }
        }

        public ushort CurrentWord
        {
            get
            {
                return Value;
            }
        }

        public IProvidesOperatingLevel OperatingLevel
        {
            get
            {
                // There is no null check here; cardDriver is readonly and never cleared.
                return cardDriver.CardHost.OperatingLevel;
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

        bool IHostsGainParameters.SetGainInMemory(ushort gain)
        {
            if (!initialised) return true;
            if (!CanBeWrittenTo) return false;
            // The gain is stored unmasked. A missing writer makes the call return false, even
            // though currentValue has already changed.
            currentValue = gain;
            var writer = MemoryWriter;
            return writer != null && writer.WriteMemory(LocalAddress, currentValue);
        }

        bool IHostsGainParameters.ReadGainFromMemory(out ushort gain)
        {
            // The whole word is returned unmasked, unlike the ADC word, which strips the
            // high-sensitivity bit.
            return ReadValueFromMemory(out gain);
        }

        protected override void ProcessNewWordFromMemory(ushort newWord)
        {
            ushort newWordAsNative = (ushort)(newWord & GainMask);
            // The achieved gain is updated outside the lock and before the comparison, so it
            // follows every word read from memory.
            AchievedGainParameter.ProcessNativeValue(newWordAsNative);
            lock (lockObject)
            {
                // The comparison uses the unmasked word, so a word that differs from currentValue
                // only above bit 13 still goes on to the gain parameter.
                if (currentValue == newWord) return;
                if (InputGainParameter.ProcessNativeValue(newWordAsNative))
                {
                    currentValue = newWord;
                    return;
                }


                // If the parameter rejects the value and the word is read-only, both memory and
                // currentValue are left as they are.
                if (!CanBeWrittenTo)
                {
                    return;
                }

                IWritesMemory localMemoryWriter = MemoryWriter;
                if (localMemoryWriter != null)
                {
                    localMemoryWriter.WriteMemory(LocalAddress, currentValue);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // The two parameters are disposed before the base class, which runs even if one of
                // these calls throws.
                if (disposing)
                {
                    inputGainParameter.Dispose();
                    achievedGainParameter.Dispose();
                }
            }
            finally { base.Dispose(disposing); }
        }

        public override string ToString()
        {
            return string.Format("{0}.Dac[{1}]GainWord[@{2}][v:{3}]", cardDriver, dacIndex, LocalAddress, currentValue);
        }

        Families IHostsDeviceParameters.Family
        {
            get { return Families.Iocard; }
        }

        string IHostsDeviceParameters.ParameterNamePrefix
        {
            get { return "IOCard.DAC.GainWord."; }
        }

        string IHostsDeviceParameters.ParameterNameSuffix
        {
            get { return string.Empty; }
        }
    }
}
