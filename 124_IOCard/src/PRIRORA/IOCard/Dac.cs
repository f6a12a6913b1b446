/*
 * Exposes each DAC output of a card as a settings object backed by a name string and a gain word
 * in card memory. Create builds one DacConverter per container and hands the converters to the
 * card driver. It then wraps each container with its name and that converter's parameters in a
 * DacComplexParameter. DacComplexParameter turns settings into set requests and turns update
 * events into one-field DacSettings notifications. DacConverter writes its gain word on request
 * and rewrites it when the device reports a value the gain parameter rejects, while
 * DacGainParameter converts between decibels and that word.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IOCard;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.IOCard
{
    /// <summary>
    /// The parameter dictionary must hold the Gain and AchievedGain keys, as
    /// DacConverter.ParameterSet does, or the indexers below throw KeyNotFoundException.
    /// </summary>
    internal class DacComplexParameter : PRIRORA.IOCard.CardIO<DacSettings>
    {
        #region Private fields
        private readonly System.Collections.Generic.Dictionary<PRIRORA.IOCard.Dac.ParameterId, PRIRORA.IODevice.Parameter.DeviceParameter> _parameterSet;
        private PRIRORA.IODevice.Memory.NameStringInMemory _name;
        
        #endregion

        #region Constructor, destructor
        /// <summary>
        /// Private: instances come only from Create. Initialise runs after the fields are set
        /// because its handlers read NameInMemory and Gain.
        /// </summary>
        private DacComplexParameter(int hostIndex, PRIRORA.IODevice.DeviceIO host, PRIRORA.IODevice.Memory.NameStringInMemory name,
                    System.Collections.Generic.Dictionary<PRIRORA.IOCard.Dac.ParameterId, PRIRORA.IODevice.Parameter.DeviceParameter> parameterSet)
            : base(hostIndex, host, parameterSet.Values.ToArray())
        {
            this.NameInMemory = name;
            this._parameterSet = parameterSet;
            this.Initialise();
        }
        #endregion

        #region Public properties

        public PRIRORA.IODevice.Memory.NameStringInMemory NameInMemory
        {
            get { return this._name; }
            private set { this._name = value; }
        }

        internal GainDeviceParameter Gain => this._parameterSet[PRIRORA.IOCard.Dac.ParameterId.Gain] as GainDeviceParameter;
        internal GainDeviceParameter AchievedGain => this._parameterSet[Dac.ParameterId.AchievedGain] as GainDeviceParameter;

        /// <summary>
        /// Snapshot of the current name and formatted gain; null once disposed.
        /// </summary>
        public override DacSettings Settings
        {
            get
            {
                if (this.Disposed) return null;
                return new DacSettings()
                {
                    Name = this.NameInMemory.Value,
                    Gain = this.Gain.FormattedValue,
                };
            }
        }

        #endregion

        #region Private methods
        private void Initialise()
        {
            this.NameInMemory.ValueUpdated += this.OnNameOrParameterUpdated;
            this.Gain.ValueUpdated += this.OnGainOrParameterUpdated;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Applies only the fields the settings mark as set, each as a request on its parameter.
        /// Returns false when disposed or given null, and otherwise true without checking what the
        /// requests return.
        /// </summary>
        public override bool ApplySettings(DacSettings settings)
        {
            if (this.Disposed)
                return false;

            if (settings == null)
                return false;

            if (settings.FieldIsSet(DacSettings.Fields.Name))
                this._name.RequestSet(settings.Name);

            if (settings.FieldIsSet(DacSettings.Fields.Gain))
                this.Gain.RequestSet(settings.Gain);

            return true;
        }

        
        /// <summary>
        /// Disposes the name and every parameter in the dictionary, including the converter's gain
        /// parameters, and runs base disposal in finally.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    NameStringInMemory n = this.NameInMemory;
                    if (n != null)
                    {
                        n.Dispose();
                        this.NameInMemory = null;
                    }
                    this._parameterSet.Values.DisposeAll();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion

        #region For initialisation

        /// <summary>
        /// Converters are indexed 0 to n-1 by container position and passed to
        /// BuildServerAndClonePane before any wrapper exists. names needs an entry per container,
        /// or names[i] throws IndexOutOfRangeException. No containers yields an empty array.
        /// </summary>
        public static DacComplexParameter[] Create(CardDriver parent, PRIRORA.IODevice.DeviceIO[] containers, NameStringInMemory[] names)
        {
            DacConverter[] converters = containers.Select((container, i) => new DacConverter(parent, (ushort) i)).ToArray();
            parent.BuildServerAndClonePane(converters);
            return containers.Select((container, i) => new DacComplexParameter(i, container, names[i], converters[i].ParameterSet)).ToArray();
        }
        
        /// <summary>
        /// The settings carry only the name, so each event reports one changed field.
        /// </summary>
        private void OnNameOrParameterUpdated(object sender, PRIRORA.SolraLor.ParameterValueEventArgs<string> e)
        {
            // For the name, just send the name.
            SettingChanged(new DacSettings() {Name = e.Value});
        }

        private void OnGainOrParameterUpdated(object sender, PRIRORA.SolraLor.ParameterValueUpdatedEventArgs<double> e)
        {
            SettingChanged(new DacSettings() { Gain = e.Value });
        }
        #endregion
    }

    
    /// <summary>
    /// Gain in dB relative to the card's operating level, mapped onto a linear word in which 16383
    /// is the top of the range.
    /// </summary>
    internal sealed class DacGainParameter : GainDeviceParameter
    {
        public DacGainParameter(IHostsGainParameters host)
            : base(host)
        {
            // The limits are lambdas, so each read re-evaluates them against the current operating
            // level.
            this.GainRange = this.CreateGainRange();
            // At operating level 0, this converts to floor(16383 × 10^(−26.05/20)) = 816.
            this.InitialiseFormattedValue(0.0);
        }

        public override string Name
        {
            get { return PRIRORA.IOCard.Dac.ParameterId.Gain.ToString(); }
        }

        #region Value conversions
        private PRIRORA.IOCard.GainRange CreateGainRange()
        {
            return new PRIRORA.IOCard.GainRange()
            {
                LowerLimit = () => this.MinimumGainDb,
                UpperLimit = () => this.MaximumGainDb
            };
        }


        /// <summary>
        /// Adds the operating level, then computes linear = 10^((dB − 26.05)/20) and native =
        /// floor(16383 × linear); for example, 6.05 dB at level 0 gives 0.1 and 1638. Above about
        /// 38.09 dB after the level is added, the product exceeds 65535 and Convert.ToUInt16 throws
        /// OverflowException, while very low values floor to 0.
        /// </summary>
        public override bool ConvertFormattedValueToNativeValue(double formattedValue, out ushort nativeValue)
        {
            const double offset = 26.05;
            const double maxGain = 16383.0;

            double toBeMapped = formattedValue + this.GetOperatingLevelDecibels();
            double linear = System.Math.Pow(10.0, (toBeMapped - offset) / 20);
            nativeValue = Convert.ToUInt16(System.Math.Floor(maxGain * linear));
            return true;
        }

        /// <summary>
        /// Inverse mapping: dB = 26.05 + 20·log10(native / 16383), minus the operating level. 16383
        /// gives 26.05, 816 gives about −0.004 because of the flooring on the way in, and 0 gives
        /// negative infinity.
        /// </summary>
        public override bool ConvertNativeValueToFormattedValue(ushort nativeValue, out double formattedValue)
        {
            const double offset = 26.05;
            const double maxGain = 16383.0;

            double linear = Convert.ToDouble(nativeValue) / maxGain;
            double db = offset + 20 * System.Math.Log(linear, 10);
            formattedValue = db - this.GetOperatingLevelDecibels();
            return true;
        }

        /// <summary>
        /// At operating level 0 the range is −20 to 26.05 dB, that is native 81 to 16383; a level
        /// of 4 shifts it to −24 to 22.05.
        /// </summary>
        private double MinimumGainDb
        {
            get { return -20 - this.GetOperatingLevelDecibels(); }
        }

        private double MaximumGainDb
        {
            get { return 26.05 - this.GetOperatingLevelDecibels(); }
        }

        #endregion
    }
    
    /// <summary>
    /// Holds one DAC gain word at card address base + 18 + index. Unlike the ADC word it carries no
    /// flag bit, and writes go straight to the memory writer.
    /// </summary>
    internal sealed class DacConverter : PRIRORA.IODevice.Memory.WordInMemory, IHostsGainParameters, PRIRORA.IODevice.Parameter.IHostsDeviceParameters
    {
        private readonly CardDriver _parent;
        private readonly ushort _index;

        private readonly object _lock = new object();
        private readonly bool _gainIsWriteEnabled;
        /// <summary>
        /// Set on every request, even when the write that follows fails.
        /// </summary>
        private ushort _gainWord;
        private readonly DacGainParameter _gainParameter;
        private readonly AchievedGainDeviceParameter _achievedGainParameter;

        private const ushort gainMask = 0x3FFF; // 0011 1111 1111 1111: the two spare bits at the top of the gain word are ignored when reading it from the device.

        public DacConverter(CardDriver parent, ushort index)
            : base(parent.CardHost, GetAddress(parent, index))
        {
            this._parent = parent;
            this._index = index;
            
            this._gainParameter = new DacGainParameter(this);
            this._achievedGainParameter = new AchievedGainDeviceParameter(this, Dac.ParameterId.AchievedGain.ToString());

            this._gainIsWriteEnabled = true;
            // Set the initial value of the gain word and program it into the hardware (overwriting any previous value
            // that was left set in the memory from a previous run).
            ushort userGain;
            this._gainParameter.ConvertFormattedValueToNativeValue(this._gainParameter.FormattedValue, out userGain);
            this._gainWord = userGain;

            this.InitialiseMemory();
        }

        /// <summary>
        /// Static because it runs in the base constructor call; index 2 maps to base + 20.
        /// </summary>
        private static uint GetAddress(CardDriver parent, ushort index)
        {
            return parent.AddressInHostMemory + 18 + index;      // 18 = Offset of first DAC gain word.
        }

        /// <summary>
        /// A fresh dictionary on each call over the same two parameter instances.
        /// </summary>
        public System.Collections.Generic.Dictionary<Dac.ParameterId, PRIRORA.IODevice.Parameter.DeviceParameter> ParameterSet
        {
            get
            {
                return new System.Collections.Generic.Dictionary<Dac.ParameterId, PRIRORA.IODevice.Parameter.DeviceParameter>
                {
                    // Add in our parameters
                    {Dac.ParameterId.Gain, this._gainParameter},
                    {Dac.ParameterId.AchievedGain, this._achievedGainParameter },
                };
            }
        }
        
        #region DeviceParameter methods
        /// <summary>
        /// Lists only the gain; the achieved gain is reachable through ParameterSet and
        /// AchievedGainParameter.
        /// </summary>
        public override PRIRORA.IODevice.Parameter.DeviceParameter[] DeviceParameters
        {
            get { return new PRIRORA.IODevice.Parameter.DeviceParameter[] { this._gainParameter }; }
        }
        #endregion

        public override ushort Value
        {
            get { lock (this._lock) return this._gainWord; } // No need to mask gainWord, since it should have all bits zero at the top already.
        }

        object IHostsGainParameters.LockObject { get { return this._lock; } }
        public ushort GainWord
        {
            get { return this.Value; }
        }

        /// <summary>
        /// No null check, since _parent is readonly and never cleared.
        /// </summary>
        public PRIRORA.IODevice.IProvidesOperatingLevel OperatingLevel { get { return this._parent.CardHost.OperatingLevel; } }

        public PRIRORA.IOCard.GainDeviceParameter InputGainParameter { get { return this._gainParameter; } }
        public PRIRORA.IOCard.AchievedGainDeviceParameter AchievedGainParameter { get { return this._achievedGainParameter; } }

        /// <summary>
        /// Stores the word unmasked and writes it directly. Returns false when memory is not
        /// writable, when the writer is null or when the write fails.
        /// </summary>
        bool IHostsGainParameters.SetGainInMemory(ushort requestedGain)
        {
            if (!this._gainIsWriteEnabled) return true; // Success - write disabled

            if (!this.CanBeWrittenTo)
                return false;

            this._gainWord = requestedGain;

            var writer = this.MemoryWriter;

            if (writer == null || !writer.WriteMemory(this.LocalAddress, _gainWord))
                return false;
            else
                return true;
        }

        /// <summary>
        /// Returns the raw device word with the top two bits included, whereas the ADC masks them
        /// off.
        /// </summary>
        bool IHostsGainParameters.ReadGainFromMemory(out ushort actualGain)
        {
            return this.ReadValueFromMemory(out actualGain);
        }
        
        /// <summary>
        /// The achieved gain is updated outside the lock; the gain parameter sees the word only
        /// when it differs from _gainWord.
        /// </summary>
        protected override void ProcessNewWordFromMemory(ushort newWord)
        {
            // The achieved gain always follows what the device reports.
            this._achievedGainParameter.ProcessNativeValue((ushort)(newWord & gainMask));

            lock (this._lock)
            {
                // A reported word equal to the intended one needs no work, so a rewritten word
                // echoed back by the device is not processed again.
                if (this._gainWord == newWord)
                    return;

                if (this._gainParameter.ProcessNativeValue((ushort)(newWord & gainMask)))
                {
                    this._gainWord = newWord;
                    return;
                }

                // Restore the intended value in the device
                if (this.CanBeWrittenTo)
                {
                    var writer = this.MemoryWriter;

                    if (writer != null)
                        writer.WriteMemory(this.LocalAddress, this._gainWord);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    this._gainParameter.Dispose();
                    this._achievedGainParameter.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        public override string ToString()
        {
            return string.Format("{0}.Dac[{1}]GainWord[@{2}][v:{3}]", this._parent, this._index, this.LocalAddress, this._gainWord);
        }

        #region IHostsDeviceParameters Members

        PRIRORA.SolraLor.Parameters.Families PRIRORA.IODevice.Parameter.IHostsDeviceParameters.Family
        {
            get { return PRIRORA.SolraLor.Parameters.Families.Siemens; }
        }
        #endregion
    }
}
