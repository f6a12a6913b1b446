using System.Collections.Generic;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Parameters;
using static PRIRORA.IOCard.Dac;

namespace PRIRORA.IOCard
{
    /// <summary>
    /// A DAC Gain register, located within the local memory given to it.
    /// </summary>
    internal sealed class DacGainWord : WordInMemory, IHostsGainParameters, IHostsDeviceParameters
    {
        /// <summary>
        /// Only the low 14 bits carry gain; higher bits are ignored when reading achieved gain.
        /// </summary>
        private const ushort GainMask = 16383; //0x3FFF;

        private readonly CardDriver cardDriver;
        private readonly ushort wordIndex;
        private readonly bool initialised;
        private ushort currentWord;
        private readonly GainDeviceParameter gainParameter;
        private readonly AchievedGainDeviceParameter achievedGainParameter;

        /// <summary>
        /// The word lives at a fixed offset of 18 words past the card's base address, one word per
        /// DAC index.
        /// </summary>
        public DacGainWord(CardDriver card, ushort index) : base(card.CardHost, GetAddress(card, index))
        {
            cardDriver = card;
            wordIndex = index;
            
            gainParameter = new DacGainParameter(this);
            achievedGainParameter = new AchievedGainDeviceParameter(this, ParameterId.AchievedGain.ToString());

            // Set before the initial conversion so later gain writes reach memory; while false,
            // SetGainInMemory returns true without writing.
            initialised = true;

            // Set the gain word initial value before we become live
            ushort gainWord;
            // The initial word is computed from the parameter's default so memory holds a
            // consistent gain before the writer is allowed in.
            gainParameter.ConvertFormattedValueToNativeValue(gainParameter.FormattedValue, out gainWord);
            currentWord = gainWord;

            // Access by the local memory writer is now permitted
            InitialiseMemory();
        }

        private readonly object syncRoot = new object();

        private static uint GetAddress(CardDriver card, ushort index)
        {
            return (uint)(card.AddressInHostMemory + 18 + index);
        }

        /// <summary>
        /// A new dictionary is built on every read, so callers may keep or change theirs without
        /// affecting this word.
        /// </summary>
        public Dictionary<ParameterId, DeviceParameter> ParametersById => new Dictionary<ParameterId, DeviceParameter>
        {
            {ParameterId.Gain, gainParameter},
            {ParameterId.AchievedGain, achievedGainParameter}
        };

        /// <summary>
        /// Only the writable gain is exposed here; the achieved gain is reachable through
        /// ParametersById.
        /// </summary>
        public override DeviceParameter[] DeviceParameters => new DeviceParameter[] { gainParameter };

        public override ushort Value
        {
            get
            {
                lock (syncRoot)
                    return currentWord;
            }
        }

        /// <summary>
        /// Gain parameters lock on this same object, so host writes and memory reads are
        /// serialised.
        /// </summary>
        object IHostsGainParameters.LockObject => syncRoot;

        /// <summary>
        /// Return the current hardware word.
        /// </summary>
        public ushort HardwareSettings => Value;

        /// <summary>
        /// The operating level of the card hosting the gain.
        /// </summary>
        public PRIRORA.IODevice.IProvidesOperatingLevel OperatingLevel => cardDriver.CardHost.OperatingLevel;

        /// <summary>
        /// Our DAC's only high-level parameter.
        /// </summary>
        public GainDeviceParameter InputGainParameter => gainParameter;

        /// <summary>
        /// State object and parameter for the read-back gain.
        /// </summary>
        public AchievedGainDeviceParameter AchievedGainParameter => achievedGainParameter;

        /// <summary>
        /// Set the current hardware settings.
        /// </summary>
        /// <param name="nativeGain">The native gain range.</param>
        /// <returns>True if successful.</returns>
        bool IHostsGainParameters.SetGainInMemory(ushort nativeGain)
        {
            if (!initialised)
                return true;

            if (!CanBeWrittenTo)
                return false;

            // The cached word is updated before the write, so a failed write leaves the cache
            // ahead of hardware.
            currentWord = nativeGain;

            var writer = MemoryWriter;
            if ((null == writer) || !writer.WriteMemory(LocalAddress, currentWord))
                return false;

            return true;
        }

        /// <summary>
        /// Read back the current hardware settings for the gain.
        /// </summary>
        /// <param name="nativeGain">The native gain range.</param>
        /// <returns>True if successful.</returns>
        bool IHostsGainParameters.ReadGainFromMemory(out ushort nativeGain)
        {
            return ReadValueFromMemory(out nativeGain);
        }

        /// <summary>
        /// React to a sudden external change to the hardware memory.
        /// </summary>
        /// <param name="newWord">The new word.</param>
        protected override void ProcessNewWordFromMemory(ushort newWord)
        {
            // Handle AchievedGain first, since within the following code Gain will just rewrite the memory on top of us.
            var gain = (ushort)(newWord & GainMask);
            // Processed outside the lock and before the requested gain so it records what hardware
            // holds before the gain may be written back.
            AchievedGainParameter.ProcessNativeValue(gain);

            lock (syncRoot)
            {
                // A word equal to the cache is our own write echoing back, so nothing further is
                // done.
                if (currentWord == newWord)
                    return; // That was self-inspired. Return NOW to avoid memory access ASAP.

                // If the requested gain accepts the incoming value, the cache adopts the whole
                // word.
                if (InputGainParameter.ProcessNativeValue(gain))
                {
                    currentWord = newWord;
                    return;
                }

                // A rejected value is overwritten with the cached word, so hardware returns to the
                // requested gain.
                if (CanBeWrittenTo)
                {
                    var writer = MemoryWriter;
                    writer?.WriteMemory(LocalAddress, currentWord);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (null != gainParameter)
                        gainParameter.Dispose();

                    if (null != achievedGainParameter)
                        achievedGainParameter.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        public override string ToString()
        {
            return string.Format("{0}.Dac[{1}]GainWord[@{2}][v:{3}]", cardDriver, wordIndex, LocalAddress, currentWord);
        }

        Families IHostsDeviceParameters.Family => Families.Adc;

        string IHostsDeviceParameters.ParameterNamePrefix => string.Empty;

        string IHostsDeviceParameters.ParameterNameSuffix => string.Empty;
    }
}
