/*
 * Maps one ADC gain word in card memory onto device parameters: bits 0 to 13 hold a gain value and
 * bit 14 (0x4000) holds a high-sensitivity flag, so every write recombines the two parts.
 * AdcConverter keeps the intended word in _gainWord under a lock. It splits each word the device
 * reports into its two parts and passes them to the gain, achieved-gain and high-sensitivity
 * parameters. When a part is rejected, it writes its own word back. AdcHighSensitivityParameter
 * writes its bit through the converter while holding the converter's lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IOCard;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IOCard
{
    /// <summary>
    /// Listens to ConfirmedValueUpdated and reads ConfirmedFormattedValue, where
    /// AdcGainOffsetGainParameter uses ValueUpdated and FormattedValue.
    /// </summary>
    internal sealed class AdcGainOffsetBoolParameter : PRIRORA.IOCard.Adc.GainOffsetParameter
    {
        public AdcGainOffsetBoolParameter(IHostsDeviceParameters host)
            : base(host)
        {
        }

        public override string Name
        {
            get { return PRIRORA.IOCard.Adc.ParameterId.AchievedGainOffset.ToString(); }
        }

        protected override void AttachValueChangedHandler(DeviceParameter<bool> deviceParameter)
        {
            deviceParameter.ConfirmedValueUpdated += this.OnConfirmedValueUpdated;
        }

        protected override bool SelectValue(DeviceParameter<bool> deviceParameter)
        {
            return deviceParameter.ConfirmedFormattedValue;
        }

        private void OnConfirmedValueUpdated(object sender, EventArgs e)
        {
            this.RefreshFormattedValue();
        }

        /// <summary>
        /// True only when every offsetting parameter has received at least one confirmed value; an
        /// empty dictionary gives true, since All holds over no elements.
        /// </summary>
        protected override bool ValidateOffsetters(Dictionary<DeviceParameter<bool>, double> offsettingParameters)
        {
            return offsettingParameters.Keys.All(p => p.ReceivedAnyConfirmedValue);
        }
    }
    
    internal sealed class AdcGainOffsetGainParameter : PRIRORA.IOCard.Adc.GainOffsetParameter
    {
        public AdcGainOffsetGainParameter(IHostsDeviceParameters host)
            : base(host)
        {
        }

        public override string Name
        {
            get { return PRIRORA.IOCard.Adc.ParameterId.GainOffset.ToString(); }
        }

        protected override void AttachValueChangedHandler(DeviceParameter<bool> deviceParameter)
        {
            deviceParameter.ValueUpdated += this.OnValueUpdated;
        }

        protected override bool SelectValue(DeviceParameter<bool> deviceParameter)
        {
            return deviceParameter.FormattedValue;
        }

        private void OnValueUpdated(object sender, EventArgs e)
        {
            this.RefreshFormattedValue();
        }
    }
    
    /// <summary>
    /// Holds one ADC's gain word at card address base + 2 + index and hosts the three parameters
    /// that read and write its parts.
    /// </summary>
    internal sealed class AdcConverter : PRIRORA.IODevice.Memory.WordInMemory, IHostsGainParameters, PRIRORA.IODevice.Parameter.IHostsDeviceParameters
    {
        #region Values and constants
        /// <summary>
        /// Set when the high-sensitivity native value is nonzero, which for the inverted parameter
        /// means a formatted value of false.
        /// </summary>
        private const ushort HighSensitivityBit = 16384; // High sensitivity bit
        /// <summary>
        /// Keeps bits 0 to 13; bit 15 is kept by neither mask, so it is dropped from every word
        /// read back.
        /// </summary>
        private const ushort GainMask = 16383;           // Lower bits of the word hold the gain
        #endregion

        #region Private fields
        private CardDriver _parent;
        private readonly ushort _index;
        /// <summary>
        /// Guards _gainWord; handed out through LockObject so parameter writes and
        /// ProcessNewWordFromMemory serialise on one object.
        /// </summary>
        private readonly object _lock = new object();
        private readonly bool _gainIsWriteEnabled;

        private readonly AdcHighSensitivityParameter _highSensitivityParameter;
        private readonly PRIRORA.IOCard.Adc.GainParameter _gainParameter;
        private readonly AchievedGainDeviceParameter _achievedGainParameter;
        /// <summary>
        /// The word this side wants in the device, returned by Value and rebuilt on every set.
        /// </summary>
        private ushort _gainWord;
        #endregion

        #region Constructor
        internal AdcConverter(CardDriver parent, ushort index)
            : base(parent.CardHost, GetAddress(parent, index))
        {
            this._parent = parent;
            this._index = index;

            this._highSensitivityParameter = new AdcHighSensitivityParameter(this);
            this._gainParameter = new PRIRORA.IOCard.Adc.GainParameter(this);
            this._achievedGainParameter = new Adc.AchievedInputGainDeviceParameter(this, Adc.ParameterId.AchievedGain.ToString());

            this._gainIsWriteEnabled = true;
            
            // Set the initial value of the gain word and program it into the hardware
            // (overwriting any previous value that was left set in the memory from a
            // previous run).

            ushort gainWord;
            ushort highSensitivityWord;

            // With the high-sensitivity parameter initialised to false, the inverted conversion
            // yields 1, so the combined word starts with bit 14 set.
            this._gainParameter.ConvertFormattedValueToNativeValue(this._gainParameter.FormattedValue, out gainWord);
            this._highSensitivityParameter.ConvertFormattedValueToNativeValue(this._highSensitivityParameter.FormattedValue, out highSensitivityWord);
            
            this._gainWord = CombineGainAndHighSensitivityWords(gainWord, highSensitivityWord);
            // Called only once _gainWord holds the combined word that Value reports.
            this.InitialiseMemory();
        }
        #endregion

        #region DeviceParameter methods
        /// <summary>
        /// A new array on each call: gain, achieved gain, then high sensitivity.
        /// </summary>
        public override PRIRORA.IODevice.Parameter.DeviceParameter[] DeviceParameters
        {
            get { return new PRIRORA.IODevice.Parameter.DeviceParameter[] { this._gainParameter, this._achievedGainParameter, this._highSensitivityParameter }; }
        }
        #endregion

        public override ushort Value
        {
            get { lock (this._lock) return this._gainWord; }
        }


        public object LockObject { get { return this._lock; } }

        public PRIRORA.IODevice.IProvidesOperatingLevel OperatingLevel
        {
            get
            {
                // The field is read once into a local so that a concurrent Dispose cannot null it
                // between the check and its use; after Dispose this returns null.
                var parent = this._parent;
                if (parent == null) return null;
                return parent.CardHost.OperatingLevel;
            }
        }
        public PRIRORA.IOCard.GainDeviceParameter InputGainParameter { get { return this._gainParameter; } }
        public PRIRORA.IOCard.AchievedGainDeviceParameter AchievedGainParameter { get { return this._achievedGainParameter; } }

        public System.Collections.Generic.Dictionary<PRIRORA.IOCard.Adc.ParameterId, PRIRORA.IODevice.Parameter.DeviceParameter> ParameterSet
        {
            get
            {
                return new Dictionary<PRIRORA.IOCard.Adc.ParameterId, PRIRORA.IODevice.Parameter.DeviceParameter>
                {
                    {PRIRORA.IOCard.Adc.ParameterId.Gain, this._gainParameter },
                    {PRIRORA.IOCard.Adc.ParameterId.AchievedGain, this._achievedGainParameter},
                    {PRIRORA.IOCard.Adc.ParameterId.HighSensitivity, this._highSensitivityParameter }
                };
            }
        }

        #region Private methods
        /// <summary>
        /// Any nonzero high-sensitivity word sets bit 14, while zero returns the gain word
        /// unchanged, so callers mask the gain first. Example: gain 0x0123 with 1 gives 0x4123, and
        /// with 0 gives 0x0123.
        /// </summary>
        private static ushort CombineGainAndHighSensitivityWords(ushort gainWord, ushort highSensitivityWord)
        {
            if (highSensitivityWord == 0)
                return gainWord;

            return (ushort)(gainWord | HighSensitivityBit);
        }

        /// <summary>
        /// Keeps only bit 14 and clears every other bit, giving 0 or 16384; for example, 0x4123
        /// gives 0x4000.
        /// </summary>
        private static ushort MaskOutTopBit(ushort word)
        {
            return (ushort)(word & HighSensitivityBit);
        }

        private static ushort MaskOutTopBitsFilter(ushort word)
        {
            return (ushort)(word & GainMask);
        }
        
        /// <summary>
        /// Static because it runs in the base constructor call, before any field is set; index 0
        /// maps to base + 2 and index 3 to base + 5.
        /// </summary>
        private static uint GetAddress(CardDriver parent, ushort index)
        {
            return parent.AddressInHostMemory + 2 + index;      // 2 = Offset of first ADC gain word.
        }

        /// <summary>
        /// Returns false without touching _gainWord when memory cannot be written; otherwise it
        /// replaces only bit 14, for example 0x4123 with 0 becomes 0x0123, and returns the result
        /// of writing the whole word.
        /// </summary>
        public bool SetHighSensitivityInMemory(ushort highSensitivityWord)
        {
            if (!this._gainIsWriteEnabled)
                return true; // Success

            if (!this.CanBeWrittenTo)
                return false;

            this._gainWord = CombineGainAndHighSensitivityWords(MaskOutTopBitsFilter(this._gainWord), highSensitivityWord);

            return this.WriteCurrentValueToMemory();
        }

        public bool ReadHighSensitivityFromMemory(out ushort highSensitivityWord)
        {
            //
            // Since this is shared with the gain value, be careful to take only the top bit of the word.
            //
            highSensitivityWord = 0;
            ushort word;
            if (!this.ReadValueFromMemory(out word))
                return false;

            // Yields 0 or 16384, which the inverted conversion reads as true and false
            // respectively.
            highSensitivityWord = MaskOutTopBit(word);
            return true;
        }

        /// <summary>
        /// Bit 14 of _gainWord changes only if the parameter accepts the value; a rejected value
        /// leaves the old bit for the write-back in ProcessNewWordFromMemory.
        /// </summary>
        private bool ProcessHighSensitivityWord(ushort highSensitivityWord)
        {
            if (!this._highSensitivityParameter.ProcessNativeValue(highSensitivityWord))
                return false;
            
            this._gainWord = CombineGainAndHighSensitivityWords(MaskOutTopBitsFilter(this._gainWord), highSensitivityWord);
            return true;
        }
        #endregion

        #region IHostsGainParameters Members

        /// <summary>
        /// The new gain replaces the low bits while the current bit 14 of _gainWord is carried
        /// over, then the whole word is written.
        /// </summary>
        bool IHostsGainParameters.SetGainInMemory(ushort gainWord)
        {
            if (!this._gainIsWriteEnabled)
                return true; // Success

            if (!this.CanBeWrittenTo)
                return false;

            // Ensure that top bit is being carried through.
            this._gainWord = CombineGainAndHighSensitivityWords(gainWord, MaskOutTopBit(this._gainWord));
            return this.WriteCurrentValueToMemory();
        }

        /// <summary>
        /// Out value is 0 and the result false when the read fails.
        /// </summary>
        bool IHostsGainParameters.ReadGainFromMemory(out ushort gainWord)
        {
            //
            // Since this is shared with the high sensitivity value, be careful to take only the lower bits of the word.
            //
            gainWord = 0;
            ushort word;
            if (!this.ReadValueFromMemory(out word))
                return false;

            gainWord = MaskOutTopBitsFilter(word);
            return true;
        }
        
        /// <summary>
        /// _gainWord changes only if the gain parameter accepts the value, and bit 14 is taken from
        /// _gainWord as it stands now.
        /// </summary>
        private bool ProcessGainWord(ushort gainWord)
        {
            if (!this._gainParameter.ProcessNativeValue(gainWord))
              return false;

            this._gainWord = CombineGainAndHighSensitivityWords(gainWord, MaskOutTopBit(this._gainWord));

            return true;
        }

        #endregion

        protected override void ProcessNewWordFromMemory(ushort newWord)
        {
            this.Trace.TraceEvent(TraceEventType.Verbose, 0, "{0} ProcessNewWordFromMemory({1})", this, newWord);

            ushort newHighSensitivity = MaskOutTopBit(newWord);
            ushort newGain = MaskOutTopBitsFilter(newWord);

            // Parameters
            lock (this._lock)
            {
                // High sensitivity goes first so that ProcessGainWord, which reads bit 14 from
                // _gainWord, carries the newly accepted flag.
                bool writeBack = !this.ProcessHighSensitivityWord(newHighSensitivity);

                // Always display the achieved gain.
                this._achievedGainParameter.ProcessNativeValue(newGain);

                if (!this.ProcessGainWord(newGain))
                {
                    // If there's nowhere for the value to go or it is known to be bad, then we
                    // set the value back to the hardware to override the bad value. The next
                    // response back from the hardware should confirm the value has been set.
                    writeBack = true;
                }

                // Example: the device reports 0x0200 while _gainWord is 0x4100. If flag 0 is
                // accepted but gain 0x0200 is rejected, _gainWord becomes 0x0100 and that word is
                // written back, while the achieved gain still shows 0x0200.
                if (writeBack)
                    WriteCurrentValueToMemory();
            }
        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Cleared after base disposal; later OperatingLevel calls return null and ToString
            // prints an empty parent.
            this._parent = null;
        }

        public override string ToString()
        {
            return string.Format("{0}.Adc[{1}]GainWord[@{2}][v:{3}]", this._parent, this._index, this.LocalAddress, this._gainWord);
        }

        #region IHostsDeviceParameters Members

        PRIRORA.SolraLor.Parameters.Families PRIRORA.IODevice.Parameter.IHostsDeviceParameters.Family
        {
            get { return PRIRORA.SolraLor.Parameters.Families.Siemens; }
        }
        #endregion
    }

    // The high sensitivity bit in the gain word.
    internal sealed class AdcHighSensitivityParameter : InvertedBoolDeviceParameter
    {
        public const bool DefaultValue = false;

        /// <summary>
        /// Host converter; cleared on Dispose, after which SetValueInHost and GetCurrentNativeValue
        /// return false.
        /// </summary>
        private AdcConverter _divider;

        internal AdcHighSensitivityParameter(AdcConverter host)
            : base(host)
        {
            this._divider = host;

            this.InitialiseFormattedValue(false);
        }

        public override string Name
        {
            get { return PRIRORA.IOCard.Adc.ParameterId.HighSensitivity.ToString(); }
        }

        /// <summary>
        /// Converts the requested value to its native word and has the converter replace bit 14
        /// while holding the converter's lock, so this read-modify-write of the shared word cannot
        /// interleave with ProcessNewWordFromMemory.
        /// </summary>
        protected override bool SetValueInHost(bool value)
        {
            var divider = this._divider;
            if (divider == null) return false;

            ushort nativeValue;
            if (!this.ConvertFormattedValueToNativeValue(value, out nativeValue))
                return false;

            lock (divider.LockObject)
            {
                if (!divider.SetHighSensitivityInMemory(nativeValue))
                {
                    this.Trace.TraceEvent(TraceEventType.Warning, 0, "{0} SetValueInHardware({1}): FAILED to set memory to {1}", this, value);
                    return false;
                }
            }

            return true;
        }

        public override void BuildNetParameter()
        {
            this.NetParameter = new BoolParameter(this.Name, this);
        }

        /// <summary>
        /// Reads bit 14 from device memory; returns false with 0 after disposal or a failed read.
        /// </summary>
        public override bool GetCurrentNativeValue(out ushort nativeValue)
        {
            nativeValue = 0;
            var divider = this._divider;
            if (divider == null) return false;
            return divider.ReadHighSensitivityFromMemory(out nativeValue);
        }

        /// <summary>
        /// Drops only the reference; the converter itself is not disposed here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    this._divider = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        public override string ToString()
        {
            return string.Format("{0}.HighSensitivityParameter[{1}]", this._divider, this.FormattedValue);
        }

    }
}
