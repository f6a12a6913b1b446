/*
 * Exposes an output pair's source-enabled, clock and rate device parameters as a settings object,
 * one instance per device on a card, built like the input pair from shared memory words. The clock
 * is held as a bool parameter and converted to and from a ClockSelection with ToClockSelect and
 * ToBool. The constructor subscribes the change handlers and then creates a
 * SrcDependentParameters, which also listens to SrcEnabled and drives the clock and rate
 * parameters. Dispose releases that helper before base disposal, and ApplySettings and Settings
 * write trace events.
 */
namespace PRIRORA.IOCard
{
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Memory;
    using PRIRORA.IODevice.Parameter;
    using SolraLor;
    using NetworkTypes.IODevice;
    using System.Linq;
    using System.Diagnostics;
    using PRIRORA.Severity;
    using System;
    using System.Collections.Generic;

    internal class RensaviaOutputPair : CardIO<RensaviaOutputPairSettings>
    {
        /// <summary>
        /// Member names double as the memory word names in CreateWords.
        /// </summary>
        private enum ParameterKey
        {
            outputCollection,
            childWrapper,
            previousLine
        }

        /// <summary>
        /// Static, so every output pair writes to one trace source.
        /// </summary>
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("IOCard.RensaviaOutputPair");

        private readonly Dictionary<ParameterKey, DeviceParameter> parameters;

        /// <summary>
        /// Created in the constructor and set to null on disposal, so a second Dispose skips it.
        /// </summary>
        private SrcDependentParameters srcDependentParameters;

        private RensaviaOutputPair(int index, DeviceIO device,
            Dictionary<ParameterKey, DeviceParameter> parameters)
            : base(index, device, parameters.Values.ToArray())
        {
            this.parameters = parameters;

            this.SubscribeParameters();

            // Created last because it reads SrcEnabledParameter, ClockParameter and RateParameter,
            // which need the parameters dictionary already assigned.
            this.srcDependentParameters = new SrcDependentParameters(this);
        }

        #region Device Parameter Properites

        internal DeviceParameter<bool> SrcEnabledParameter
        {
            get { return this.parameters[ParameterKey.outputCollection] as DeviceParameter<bool>; }
        }

        internal DeviceParameter<bool> ClockParameter
        {
            get { return this.parameters[ParameterKey.childWrapper] as DeviceParameter<bool>; }
        }

        internal DeviceParameter<RensaviaOutputPairSettings.Rate> RateParameter
        {
            get { return this.parameters[ParameterKey.previousLine] as DeviceParameter<RensaviaOutputPairSettings.Rate>; }
        }

        #endregion

        public override RensaviaOutputPairSettings Settings
        {
            get
            {
                if (this.Disposed)
                    return null;

                // The clock bool is converted to a ClockSelection so callers see the same type
                // they pass to ApplySettings.
                var s = new RensaviaOutputPairSettings
                {
                    SrcEnabled = this.SrcEnabledParameter.FormattedValue,
                    Clock = this.ClockParameter.FormattedValue.ToClockSelect(),
                    RateSelection = this.RateParameter.FormattedValue
                };

                trace.TraceEvent(TraceEventType.Verbose, 0, "{0}.get_Settings returning \"{1}\"", this, s);

                return s;
            }
        }

        private void SubscribeParameters()
        {
            this.SrcEnabledParameter.ValueUpdated += this.OnSrcEnabledUpdated;
            this.ClockParameter.ValueUpdated += this.OnClockUpdated;
            this.RateParameter.ValueUpdated += this.OnRateUpdated;
        }

