/*
 * Exposes each DAC output channel's name and gain as settings and keeps one gain word in card
 * memory per channel. BuildAllChannels first creates one DacGainWord per DeviceIO and hands them
 * all to CloseFormAndPublishLine, then wraps each word's parameters and the channel's name in a
 * DacChannel. DacChannel turns DacSettings into RequestSet calls and reports name and gain changes
 * through SettingChanged. DacGainParameter converts between decibels and the 14-bit native gain,
 * and DacGainWord holds the word under lockObject and reconciles words read from memory with the
 * gain parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.IOCard;

using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Parameter;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;

using PRIRORA.UtilsLib;

using Dac = PRIRORA.IOCard.Dac;
using DacSettings = PRIRORA.NetworkTypes.IODevice.DacSettings;

namespace PRIRORA.IOCard
{
    internal class DacChannel : CardIO<DacSettings>
    {
        /// <summary>
        /// AttachEventHandlers runs last because it reads NameInMemory and the gain parameter from
        /// deviceParameters, both of which are set just before it.
        /// </summary>
        private DacChannel(
            int index,
            DeviceIO deviceIO,
            NameStringInMemory nameInMemory,
            Dictionary<Dac.ParameterId, DeviceParameter> parameters)
            : base(index, deviceIO, parameters.Values.ToArray())
        {
            NameInMemory = nameInMemory;
            deviceParameters = parameters;
            AttachEventHandlers();
        }
        /// <summary>
        /// Must hold Gain and AchievedGain entries, because the properties below index the
        /// dictionary directly and throw KeyNotFoundException when a key is absent.
        /// </summary>
        private readonly Dictionary<Dac.ParameterId, DeviceParameter>
            deviceParameters;

        private NameStringInMemory nameInMemory;
        public NameStringInMemory NameInMemory
        {
            get { return nameInMemory; }
            private set { nameInMemory = value; }
        }
        /// <summary>
        /// The as cast yields null when the Gain entry is not a GainDeviceParameter.
        /// </summary>
        internal GainDeviceParameter GainParameter
        {
            get { return deviceParameters[Dac.ParameterId.Gain] as GainDeviceParameter; }
        }
        internal GainDeviceParameter AchievedGainParameter
        {
            get { return deviceParameters[Dac.ParameterId.AchievedGain] as GainDeviceParameter; }
        }
        /// <summary>
        /// A full snapshot of the name and the gain's formatted value, or null once disposed.
        /// </summary>
        public override DacSettings Settings
        {
            get
            {
                return Disposed
                    ? null
                    : new DacSettings
                    {
                        Name = NameInMemory.Value,
                        Gain = GainParameter.FormattedValue
                    };
            }
        }

        private void AttachEventHandlers()
        {
            NameInMemory.ValueUpdated
                += OnNameUpdated;

            GainParameter.ValueUpdated
                += OnGainUpdated;
        }

        /// <summary>
        /// Applies only the fields flagged as set, so settings that carry just Gain leave the name
        /// untouched; it returns true once the requests are made, whatever they lead to.
        /// </summary>
        public override bool ApplySettings(DacSettings settings)
        {
            if (Disposed)
            {
                return false;
            }

            if (settings is null)
            {
                return false;
            }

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

        /// <summary>
        /// Disposes the name and every parameter in deviceParameters before the base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    NameInMemory?.Dispose();
                    NameInMemory = null;

                    deviceParameters.Values.DisposeAll();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// names needs at least as many entries as deviceIOs; channel i gets the gain word at index
        /// i, so channel 0 uses the word at AddressInHostMemory + 18.
        /// </summary>
        public static DacChannel[] BuildAllChannels(
            CardDriver cardDriver,
            DeviceIO[] deviceIOs,
            NameStringInMemory[] names)
        {
            // All gain words are created before any channel, so CloseFormAndPublishLine receives
            // the full set.
            var channelEntries = deviceIOs.Select(
                (deviceIO, index) => new DacGainWord(cardDriver, (ushort)index)).ToArray();

            cardDriver.CloseFormAndPublishLine(channelEntries);

            // ParametersById builds a new dictionary on each call, so each channel owns its own
            // dictionary while sharing the word's parameter objects.
            return deviceIOs.Select(
                (channel, index)
                    => new DacChannel(index, channel, names[index], channelEntries[index].ParametersById))
                .ToArray();
        }

        /// <summary>
        /// The partial settings carry only the new name; Gain is left unassigned.
        /// </summary>
        private void OnNameUpdated(object sender, ParameterValueEventArgs<string> e)
        {
            SettingChanged(
                new DacSettings
                {
                    Name = e.Value
                });
        }

        /// <summary>
        /// Likewise carries only the new gain value.
        /// </summary>
        private void OnGainUpdated(object sender, ParameterValueUpdatedEventArgs<double> e)
        {
            SettingChanged(
                new DacSettings
                {
                    Gain = e.Value
                });
        }
    }
    internal sealed class DacGainParameter : GainDeviceParameter
    {
        /// <summary>
        /// Full-scale native gain, the top of the 14-bit range.
        /// </summary>
        private const double GainBits = 16383.0;
        /// <summary>
        /// Total decibels at which the native value reaches full scale: a total of 26.05 gives a
        /// linear factor of 1 and native 16383.
        /// </summary>
        private const double OperatingLevelScaler = 26.05;

        public DacGainParameter(IHostsGainParameters host)
            : base(host)
        {
            GainRange = BuildGainRange();
            InitialiseFormattedValue(0.0);
        }
        /// <summary>
        /// Adds the operating-level decibels, converts the total to a linear factor relative to
        /// 26.05 dB and scales it to 16383, rounding down; with an operating level of 0 dB, 26.05
        /// gives 16383, 0 gives floor(16383 × 0.04983) = 816, and -20 gives 81.
        /// </summary>
        public override bool ConvertFormattedValueToNativeValue(double formattedValue, out ushort nativeValue)

        {
            double totalGain = formattedValue + GetOperatingLevelDecibels();
            double linear = Math.Pow(10.0, (totalGain - OperatingLevelScaler) / 20.0);
            nativeValue = Convert.ToUInt16(Math.Floor(GainBits * linear));
            return true;
        }
        /// <summary>
        /// Inverse of the conversion above: with an operating level of 0 dB, 816 gives about -0.004
        /// dB, because rounding down loses part of a step; native 0 gives negative infinity.
        /// </summary>
        public override bool ConvertNativeValueToFormattedValue(ushort nativeValue, out double formattedValue)

        {
            double linear = Convert.ToDouble(nativeValue) / GainBits;
            double totalGain = OperatingLevelScaler + 20.0 * Math.Log(linear, 10.0);
            formattedValue = totalGain - GetOperatingLevelDecibels();
            return true;
        }

        /// <summary>
        /// The lower bound is a total of -20 dB shifted by the operating level; at 0 dB it is -20,
        /// and at 4 dB it is -24.
        /// </summary>
        private double GetLowerLimit()
        {
            return -20.0 - GetOperatingLevelDecibels();
        }

        private double GetUpperLimit()
        {
            return OperatingLevelScaler - GetOperatingLevelDecibels();
        }

        public override string Name => Dac.ParameterId.Gain.ToString();
        /// <summary>
        /// The limits are passed as delegates, so each read of the range recomputes them from the
        /// current operating level.
        /// </summary>
        private GainRange BuildGainRange()
        {
            return new GainRange
            {
                LowerLimit = GetLowerLimit,
                UpperLimit = GetUpperLimit
            };
        }
    }
    /// <summary>
    /// One DAC channel's gain register; unlike the ADC word, the gain fills the whole word it
    /// writes, and only the low 14 bits are taken from words read back.
    /// </summary>
    internal sealed class DacGainWord : WordInMemory, IHostsGainParameters, IHostsDeviceParameters
    {
        private const ushort GainBits = 16383;
        /// <summary>
        /// DAC gain words start 18 words after the card's base address, one word per channel.
        /// </summary>
        private const uint ChannelRegistersOffset = 18;

        private readonly CardDriver
            cardDriver;
        private readonly ushort channelIndex;

        private readonly object
            lockObject = new object();
        /// <summary>
        /// False while the parameters are constructed; until it is set, SetGainInMemory reports
        /// success without writing.
        /// </summary>
        private readonly bool
            initialised;

        private ushort currentValue;

        private readonly GainDeviceParameter
            gainParameter;

        private readonly AchievedGainDeviceParameter
            achievedGainParameter;
        public DacGainWord(CardDriver cardDriver, ushort channelIndex)
            : base(cardDriver.CardHost, GetAddress(cardDriver, channelIndex))
        {
            this.cardDriver = cardDriver;
            this.channelIndex = channelIndex;

            gainParameter = new DacGainParameter(this);
            achievedGainParameter = new AchievedGainDeviceParameter(this, Dac.ParameterId.AchievedGain.ToString());

            initialised = true;

            // Seeds currentValue with the native form of the gain parameter's initial 0.0 dB,
            // which is 816 when the operating level is 0 dB.
            gainParameter.ConvertFormattedValueToNativeValue(
                gainParameter.FormattedValue,
                out ushort initValue);

            currentValue = initValue;

            InitialiseMemory();
        }

        private static uint GetAddress(CardDriver cardDriver, ushort channelIndex)
        {
            return cardDriver.AddressInHostMemory + ChannelRegistersOffset + channelIndex;
        }


        public Dictionary<Dac.ParameterId, DeviceParameter>
            ParametersById => new Dictionary<Dac.ParameterId, DeviceParameter>
                                        {
                                             { Dac.ParameterId.Gain, gainParameter },
                                             { Dac.ParameterId.AchievedGain, achievedGainParameter }
                                         };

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
        /// Only the gain parameter is listed here, while ParametersById also carries the achieved
        /// gain.
        /// </summary>
        public override DeviceParameter[] DeviceParameters => new DeviceParameter[] { gainParameter };

        object IHostsGainParameters.LockObject => lockObject;

        public ushort RegisterValue => Value;
        /// <summary>
        /// cardDriver is readonly and never cleared here, so no null check is made.
        /// </summary>
        public IProvidesOperatingLevel OperatingLevel => cardDriver.CardHost.OperatingLevel;
        public GainDeviceParameter InputGainParameter => gainParameter;

        public AchievedGainDeviceParameter AchievedGainParameter => achievedGainParameter;

        /// <summary>
        /// Stores gainWord as the whole word and writes it; returns false when the word is not
        /// writable, when MemoryWriter is null or when the write reports failure.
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

            currentValue = gainWord;

            if (!(MemoryWriter?.WriteMemory(LocalAddress, currentValue) is true))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the full register value without masking.
        /// </summary>
        bool IHostsGainParameters.ReadGainFromMemory(out ushort gainWord)
        {
            return ReadValueFromMemory(out gainWord);
        }

        /// <summary>
        /// The achieved gain is updated from the low 14 bits outside the lock and on every call,
        /// even when the word is unchanged.
        /// </summary>
        protected override void ProcessNewWordFromMemory(ushort newWord)
        {
            ushort    gainWord      = (ushort)(newWord & GainBits);

            AchievedGainParameter.ProcessNativeValue(gainWord);

            lock (lockObject)
            {
                // A word equal to currentValue needs no further handling.
                if (currentValue == newWord)
                {
                    return;
                }

                // On acceptance the full word, including any bits above the 14 gain bits, becomes
                // currentValue.
                if (InputGainParameter.ProcessNativeValue(gainWord))
                {
                    //=================== Gain ==========================
                    currentValue = newWord;

                    return;
                }

                // On rejection the held word is written back, so memory returns to the last
                // accepted gain.
                if (CanBeWrittenTo)
                {
                    MemoryWriter?.WriteMemory(LocalAddress, currentValue);
                }
            }
        }

        /// <summary>
        /// Disposes both parameters before the base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    gainParameter.Dispose();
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
            return string.Format("{0}.Dac[{1}]GainWord[@{2}][v:{3}]", cardDriver, channelIndex, LocalAddress, currentValue);
        }

        Families IHostsDeviceParameters.Family => Families.Server;
    }
}
