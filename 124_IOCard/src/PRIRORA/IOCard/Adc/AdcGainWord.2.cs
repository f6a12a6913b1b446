using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Parameter;
using PRIRORA.Severity;

namespace PRIRORA.IOCard.Adc
{
    #region class AdcGainWord

    /// <summary>
    ///   The ADC Gain Word in device memory, holding the gain and the High-Sensitivity flag.
    /// </summary>
    internal sealed class AdcGainWord : WordInMemory, IHostsGainParameters, IHostsDeviceParameters
    {
        #region member constants

        /// <summary>
        ///   0b100000000000000 - bit 14 of the ADC Gain Word is the High-Sensitivity flag.
        /// </summary>
        private const ushort HighSensitivityFlag = 0x4000;

        /// <summary>
        ///   0b011111111111111 - the Mask for lower 14-bits of the ADC Gain Word.
        /// </summary>
        private const ushort GainMask = 0x3FFF;

        #endregion

        #region member fields

        private CardDriver cardDriver;
        private readonly ushort adcIndex;
        private readonly bool writesEnabled;
        private readonly HighSensitivityParameter highSensitivityParameter;
        private readonly Adc.GainParameter gainParameter;
        private readonly AchievedGainDeviceParameter achievedGainParameter;

        private readonly object lockObject = new object();
        private ushort gainWord;

        #endregion

        #region Constructors

        /// <summary>
        /// The gain parameter, the achieved-gain parameter and the high-sensitivity parameter must
        /// exist before the initial word is packed from their formatted values. InitialiseMemory
        /// runs last so that gainWord already holds that packed value.
        /// </summary>
        internal AdcGainWord(CardDriver cardDriver, ushort adcIndex)
            : base(cardDriver.CardHost, ResolveAddress(cardDriver, adcIndex))
        {
            this.cardDriver = cardDriver;
            this.adcIndex = adcIndex;
            highSensitivityParameter = new HighSensitivityParameter(this);
            gainParameter = new GainParameter(this);
            achievedGainParameter = new AchievedInputGainDeviceParameter(this, ParameterId.AchievedGain.ToString());
            writesEnabled = true;

            // Both conversion results are ignored, so the starting word is built from the
            // parameters' initial formatted values. For example, with the high-sensitivity default
            // of false the flag bit is set, so a native gain of 0x0123 packs to 0x4123.
            ushort gain;
            gainParameter.ConvertFormattedValueToNativeValue(gainParameter.FormattedValue, out gain);

            ushort highSensitivity;
            highSensitivityParameter.ConvertFormattedValueToNativeValue(highSensitivityParameter.FormattedValue, out highSensitivity);

            gainWord = PackGainWord(gain, highSensitivity);

            InitialiseMemory();
        }

        #endregion

        #region IHardwareObject Members

        #region Overrides of WordInHardware

        /// <summary>
        /// A new array is built on each call, so callers may keep or change it without affecting
        /// this word.
        /// </summary>
        public override DeviceParameter[] DeviceParameters
        {
            get { return new DeviceParameter[] {gainParameter, achievedGainParameter, highSensitivityParameter}; }
        }

        #endregion

        #endregion

        /// <summary>
        ///   The current ADC Gain Word.
        /// </summary>
        public override ushort Value
        {
            get
            {
                // Readers take the same lock that ProcessNewWordFromMemory and
                // HighSensitivityParameter hold while they change gainWord, so a read never sees a
                // half-applied update.
                lock (lockObject)
                {
                    return gainWord;
                }
            }
        }

        /// <summary>
        /// Exposed so that parameters can hold this lock around their own read-modify-write of the
        /// word. HighSensitivityParameter.SetValueInHost does this.
        /// </summary>
        public object LockObject
        {
            get { return lockObject; }
        }

        #region interface IHostsGainParameters

