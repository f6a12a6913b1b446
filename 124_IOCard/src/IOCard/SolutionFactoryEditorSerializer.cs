using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.IOCard;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IOCard.Adc;
using PRIRORA.SolraLor.Parameters;
using Adc = PRIRORA.IOCard.Adc;

namespace PRIRORA.IOCard
{
    /// <summary>
    /// Memory word holding the gain of a card ADC channel together with its high-sensitivity flag (bit 0x4000);
    /// the low 14 bits carry the gain value.
    /// </summary>
    internal sealed class SolutionFactoryEditorSerializer : WordInMemory, IHostsGainParameters, IHostsDeviceParameters
    {
        /// <summary>
        /// Bit 14 holds the sensitivity flag; the low 14 bits hold the gain.
        /// </summary>
        const ushort MASK_HISENS = 0x4000;
        const ushort MASK_VALUE = 0x3FFF;

        CardDriver adc;

        readonly ushort index;
        readonly bool canWrite;
        readonly object lockObject = new object();
        readonly VectorTableEditorSerializer sensitivityParameter;
        readonly Adc.GainParameter gainParameter;
        readonly AchievedGainDeviceParameter achievedGainParameter;
        ushort wordValue;

        /// <summary>
        /// Constructor.
        /// </summary>
        internal SolutionFactoryEditorSerializer(CardDriver adc, ushort index)
            : base(adc.CardHost, GetAddress(adc, index))
        {
            this.adc = adc;
            this.index = index;
            // The parameters are created before the word is built, because their initial values
            // define it.
            sensitivityParameter = new VectorTableEditorSerializer(this);
            gainParameter = new Adc.GainParameter(this);
            achievedGainParameter = new AchievedInputGainDeviceParameter(this,
                Adc.ParameterId.AchievedGain.ToString());

            this.canWrite = true;

            ushort gainValue;
            gainParameter.ConvertFormattedValueToNativeValue(gainParameter.FormattedValue, out gainValue);

            ushort sensitivityValue;
            sensitivityParameter.ConvertFormattedValueToNativeValue(sensitivityParameter.FormattedValue, out sensitivityValue);

            // Any nonzero sensitivity value sets the flag bit; e.g. gain 1638 with sensitivity 1
            // gives 0x4666.
            wordValue = CombineWord(gainValue, sensitivityValue);

            InitialiseMemory();
        }

        public override DeviceParameter[] DeviceParameters => new DeviceParameter[]
            {
                gainParameter, 
                achievedGainParameter, 
                sensitivityParameter
            };

        /// <summary>
        /// Returns (copy of) the latest read or written word value of the ADC sub-card.
        /// </summary>
        public override ushort Value { get { lock (lockObject) return wordValue; } }

        /// <summary>
        /// Returns the locking reference for the word value.
        /// </summary>
        public object LockObject => lockObject;

        /// <summary>
        /// Returns null after disposal, since disposing clears adc.
        /// </summary>
        public PRIRORA.IODevice.IProvidesOperatingLevel OperatingLevel { get { return adc?.CardHost.OperatingLevel; } }

        /// <summary>
        /// Input gain parameter.
        /// </summary>
        public GainDeviceParameter InputGainParameter { get { return gainParameter; } }

        /// <summary>
        /// Achieved gain parameter, reflecting the word read back from memory.
        /// </summary>
        public AchievedGainDeviceParameter AchievedGainParameter { get { return achievedGainParameter; } }

        /// <summary>
        /// Returns a list of all the ADC parameters.
        /// </summary>
        public Dictionary<Adc.ParameterId, DeviceParameter> Parameters => new Dictionary<Adc.ParameterId, DeviceParameter> 
        { 
            { Adc.ParameterId.Gain, gainParameter },
            { Adc.ParameterId.AchievedGain, achievedGainParameter },
            { Adc.ParameterId.HighSensitivity, sensitivityParameter }
        };

        /// <summary>
        /// Utility function for combining an ADC gain and sensitivity into one memory word.
        /// </summary>
        static ushort CombineWord(ushort gain, ushort sens)
        {
            // The sensitivity value is treated as a flag: zero leaves bit 14 clear, anything else
            // sets it.
            if (sens == 0) return gain;
            else return (ushort)(gain | MASK_HISENS);
        }

