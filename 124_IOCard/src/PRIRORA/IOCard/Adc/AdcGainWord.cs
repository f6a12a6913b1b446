using System.Collections.Generic;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IOCard.Adc;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.IOCard.Adc
{
    /// <summary>
    /// An ADC gain register holding the gain and the high sensitivity bit, located within the local memory given to it.
    /// </summary>
    internal sealed class AdcGainWord : WordInMemory, IHostsGainParameters, IHostsDeviceParameters
    {
        /// <summary>
        /// Bit 14 holds high sensitivity; the gain uses bits 0 to 13, so the two never overlap.
        /// </summary>
        private const ushort HighSensitivityMask = 16384; // (1 << 14)  - controls high sensitivity bit mask
        private const ushort GainMask = 16383; // (1 << 14) - 1

        private CardDriver cardDriver;
        private readonly ushort wordIndex;
        private readonly bool initialised;
        private readonly HighSensitivityParameter highSensitivityParameter;
        private readonly GainParameter gainParameter;
        private readonly AchievedGainDeviceParameter achievedGainParameter;
        private ushort currentWord;

        internal AdcGainWord(CardDriver card, ushort index)
            : base(card.CardHost, GetAddress(card, index))
        {
            cardDriver = card;
            wordIndex = index;
            
            highSensitivityParameter = new HighSensitivityParameter(this);
            gainParameter = new GainParameter(this);
            // Uses the input-specific achieved gain type while exposing it through the common base
            // type.
            achievedGainParameter = new AchievedInputGainDeviceParameter(this, ParameterId.AchievedGain.ToString());

            // While false, the set methods return true without touching memory.
            initialised = true;

            // Set the gain word initial value before we become live
            ushort gainWord, hsWord;
            gainParameter.ConvertFormattedValueToNativeValue(gainParameter.FormattedValue, out gainWord);
            highSensitivityParameter.ConvertFormattedValueToNativeValue(highSensitivityParameter.FormattedValue, out hsWord);
            // Both parts are combined so the first live word carries the default gain and the
            // default sensitivity together.
            currentWord = CombineWord(gainWord, hsWord);

            // Access by the local memory writer is now permitted
            InitialiseMemory();
        }

        private readonly object syncRoot = new object();

        public override DeviceParameter[] DeviceParameters
        {
            get { return new DeviceParameter[] { gainParameter, achievedGainParameter, highSensitivityParameter }; }
        }

        public override ushort Value
        {
            get
            {
                lock (syncRoot)
                    return currentWord;
            }
        }

        public object LockObject { get { return syncRoot; } }

        /// <summary>
        /// The operating level of the card hosting the gain.
        /// </summary>
        /// <remarks>
        /// Once the register has been disposed, this is null.
        /// </remarks>
        public IProvidesOperatingLevel OperatingLevel
        {
            get
            {
                var card = cardDriver;
                // Null after dispose because the card reference is cleared then.
                return null == card ? null : card.CardHost.OperatingLevel;
            }
        }

        /// <summary>
        /// The writable input gain parameter.
        /// </summary>
        public GainDeviceParameter InputGainParameter { get { return gainParameter; } }

        /// <summary>
        /// The read-only achieved gain.
        /// </summary>
        public AchievedGainDeviceParameter AchievedGainParameter { get { return achievedGainParameter; } }

        public Dictionary<ParameterId, DeviceParameter> ParametersById => new Dictionary<ParameterId, DeviceParameter>
        {
            {ParameterId.Gain, gainParameter},
            {ParameterId.AchievedGain, achievedGainParameter},
            {ParameterId.HighSensitivity, highSensitivityParameter}
        };

        ///<summary>
        /// Combine the native gain and high sensitivity values into one word.
        ///</summary>
        private static ushort CombineWord(ushort gain, ushort highSensitivity)
        {
            // Any nonzero input sets the bit; the gain is not masked here, so callers pass only
            // 14-bit gains.
            return highSensitivity == 0
                ? gain
                : (ushort)(gain | HighSensitivityMask);
        }

        private static ushort GetHighSensitivityBits(ushort word)
        {
            return (ushort)(word & HighSensitivityMask);
        }

        /// <summary>
        /// Extract the gain bits from the word.
        /// </summary>
        private static ushort GetGainBits(ushort word)
        {
            return (ushort)(word & GainMask);
        }

        private static uint GetAddress(CardDriver card, ushort index)
        {
            // ADC words start 2 words past the card's base address, one word per index.
            return (uint)(card.AddressInHostMemory + 2 + index);
        }

        /// <summary>
        /// Perform the logic to set the (n) bit where n is high sensitivity mask on the high sensitivity register.
        /// </summary>
        /// <param name="highSensitivity">The native high sensitivity value.</param>
        /// <returns>True if successful.</returns>
        public bool SetHighSensitivityInMemory(ushort highSensitivity)
        {
            if (!initialised)
                return true;

            if (!CanBeWrittenTo)
                return false;

            // Keeps the current gain bits so changing sensitivity never changes gain.
            currentWord = CombineWord(GetGainBits(currentWord), highSensitivity);

            return WriteCurrentValueToMemory();
        }

        /// <summary>
        /// Read back the high sensitivity bit from memory.
        /// </summary>
        public bool ReadHighSensitivityFromMemory(out ushort highSensitivity)
        {
            // Zero on a failed read so the out value is always defined.
            highSensitivity = 0;
            ushort word;
            if (!ReadValueFromMemory(out word))
                return false;

            highSensitivity = GetHighSensitivityBits(word);
            return true;
        }

        /// <summary>
        /// Update the parameters affected by the High Sensitivity Bit.
        /// </summary>
        private bool UpdateHighSensitivity(ushort highSensitivity)
        {
            // On rejection the cache keeps its old bit, which a resend then restores in hardware.
            if (!highSensitivityParameter.ProcessNativeValue(highSensitivity))
                return false;

            currentWord = CombineWord(GetGainBits(currentWord), highSensitivity);
            return true;
        }

        /// <summary>
        /// Perform the logic to write the set value to the Gain, and return the actual.
        /// </summary>
        /// <param name="nativeGain">The native gain range.</param>
        /// <returns>True if successful.</returns>
        bool IHostsGainParameters.SetGainInMemory(ushort nativeGain)
        {
            if (!initialised)
                return true;

            if (!CanBeWrittenTo)
                return false;

            // Keeps the current sensitivity bit so a gain write never clears it.
            currentWord = CombineWord(nativeGain, GetHighSensitivityBits(currentWord));

            return WriteCurrentValueToMemory();
        }

        bool IHostsGainParameters.ReadGainFromMemory(out ushort nativeGain)
        {
            // Zero on a failed read so the out value is always defined.
            nativeGain = 0;
            ushort word;
            if (!ReadValueFromMemory(out word))
                return false;

            nativeGain = GetGainBits(word);
            return true;
        }

        /// <summary>
        /// Update the parameters affected by the Gain register.
        /// </summary>
        private bool UpdateGain(ushort gain)
        {
            var accepted = gainParameter.ProcessNativeValue(gain);
            if (!accepted)
                return false;

            // Only runs once the gain parameter accepted the value, so the cache never holds a
            // rejected gain.
            currentWord = CombineWord(gain, GetHighSensitivityBits(currentWord));
            return true;
        }

        /// <summary>
        /// React to a sudden external change to the hardware memory.
        /// </summary>
        /// <param name="newWord">The new word.</param>
        protected override void ProcessNewWordFromMemory(ushort newWord)
        {
            Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "{0} ProcessNewWordFromMemory({1})", this, newWord);

            var control = GetHighSensitivityBits(newWord);
            var gain = GetGainBits(newWord);

            lock (syncRoot)
            {
                // Resend the current value if either part is rejected - gain is a compound parameter;
                // high sensitivity is only written with gain writes in the same write function, so we must resend the high sensitivity.
                var doResend = !UpdateHighSensitivity(control);

                // Achieved gain is recorded whatever the requested parameters decide, since it
                // reflects hardware as read.
                achievedGainParameter.ProcessNativeValue(gain);

                // Both parts are always processed; a rejection of either triggers one resend of
                // the whole cached word.
                if (!UpdateGain(gain))
                    doResend = true;

                if (doResend)
                    WriteCurrentValueToMemory();
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Cleared after the base dispose so OperatingLevel reports null from then on.
            cardDriver = null;
        }

        public override string ToString()
        {
            return string.Format("{0}.Adc[{1}]GainWord[@{2}][v:{3}]", cardDriver, wordIndex, LocalAddress, currentWord);
        }

        Families IHostsDeviceParameters.Family => Families.Adc;

        string IHostsDeviceParameters.ParameterNamePrefix => string.Empty;

        string IHostsDeviceParameters.ParameterNameSuffix => string.Empty;
    }
}