        public IProvidesOperatingLevel OperatingLevel
        {
            get
            {
                // The field is copied to a local because Dispose sets it to null. After disposal
                // this returns null rather than throwing.
                CardDriver driver = cardDriver;
                return (driver == null) ? (IProvidesOperatingLevel) null : driver.CardHost.OperatingLevel;
            }
        }

        #endregion

        #region interface IHostsGainParameters

        public GainDeviceParameter InputGainParameter
        {
            get { return gainParameter; }
        }

        #endregion

        #region interface IHostsGainParameters

        public AchievedGainDeviceParameter AchievedGainParameter
        {
            get { return achievedGainParameter; }
        }

        #endregion

        /// <summary>
        ///   provide dictionary of parameters for upstream monitoring.
        /// </summary>
        public System.Collections.Generic.Dictionary<ParameterId, DeviceParameter> Parameters
        {
            // A new dictionary is built on each call. The keys match the ParameterId names that
            // the parameters report.
            get { return new System.Collections.Generic.Dictionary<ParameterId, DeviceParameter> {{ParameterId.Gain, gainParameter}, {ParameterId.AchievedGain, achievedGainParameter}, {ParameterId.HighSensitivity, highSensitivityParameter}}; }
        }

        /// <summary>
        ///   Pack High-Sensitivity flag into gain word.
        /// </summary>
        /// <param name = "gain">The Gain value.</param>
        /// <param name = "flag">The high-sensitivity flag.</param>
        /// <returns></returns>
        private static ushort PackGainWord(ushort gain, ushort flag)
        {
            // Any non-zero flag sets bit 14, and zero leaves the gain unchanged. The gain is not
            // masked here, so a value above 0x3FFF would spill into bit 14 or bit 15. For example,
            // gain 0x0100 with flag 1 gives 0x4100.
            return (flag == 0) ? gain : (ushort) (gain | HighSensitivityFlag);
        }

        /// <summary>
        ///   Extract High-Sensitivity flag from gain word.
        /// </summary>
        /// <param name = "gainWord">The ADC Gain Word from the instrument.</param>
        /// <returns>The "High-Sensitivity" setting.</returns>
        private static ushort ExtractHighSensitivity(ushort gainWord)
        {
            // The result is either 0 or 0x4000, never 1. Callers that convert it rely only on
            // whether it is zero.
            return (ushort) (gainWord & HighSensitivityFlag);
        }

        /// <summary>
        ///   Extract Native Gain value from gain word.
        /// </summary>
        /// <param name = "gainWord">The ADC Gain Word from the instrument.</param>
        /// <returns>The "Native" Gain value.</returns>
        private static ushort ExtractGain(ushort gainWord)
        {
            // Drops bits 14 and 15, so 0x4123 gives 0x0123.
            return (ushort) (gainWord & GainMask);
        }

        private static uint ResolveAddress(CardDriver cardDriver, ushort adcIndex)
        {
            // ADC gain words start two words past the card's base address, one word per ADC. For
            // example, with base 0x100, ADC 3 is at 0x105.
            return (uint) (cardDriver.AddressInHostMemory + 2 + adcIndex);
        }

        /// <summary>
        /// Replaces only the flag and keeps the current gain bits. The caller is expected to hold
        /// LockObject. When the word is not writable, this returns false and leaves the cached word
        /// unchanged.
        /// </summary>
        public bool SetHighSensitivityInMemory(ushort nativeValue)
        {
            if (!writesEnabled)
            {
                return true;
            }
            if (!CanBeWrittenTo)
            {
                return false;
            }
            gainWord = PackGainWord(ExtractGain(gainWord), nativeValue);
            return WriteCurrentValueToMemory();
        }

        /// <summary>
        /// nativeValue is 0 when the read fails. On success it is 0 or 0x4000.
        /// </summary>
        public bool ReadHighSensitivityFromMemory(out ushort nativeValue)
        {
            nativeValue = 0;
            ushort word;
            if (!ReadValueFromMemory(out word))
            {
                return false;
            }
            nativeValue = ExtractHighSensitivity(word);
            return true;
        }

