using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.IOCard;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.IOCard
{
    internal class RensaviaOutputPair : CardIO<RensaviaOutputPairSettings>
    {
        private enum ParameterId
        {
            SrcEnabled,

            ClockEnable,

            RateSelect,
        }

        private readonly Dictionary<ParameterId, DeviceParameter> parameters;
        private SrcClockRateLink srcClockRateLink;

        private RensaviaOutputPair(int indexOnCard, DeviceIO deviceIO, Dictionary<ParameterId, DeviceParameter> parameters)
            : base(indexOnCard, deviceIO, parameters.Values.ToArray())
        {
            this.parameters = parameters;

            SubscribeToParameters();

            srcClockRateLink = new SrcClockRateLink(this);
        }

        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("IOCard.RensaviaOutputPair");

        internal DeviceParameter<bool> SrcEnabledParameter
        {
            get { return parameters[ParameterId.SrcEnabled] as DeviceParameter<bool>; }
        }

        internal DeviceParameter<bool> ClockEnableParameter
        {
            get { return parameters[ParameterId.ClockEnable] as DeviceParameter<bool>; }
        }

        internal DeviceParameter<RensaviaOutputPairSettings.Rate> RateSelectParameter
        {
            get { return parameters[ParameterId.RateSelect] as DeviceParameter<RensaviaOutputPairSettings.Rate>; }
        }

        public override RensaviaOutputPairSettings Settings
        {
            get
            {
                if (Disposed)
                    return null;

                var settings = new RensaviaOutputPairSettings {SrcEnabled = SrcEnabledParameter.FormattedValue,
                                                          Clock = ClockEnableParameter.FormattedValue.ToClockSelect(),
                                                          RateSelection = RateSelectParameter.FormattedValue};

                Tracer.TraceEvent(TraceEventType.Verbose, 0, "{0}.get_Settings returning \"{1}\"", this, settings);

                return settings;
            }
        }

        private void SubscribeToParameters()
        {
            SrcEnabledParameter.ValueUpdated += OnSrcEnabledUpdated;
            ClockEnableParameter.ValueUpdated += OnClockEnableUpdated;
            RateSelectParameter.ValueUpdated += OnRateSelectUpdated;
        }

        public override bool ApplySettings(RensaviaOutputPairSettings settings)
        {
            Tracer.TraceEvent(TraceEventType.Start, 0, "{0}.ApplySettings({1})", this, settings);
            try
            {
                if (Disposed)
                    return false;

                if (settings == null)
                    return false;

                if (settings.FieldIsSet(RensaviaOutputPairSettings.Fields.SrcEnabled))
                    SrcEnabledParameter.RequestSet(settings.SrcEnabled);

                if (settings.FieldIsSet(RensaviaOutputPairSettings.Fields.ClockSelection))
                    ClockEnableParameter.RequestSet(settings.Clock.ToBool());

                if (settings.FieldIsSet(RensaviaOutputPairSettings.Fields.RateSelection))
                    RateSelectParameter.RequestSet(settings.RateSelection);

                return true;
            }
            finally
            {
                Tracer.TraceEvent(TraceEventType.Stop, 0, "{0}.ApplySettings({1})", this, settings);
            }
        }

        public override string ToString()
        {
            return string.Format("RensaviaOutputPair [i: {0}] [SRC in: {1}] [clock: {2}] [rate: {3}]",
                                 IndexOnCard, SrcEnabledParameter.FormattedValue, ClockEnableParameter.FormattedValue,
                                 RateSelectParameter.FormattedValue);
        }

        private static Dictionary<ParameterId, WordInMemory> CreateMemory(CardDriver driver)
        {
            return new Dictionary<ParameterId, WordInMemory>
                       {
                           {
                               ParameterId.SrcEnabled,
                               (WordInMemory)driver.CreateRegister(ParameterId.SrcEnabled.ToString(),
                                                                              Offsets.Register51, true, false)
                           },
                           {
                               ParameterId.ClockEnable,
                               (WordInMemory)driver.CreateRegister(ParameterId.ClockEnable.ToString(),
                                                                              Offsets.Register52, false, false)
                           },
                           {
                               ParameterId.RateSelect,
                               (WordInMemory)driver.CreateChoiceRegister(ParameterId.RateSelect.ToString(),
                                                                               Offsets.Register54, RensaviaOutputPairSettings.Rate.Default)
                           },
                       };
        }

        internal static RensaviaOutputPair[] RegisterNew(CardDriver driver, DeviceIO[] deviceIOs)
        {
            var memory = CreateMemory(driver);

            driver.AddWordsToCodeHandler(memory.Values);

            return deviceIOs
                .Select((deviceIO, index) => new RensaviaOutputPair(index, deviceIO, memory.ToParameterDictionary(index)))
                .ToArray();
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    var link = srcClockRateLink;
                    if (link != null)
                    {
                        link.Dispose();
                        srcClockRateLink = null;
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private void OnSrcEnabledUpdated(object sender, ParameterValueUpdatedEventArgs<bool> e)
        {
            SettingChanged(new RensaviaOutputPairSettings {SrcEnabled = e.Value});
        }

        private void OnClockEnableUpdated(object sender, ParameterValueUpdatedEventArgs<bool> e)
        {
            SettingChanged(new RensaviaOutputPairSettings {Clock = e.Value.ToClockSelect()});
        }

        private void OnRateSelectUpdated(object sender, ParameterValueUpdatedEventArgs<RensaviaOutputPairSettings.Rate> e)
        {
            SettingChanged(new RensaviaOutputPairSettings {RateSelection = e.Value});
        }
    }
}
