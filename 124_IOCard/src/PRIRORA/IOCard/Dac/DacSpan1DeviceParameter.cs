/*
 * Models the card's voltage DAC channels and their gain words. Create builds one DacGainWord per
 * channel IO, hands the whole set to the card driver, then wraps each word's parameters together
 * with the channel's name in a VoltageDac. Each DacGainWord caches one 16-bit word in host memory
 * and writes requested gains to it. When memory reports a new word, it passes the lower 14 bits to
 * its achieved and requested gain parameters. DacGainDeviceParameter converts between a gain in
 * dB, taken relative to the host's operating level, and a native DAC count on a logarithmic scale,
 * with 16383 as the 26.05 dB reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.IOCard.Dac
{
    /// <summary>
    /// A single DAC channel that exposes its name and gain as DacSettings. The parameter dictionary
    /// it receives is keyed by ParameterId and must contain Gain, because the constructor's event
    /// wiring reads that entry.
    /// </summary>
    internal class VoltageDac :
        CardIO<DacSettings>
    {
        private readonly Dictionary<ParameterId, DeviceParameter> parameters;
        private NameStringInMemory nameInMemory;

        #region Constructors

        private VoltageDac(int index, DeviceIO io, NameStringInMemory name, Dictionary<ParameterId, DeviceParameter> parameters)
            : base(index, io, parameters.Values.ToArray())
        {
            NameInMemory = name;
            this.parameters = parameters;

            // Attaching here needs NameInMemory and the parameter dictionary to be assigned first,
            // because AttachEventHandlers dereferences both.
            AttachEventHandlers();
        }

        #endregion

        public NameStringInMemory NameInMemory
        {
            get { return nameInMemory; }
            private set { nameInMemory = value; }
        }

        /// <summary>
        ///   the "Gain" parameter.
        /// </summary>
        internal GainDeviceParameter GainParameter
        {
            // The indexer throws KeyNotFoundException when the key is absent, and the as-cast
            // gives null if the stored parameter is not a GainDeviceParameter.
            get { return parameters[ParameterId.Gain] as GainDeviceParameter; }
        }

        /// <summary>
        ///   the "Achieved gain" parameter.
        /// </summary>
        internal GainDeviceParameter AchievedGainParameter
        {
            get { return parameters[ParameterId.AchievedGain] as GainDeviceParameter; }
        }

        #region IDac<DacSettings> Members

        public override DacSettings Settings
        {
            get
            {
                // Each read builds a new snapshot, and after disposal it returns null.
                return Disposed
                           ? null
                           : new DacSettings
                                 {
                                     Name = NameInMemory.Value,
                                     Gain = GainParameter.FormattedValue,
                                 };
            }
        }

        private void AttachEventHandlers()
        {
            NameInMemory.ValueUpdated += OnNameUpdated;
            GainParameter.ValueUpdated += OnGainUpdated;
        }

        public override bool ApplySettings(DacSettings settings)
        {
            if (Disposed)
            {
                return false;
            }
            if (settings == null)
            {
                return false;
            }
            // Only fields marked as set are requested, so a partial DacSettings leaves the other
            // setting alone. A true result means the requests were issued, because the RequestSet
            // results are not inspected.
            if (settings.FieldIsSet(DacSettings.Fields.Name))
            {
                NameInMemory.RequestSet(settings.Name);
            }
            if (settings.FieldIsSet(DacSettings.Fields.Gain))
            {
                GainParameter.RequestSet(settings.Gain);
            }
            return true;
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // The name is disposed and cleared before the parameters, and the null check
                    // makes a repeated dispose skip it.
                    NameStringInMemory name = NameInMemory;
                    if (name != null)
                    {
                        name.Dispose();
                        NameInMemory = null;
                    }

                    parameters.Values.DisposeAll();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        ///   Factory method to build the array of <see cref = "VoltageDac" />s available on the installed instrument.
        /// </summary>
        /// <param name = "cardDriver">The card driver.</param>
        /// <param name = "ios">The device IOs of the DAC channels.</param>
        /// <param name = "names">The names of the DAC channels.</param>
        /// <returns>An array of <see cref = "VoltageDac" /> objects.</returns>
        public static VoltageDac[] Create(CardDriver cardDriver, DeviceIO[] ios, NameStringInMemory[] names)
        {
            // All gain words are created and given to the driver together before any VoltageDac
            // exists, and each word is addressed by its position in ios.
            DacGainWord[] gainWords = ios.Select((io, index) => new DacGainWord(cardDriver, (ushort) index)).ToArray();
            cardDriver.RebuildXmlFileAndDisconnectNetwork(gainWords);
            // names is indexed by the same position, so it needs at least as many entries as ios.
            // Each read of Parameters builds a new dictionary around the word's parameter objects.
            return ios.Select((io, index) => new VoltageDac(index, io, names[index], gainWords[index].Parameters)).ToArray();
        }

        /// <summary>
        ///   The <see cref = "NameInMemory" /> has been modified - raise the SettingChanged event.
        /// </summary>
        private void OnNameUpdated(object sender, ParameterValueEventArgs<string> e)
        {
            // The raised settings carry only the changed field.
            SettingChanged(new DacSettings {Name = e.Value});
        }

        /// <summary>
        ///   The gain parameter has been modified. Raise the SettingChanged event.
        /// </summary>
        private void OnGainUpdated(object sender, ParameterValueEventArgs<double> e)
        {
            SettingChanged(new DacSettings {Gain = e.Value});
        }
    }

    /// <summary>
    /// The gain of a DAC channel: its formatted value is in dB relative to the operating level, and
    /// its native value is the DAC count.
    /// </summary>
    internal sealed class DacGainDeviceParameter : GainDeviceParameter
    {
        /// <summary>
        ///   The native DAC value that corresponds to the reference output level.
        /// </summary>
        private const double DacReferenceValue = 16383;

        /// <summary>
        ///   The output level in dB at the reference native DAC value.
        /// </summary>
        private const double ReferenceDecibels = 26.05;

        #region Constructors

        public DacGainDeviceParameter(IHostsGainParameters host)
            : base(host)
        {
            // The limits are passed as methods rather than values, so they are recomputed against
            // the current operating level each time the range is read.
            GainRange = CreateGainRange();
            // Starts at 0 dB. DacGainWord's constructor turns this into its first native word,
            // which with a 0 dB operating level is floor(16383 × 10^(−26.05/20)) = 816.
            InitialiseFormattedValue(0);
        }

        #endregion

        #region Overrides of DeviceParameterBase<double>

        public override string Name
        {
            get { return ParameterId.Gain.ToString(); }
        }

        /// <summary>
        ///   Resolves the <see cref = "GainRange" /> for this DAC.
        /// </summary>
        /// <returns>The <see cref = "GainRange" /> to use for this DAC.</returns>
        private GainRange CreateGainRange()
        {
            return new GainRange {LowerLimit = GetLowerLimit, UpperLimit = GetUpperLimit};
        }
        #endregion

        #region Overrides of GainDeviceParameter

        /// <summary>
        /// With a 0 dB operating level, 26.05 dB gives a factor of 1 and native 16383, and 20.03 dB
        /// gives about 0.5 and native 8191. Floor always rounds down. A gain above about 38.1 dB at
        /// that operating level gives a result over 65535, and Convert.ToUInt16 then throws
        /// OverflowException.
        /// </summary>
        public override bool ConvertFormattedValueToNativeValue(double formattedValue, out ushort nativeValue)
        {
            double outputSpan = formattedValue + GetOperatingLevelDecibels();
            double d_to_a_value = Math.Pow(10, (outputSpan - ReferenceDecibels)/20);
            nativeValue = Convert.ToUInt16(Math.Floor(DacReferenceValue*d_to_a_value));

            return true;
        }

        /// <summary>
        /// Reverses the conversion above: native 16383 maps back to 26.05 dB minus the operating
        /// level, and 8191 to about 20.03 dB. Native 0 gives the logarithm of 0, so the result is
        /// negative infinity. Because the forward path floors, a round trip can land slightly below
        /// the requested gain.
        /// </summary>
        public override bool ConvertNativeValueToFormattedValue(ushort nativeValue, out double formattedValue)
        {
            double d_to_a_value = Convert.ToDouble(nativeValue)/DacReferenceValue;
            double outputSpan = ReferenceDecibels + 20*Math.Log(d_to_a_value, 10);
            formattedValue = outputSpan - GetOperatingLevelDecibels();
            return true;
        }

        #endregion

        /// <summary>
        /// With a 0 dB operating level the range runs from −20 dB (native about 81) to 26.05 dB
        /// (native 16383), and both limits shift down as the operating level rises.
        /// </summary>
        private double GetLowerLimit()
        {
            return -20 - GetOperatingLevelDecibels();
        }

        private double GetUpperLimit()
        {
            return ReferenceDecibels - GetOperatingLevelDecibels();
        }
    }

    /// <summary>
    /// Holds one DAC channel's gain word in host memory and hosts its requested and achieved gain
    /// parameters. gainWord is the cached copy, guarded by lockObject.
    /// </summary>
    internal sealed class DacGainWord : WordInMemory,
            IHostsGainParameters, IHostsDeviceParameters
    {
        #region member constants

        /// <summary>
        /// The lower 14 bits carry the gain. ProcessNewWordFromMemory clears the upper two bits
        /// before the parameters see the value.
        /// </summary>
        private const ushort GainMask = 0x3FFF;

        private const int DacOffset = 18;

        #endregion

        #region member fields

        private readonly CardDriver cardDriver;
        private readonly ushort dacIndex;
        private readonly bool writesEnabled;

        private readonly object lockObject = new object();

        private ushort gainWord;

        private readonly GainDeviceParameter gainParameter;
        private readonly AchievedGainDeviceParameter achievedGainParameter;

        #endregion

        #region Constructors

        public DacGainWord(CardDriver cardDriver, ushort dacIndex)
            : base(cardDriver.CardHost, ResolveAddress(cardDriver, dacIndex))
        {
            this.cardDriver = cardDriver;
            this.dacIndex = dacIndex;
            gainParameter = new DacGainDeviceParameter(this);
            achievedGainParameter = new AchievedGainDeviceParameter(this, ParameterId.AchievedGain.ToString());
            writesEnabled = true;

            ushort gainValue;
            // The cached word starts as the native form of the parameter's initial formatted
            // value, and InitialiseMemory runs only after it is set.
            gainParameter.ConvertFormattedValueToNativeValue(gainParameter.FormattedValue, out gainValue);
            gainWord = gainValue;

            InitialiseMemory();
        }

        private static uint ResolveAddress(CardDriver cardDriver, ushort dacIndex)
        {
            // Example: with the card at host address 0x100, DAC index 2 resolves to 0x100 + 18 + 2
            // = 0x114.
            return (uint) (cardDriver.AddressInHostMemory + DacOffset + dacIndex);
        }

        /// <summary>
        ///   provide dictionary of parameters for upstream monitoring.
        /// </summary>
        public Dictionary<ParameterId, DeviceParameter> Parameters
        {
            // Each read builds a new dictionary holding both parameters, whereas DeviceParameters
            // below lists only the requested gain.
            get { return new Dictionary<ParameterId, DeviceParameter> {{ParameterId.Gain, gainParameter}, {ParameterId.AchievedGain, achievedGainParameter}}; }
        }

        #endregion

        #region Overrides of WordInHardware

        public override DeviceParameter[] DeviceParameters
        {
            get { return new DeviceParameter[] {gainParameter}; }
        }

        #endregion

        /// <summary>
        ///   Returns the <see cref="Value" /> of the Gain word.
        /// </summary>
        public override ushort Value
        {
            get
            {
                lock (lockObject)
                {
                    return gainWord;
                }
            }
        }

        #region Implementation of IHostsGainParameters

        /// <summary>
        /// This is the same lock that Value and ProcessNewWordFromMemory take, so callers can group
        /// several steps on the word under it.
        /// </summary>
        object IHostsGainParameters.LockObject
        {
            get { return lockObject; }
        }

        public ushort GainWordValue
        {
            get { return Value; }
        }

        public IProvidesOperatingLevel OperatingLevel
        {
            get { return cardDriver.CardHost.OperatingLevel; }
        }

        public GainDeviceParameter InputGainParameter
        {
            get { return gainParameter; }
        }

        public AchievedGainDeviceParameter AchievedGainParameter
        {
            get { return achievedGainParameter; }
        }

        /// <summary>
        /// The cached word is replaced before the write. It keeps the new value even when no writer
        /// is present or the write fails, and in that case false is returned.
        /// </summary>
        bool IHostsGainParameters.SetGainInMemory(ushort nativeGainValue)
        {
            if (!writesEnabled)
            {
                return true;
            }
            if (!CanBeWrittenTo)
            {
                return false;
            }
            gainWord = nativeGainValue;
            IWritesMemory memoryWriter = MemoryWriter;
            if (memoryWriter == null || !memoryWriter.WriteMemory(LocalAddress, gainWord))
            {
                return false;
            }
            return true;
        }

        bool IHostsGainParameters.ReadGainFromMemory(out ushort nativeGainValue)
        {
            // Returns the whole word as read, without clearing the upper two bits.
            return ReadValueFromMemory(out nativeGainValue);
        }

        #endregion

        #region Overrides of HardwareObject

        protected override void ProcessNewWordFromMemory(ushort newWord)
        {
            // Example: an incoming word of 0xC123 becomes 0x0123 before either parameter sees it.
            ushort p_value_unsigned = (ushort) (newWord & GainMask);
            // The achieved gain is updated from every incoming word, outside the lock and before
            // the duplicate check.
            AchievedGainParameter.ProcessNativeValue(p_value_unsigned);
            lock (lockObject)
            {
                // The comparison uses the unmasked word, so a change confined to the upper two
                // bits still counts as a new word.
                if (gainWord == newWord)
                {
                    return;
                }
                // If the requested-gain parameter accepts the value, the new word becomes the
                // cache. Otherwise the cached word is written back, so memory returns to the last
                // accepted value.
                if (InputGainParameter.ProcessNativeValue(p_value_unsigned))
                {
                    gainWord = newWord;
                    return;
                }
                if (CanBeWrittenTo)
                {
                    IWritesMemory memoryWriter = MemoryWriter;
                    if (memoryWriter != null)
                    {
                        memoryWriter.WriteMemory(LocalAddress, gainWord);
                    }
                }
            }
        }

        #region Overrides of WordInHardware

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Both owned parameters are disposed before the base class releases the word.
                    gainParameter.Dispose();
                    achievedGainParameter.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion

        #endregion

        #region Overrides of Object

        /// <summary>
        ///   Provides a string representation of this gain word.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("{0}.Dac[{1}]GainWord[@{2}][v:{3}]", cardDriver, dacIndex, LocalAddress, gainWord);
        }

        #endregion

        #region Implementation of IHostsDeviceParameters

        Families IHostsDeviceParameters.Family
        {
            get { return Families.GraphLib; }
        }

        #endregion
    }
}