        /// <summary>
        /// The cached word takes the new flag only if the parameter accepts it. On rejection the
        /// cached word keeps the old flag, so it can be written back to memory.
        /// </summary>
        private bool ProcessHighSensitivity(ushort nativeValue)
        {
            if (!highSensitivityParameter.ProcessNativeValue(nativeValue))
            {
                return false;
            }
            gainWord = PackGainWord(ExtractGain(gainWord), nativeValue);
            return true;
        }

        #region Implementation of IHostsGainParameters

        /// <summary>
        ///   Set the native ADC gain value stored in the instrument.
        /// </summary>
        /// <param name = "nativeGainValue">The native ADC gain value.</param>
        /// <returns> <c>True</c> if the write succeeded. </returns>
        bool IHostsGainParameters.SetGainInMemory(ushort nativeGainValue)
        {
            // Replaces only the gain bits and keeps the high-sensitivity flag from the cached
            // word.
            if (!writesEnabled)
            {
                return true;
            }
            if (!CanBeWrittenTo)
            {
                return false;
            }
            gainWord = PackGainWord(nativeGainValue, ExtractHighSensitivity(gainWord));
            return WriteCurrentValueToMemory();
        }

        /// <summary>
        ///   Get the native gain value as stored in the instrument.
        /// </summary>
        /// <param name = "nativeGainValue">Contains the native ADC gain value read from the instrument if true is returned; otherwise logically 0.</param>
        /// <returns><c>true</c> if the read succeeded; otherwise <c>false</c>.</returns>
        bool IHostsGainParameters.ReadGainFromMemory(out ushort nativeGainValue)
        {
            nativeGainValue = 0;
            ushort word;
            if (!ReadValueFromMemory(out word))
            {
                return false;
            }
            nativeGainValue = ExtractGain(word);
            return true;
        }

        #endregion

        #region Overrides of HardwareObject

        /// <summary>
        /// Same pattern as ProcessHighSensitivity: a rejected gain leaves the cached word
        /// unchanged, so writing it back restores the previous gain.
        /// </summary>
        private bool ProcessGain(ushort nativeGainValue)
        {
            if (!gainParameter.ProcessNativeValue(nativeGainValue))
            {
                return false;
            }
            gainWord = PackGainWord(nativeGainValue, ExtractHighSensitivity(gainWord));
            return true;
        }

        /// <summary>
        /// The achieved gain always takes the raw gain from memory, even when the requested gain
        /// rejects it. If either the flag or the gain is rejected, the cached word, which still
        /// holds the rejected part's previous value, is written back to memory once. The result of
        /// that write is ignored.
        /// </summary>
        protected override void ProcessNewWordFromMemory(ushort newWord)
        {
            Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} ProcessNewWordFromMemory({1})", this, newWord);
            ushort highSensitivity = ExtractHighSensitivity(newWord);
            ushort gain = ExtractGain(newWord);

            lock (lockObject)
            {
                bool needToUpdateMemory = !ProcessHighSensitivity(highSensitivity);
                achievedGainParameter.ProcessNativeValue(gain);
                if (!ProcessGain(gain))
                {
                    needToUpdateMemory = true;
                }
                if (needToUpdateMemory)
                {
                    WriteCurrentValueToMemory();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Clearing the reference is why OperatingLevel and the parameters copy it to a local
            // before use.
            cardDriver = null;
        }

        #endregion

        #region Overrides of Object

        /// <summary>
        ///   Provides a string representation of this object.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Uses the cached word, not a fresh memory read.
            return string.Format("{0}.Adc[{1}]GainWord[@{2}][v:{3}]", cardDriver, adcIndex, LocalAddress, gainWord);
        }

        #endregion

        #region IHostsDeviceParameters Members

        Families IHostsDeviceParameters.Family
        {
            get { return Families.GraphLib; }
        }

        #endregion
    }

    #endregion
}