        /// <summary>
        /// Utility function for getting the masked ADC sensitivity bit of a word.
        /// </summary>
        static ushort MaskSensitivity(ushort word)
        {
            return (ushort)(word & MASK_HISENS);
        }

        /// <summary>
        /// Utility function for getting the masked ADC gain of a word.
        /// </summary>
        static ushort MaskGain(ushort word)
        {
            return (ushort)(word & MASK_VALUE);
        }

        static uint GetAddress(CardDriver dac, ushort index)
        {
            // ADC gain words begin 2 words past the driver's base address, one word per channel.
            return dac.AddressInHostMemory + 2U + index;
        }

        /// <summary>
        /// Called by the change handler for sens parameter, to set ADC-specific memory.
        /// </summary>
        public bool SetSensitivityInMemory(ushort sens)
        {
            if (!canWrite) return true;
            if (!CanBeWrittenTo) return false;

            // Keeps the current gain bits and replaces only the sensitivity bit.
            wordValue = CombineWord(MaskGain(wordValue), sens);
            return WriteCurrentValueToMemory();
        }

        /// <summary>
        /// Called by the sens-parameter to get ADC (memory) specific 'sens' part of the memory word.
        /// </summary>
        public bool ReadSensitivityFromMemory(out ushort sens)
        {
            sens = 0;
            ushort value;
            if (!this.ReadValueFromMemory(out value)) return false;

            // Returns the masked bit itself (0 or 0x4000), not 0 or 1.
            sens = MaskSensitivity(value);
            return true;
        }

        bool ProcessSensitivity(ushort newSens)
        {
            // The cached word changes only when the parameter accepts the value.
            if (!sensitivityParameter.ProcessNativeValue(newSens)) return false;

            wordValue = CombineWord(MaskGain(wordValue), newSens);
            return true;
        }

        /// <summary>
        /// Called by the change handler for (ADC specific) gain parameter, to set ADC-specific memory.
        /// </summary>
        bool IHostsGainParameters.SetGainInMemory(ushort gain)
        {
            if (!canWrite) return true;
            if (!CanBeWrittenTo) return false;

            // Keeps the current sensitivity bit and replaces only the gain bits.
            wordValue = CombineWord(gain, MaskSensitivity(wordValue));
            return WriteCurrentValueToMemory();
        }

        /// <summary>
        /// Called by the value-from-memory change handler for the (ADC specific and shared) gain parameter...
        /// ...to provide the gain, in memory, specific to the ADC.
        /// </summary>
        bool IHostsGainParameters.ReadGainFromMemory(out ushort gain)
        {
            gain = 0;
            ushort gainWord;
            if (!this.ReadValueFromMemory(out gainWord)) return false;

            gain = MaskGain(gainWord);
            return true;
        }

        bool ProcessGain(ushort newValue)
        {
            if (!gainParameter.ProcessNativeValue(newValue)) return false;

            wordValue = CombineWord(newValue, MaskSensitivity(wordValue));
            return true;
        }

        protected override void ProcessNewWordFromMemory(ushort newWord)
        {
            Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} ProcessNewWordFromMemory({1})", this, newWord);

            ushort newSens = MaskSensitivity(newWord);
            ushort newValue = MaskGain(newWord);

            // Both halves are processed under the lock that SetSensitivityInMemory callers also
            // take, so the cached word stays consistent.
            lock (lockObject)
            {
                // If either half is rejected, the cached word, holding the accepted halves, is
                // written back once.
                bool writeCurrentValue = !ProcessSensitivity(newSens);

                // The achieved gain takes the read value even when the gain parameter rejects it.
                achievedGainParameter.ProcessNativeValue(newValue);

                if (!ProcessGain(newValue)) writeCurrentValue = true;
                
                if (writeCurrentValue) WriteCurrentValueToMemory();
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            adc = null;
        }

        public override string ToString()
        {
            return $@"{adc}.Adc[{index}]GainWord[@{LocalAddress}][v:{wordValue}]";
        }

        Families IHostsDeviceParameters.Family => Families.Card;
    }
}