        public override bool ApplySettings(RensaviaOutputPairSettings settings)
        {
            trace.TraceEvent(TraceEventType.Start, 0, "{0}.ApplySettings({1})", this, settings);

            // The finally writes the Stop event on every exit, including the early false returns
            // and exceptions.
            try
            {
                if (this.Disposed)
                    return false;

                if (null == settings)
                    return false;

                // Only fields flagged as set are requested, so a partial settings object leaves
                // the others unchanged.
                if (settings.FieldIsSet(RensaviaOutputPairSettings.Fields.SrcEnabled))
                    this.SrcEnabledParameter.RequestSet(settings.SrcEnabled);

                if (settings.FieldIsSet(RensaviaOutputPairSettings.Fields.Clock))
                    this.ClockParameter.RequestSet(settings.Clock.ToBool());

                if (settings.FieldIsSet(RensaviaOutputPairSettings.Fields.RateSelection))
                    this.RateParameter.RequestSet(settings.RateSelection);

                return true;
            }
            finally
            {
                trace.TraceEvent(TraceEventType.Stop, 0, "{0}.ApplySettings({1})", this, settings);
            }
        }

        public override string ToString()
        {
            // Used as {0} in the trace messages; clock appears as its raw bool formatted value,
            // not as a ClockSelection.
            return String.Format("RensaviaOutputPair [i: {0}] [SRC in: {1}] [clock: {2}] [rate: {3}]",
                this.IndexOnCard,
                this.SrcEnabledParameter.FormattedValue,
                this.ClockParameter.FormattedValue,
                this.RateParameter.FormattedValue);
        }

        private static Dictionary<ParameterKey, WordInMemory> CreateWords(CardDriver driver)
        {
            // Three words shared by all devices. The rate word is typed by the Rate enum, so its
            // parameters cast to DeviceParameter<Rate> in RateParameter.
            return new Dictionary<ParameterKey, WordInMemory>
            {
                {ParameterKey.outputCollection,
                    (WordInMemory) driver.CreateBoolWord(ParameterKey.outputCollection.ToString(),
                        RensaviaRegisters.OutputSrcEnabled, true, false)},
                {ParameterKey.childWrapper,
                    (WordInMemory) driver.CreateBoolWord(ParameterKey.childWrapper.ToString(),
                        RensaviaRegisters.OutputClock, false, false)},
                {ParameterKey.previousLine,
                    (WordInMemory) driver.CreateEnumWord<RensaviaOutputPairSettings.Rate>(ParameterKey.previousLine.ToString(),
                        RensaviaRegisters.OutputRate, 0)}
            };
        }

        internal static RensaviaOutputPair[] CreateAll(CardDriver driver, DeviceIO[] devices)
        {
            var context = new
            {
                words = CreateWords(driver),
            };

            driver.AddWords(context.words.Values);

            // Device position becomes the card index and the position in each word, so device 0
            // gets the first parameter of all three words.
            return devices
                .Select((device, index) => new RensaviaOutputPair(index, device, context.words.ParametersAt(index)))
                .ToArray();
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // The helper is released only on explicit disposal; its unsubscribe removes its
                // handler from SrcEnabled.
                if (disposing)
                {
                    // Read into a local and then cleared, so a repeated Dispose finds null and
                    // does nothing.
                    var iocParameters = this.srcDependentParameters;

                    if (iocParameters != null)
                    {
                        iocParameters.Dispose();
                        this.srcDependentParameters = null;
                    }
                }
            }
            finally
            {
                // Runs even if releasing the helper throws, so base disposal always happens.
                base.Dispose(disposing);
            }
        }

        private void OnSrcEnabledUpdated(object sender, ParameterValueUpdatedEventArgs<bool> e)
        {
            this.SettingChanged(new RensaviaOutputPairSettings {SrcEnabled = e.Value});
        }

        private void OnClockUpdated(object sender, ParameterValueUpdatedEventArgs<bool> e)
        {
            // Converted so listeners receive the same ClockSelection type as in Settings.
            this.SettingChanged(new RensaviaOutputPairSettings {Clock = e.Value.ToClockSelect()});
        }

        private void OnRateUpdated(object sender,
            ParameterValueUpdatedEventArgs<RensaviaOutputPairSettings.Rate> e)
        {
            this.SettingChanged(new RensaviaOutputPairSettings {RateSelection = e.Value});
        }
    }
}
