/*
 * Models one output channel pair whose source-enable, clock and rate values each sit in a card
 * memory word shared by all pairs. Create opens the three words, passes them to
 * QuoteProjectAndClearServer, and builds one pair per device, using device index i to pick the
 * i-th parameter of every word. Each pair forwards parameter updates to SettingChanged as
 * single-field settings and accepts partial settings through ApplySettings. A SrcEnabledDependency
 * attached to each pair watches source-enable: turning it off saves clock and rate, forces
 * internal clock and no rate, and disables both; turning it on re-enables them and restores the
 * saved values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using PRIRORA.IOCard;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IOCard
{
    /// <summary>
    /// One RENSAVIA output channel pair; clock and rate are tied to rate conversion through
    /// SrcEnabledDependency.
    /// </summary>
    internal class RensaviaOutputPair : CardIO<RensaviaOutputPairSettings>
    {
        #region Non-public fields

        /// <summary>
        /// Members are dictionary keys and, through ToString, also the names under which the memory
        /// words are opened, so renaming one changes the name passed to the card driver.
        /// </summary>
        private enum WordsInMemory
        {
            srcEnableBase,
            clockSelection,
            rateSelection
        }

        /// <summary>
        /// Holds this channel's parameter from each memory word; it is set once in the constructor
        /// and read by every typed property below.
        /// </summary>
        private readonly Dictionary<WordsInMemory, DeviceParameter> parameterList;

        private static readonly SeverityTraceSource severityTrace = new SeverityTraceSource("IOCard.RensaviaOutputPair");
        private SrcEnabledDependency srcEnabledDependency;

        #endregion

        /// <summary>
        /// The dependency reads Clock and Rate through this dictionary, so parameterList must be
        /// assigned before it is created.
        /// </summary>
        private RensaviaOutputPair(int indexOnCard, DeviceIO device, Dictionary<WordsInMemory, DeviceParameter> parameterList)
            : base(indexOnCard, device, parameterList.Values.ToArray())
        {
            this.parameterList = parameterList;
            addEventHandlers();

            srcEnabledDependency = new SrcEnabledDependency(this);
        }


        #region RensaviaOutputPair Members

        /// <summary>
        /// The as casts yield null if a stored parameter is not of the expected generic type.
        /// </summary>
        internal DeviceParameter<bool> SrcEnabled { get { return parameterList[WordsInMemory.srcEnableBase] as DeviceParameter<bool>; } }
        internal DeviceParameter<bool> Clock { get { return parameterList[WordsInMemory.clockSelection] as DeviceParameter<bool>; } }
        internal DeviceParameter<RensaviaOutputPairSettings.Rate> Rate { get { return parameterList[WordsInMemory.rateSelection] as DeviceParameter<RensaviaOutputPairSettings.Rate>; } }


        /// <summary>
        /// Builds a fresh snapshot from the current formatted values, with the bool clock value
        /// mapped to a ClockSelection by ToClockSelect; returns null once disposed.
        /// </summary>
        public override RensaviaOutputPairSettings Settings
        {
            get
            {
                if (Disposed)
                    return null;
                var settings = new RensaviaOutputPairSettings
                               {
                                   SrcEnabled = SrcEnabled.FormattedValue,
                                   Clock = Clock.FormattedValue.ToClockSelect(),
                                   RateSelection = Rate.FormattedValue
                               };
                severityTrace.TraceEvent(TraceEventType.Verbose, 0, "{0}.get_Settings returning \"{1}\"", this, settings);
                return settings;
            }
        }

        private void addEventHandlers()
        {
            SrcEnabled.ValueUpdated += this.srcEnabled_ValueUpdated;
            Clock.ValueUpdated += this.Clock_ValueUpdated;
            Rate.ValueUpdated += this.Rate_ValueUpdated;
        }

        /// <summary>
        /// Only fields marked as set are requested, so a partial settings object leaves the other
        /// values unchanged; returns false when disposed or given null, and the finally block
        /// writes the Stop trace even on those early returns.
        /// </summary>
        public override bool ApplySettings(RensaviaOutputPairSettings settings)
        {
            severityTrace.TraceEvent(TraceEventType.Start, 0, "{0}.ApplySettings({1})", this, settings);
            try
            {
                if (Disposed)
                    return false;

                if (settings == null)
                    return false;

                if (settings.FieldIsSet(RensaviaOutputPairSettings.Fields.SrcEnabled))
                    SrcEnabled.RequestSet(settings.SrcEnabled);

                if (settings.FieldIsSet(RensaviaOutputPairSettings.Fields.Clock))
                    Clock.RequestSet(settings.Clock.ToBool());

                if (settings.FieldIsSet(RensaviaOutputPairSettings.Fields.RateSelection))
                    Rate.RequestSet(settings.RateSelection);

                return true;
            }
            finally
            {
                severityTrace.TraceEvent(TraceEventType.Stop, 0, "{0}.ApplySettings({1})", this, settings);
            }
        }


        public override string ToString()
        {
            return string.Format("RensaviaOutputPair [i: {0}] [SRC in: {1}] [clock: {2}] [rate: {3}]", IndexOnCard,
                                 SrcEnabled.FormattedValue, Clock.FormattedValue, Rate.FormattedValue);
        }

        #endregion

        #region Factory methods

        /// <summary>
        /// Opens the three memory words on the card: the two boolean words through
        /// OpenStreamAndClearServer with differing flag arguments, and rate selection through
        /// InsertOptionsAndClearServer, which is given rNone.
        /// </summary>
        private static Dictionary<WordsInMemory, WordInMemory> CreateMemories(CardDriver card)
        {
            return
                new Dictionary<WordsInMemory, WordInMemory>
                {
                    {
                        WordsInMemory.srcEnableBase,
                        card.OpenStreamAndClearServer(WordsInMemory.srcEnableBase.ToString(),
                                            ContextDesignerGroupAttribute.lineToken, true, false)
                    },

                    {
                        WordsInMemory.clockSelection,
                        card.OpenStreamAndClearServer(WordsInMemory.clockSelection.ToString(),
                                            ContextDesignerGroupAttribute.variableList, false, false)
                    },

                    {
                        WordsInMemory.rateSelection,
                        card.InsertOptionsAndClearServer(WordsInMemory.rateSelection.ToString(),
                                               ContextDesignerGroupAttribute.firstCancel,
                                               RensaviaOutputPairSettings.Rate.rNone)
                    }
                };
        }


        #endregion

        #region Non-public methods

        /// <summary>
        /// Reports a settings object carrying only the new source-enable value, so listeners see
        /// just the field that changed.
        /// </summary>
        private void srcEnabled_ValueUpdated(object sender, ParameterValueUpdatedEventArgs<bool> args)
        {
            SettingChanged(new RensaviaOutputPairSettings
                           {
                               SrcEnabled = args.Value
                           });
        }


        /// <summary>
        /// Converts the raw bool back to a ClockSelection before reporting it.
        /// </summary>
        private void Clock_ValueUpdated(object sender, ParameterValueUpdatedEventArgs<bool> args)
        {
            SettingChanged(new RensaviaOutputPairSettings
                           {
                               Clock = args.Value.ToClockSelect()
                           });
        }


        private void Rate_ValueUpdated(object sender, ParameterValueUpdatedEventArgs<RensaviaOutputPairSettings.Rate> args)
        {
            SettingChanged(new RensaviaOutputPairSettings
                           {
                               RateSelection = args.Value
                           });
        }


        #endregion

        #region Factory methods

        /// <summary>
        /// All pairs share the same memory words; the Select index i is both the pair's IndexOnCard
        /// and the position of its parameter in each word, so the devices array must be ordered to
        /// match the words' parameter order.
        /// </summary>
        internal static RensaviaOutputPair[] Create(CardDriver card, DeviceIO[] devices)
        {
            var memories = CreateMemories(card);
            card.QuoteProjectAndClearServer(memories.Values);
            return
                devices.Select((d, i) =>
                               new RensaviaOutputPair(i, d, memories.CreateParameters(i))).ToArray();
        }


        /// <summary>
        /// Releases the dependency only on explicit disposal and clears the field, so a second call
        /// skips it; base.Dispose runs in finally even if that release throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    var toBeDisposed = srcEnabledDependency;
                    if (toBeDisposed != null)
                    {
                        toBeDisposed.Dispose();
                        srcEnabledDependency = null;
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion
    }

    /// <summary>
    /// Ties clock and rate to the source-enable value of one pair; it keeps references only to the
    /// pair's Clock and Rate parameters and subscribes to SrcEnabled once, in its constructor.
    /// </summary>
    internal class SrcEnabledDependency : IDisposable
    {
        public const RensaviaOutputPairSettings.ClockSelection sourceValue = RensaviaOutputPairSettings.ClockSelection.cInternal;
        public const RensaviaOutputPairSettings.Rate rateNoneValue = RensaviaOutputPairSettings.Rate.rNone;

        /// <summary>
        /// Saved values are restored when source-enable turns on; they start as internal clock and
        /// no rate, so a true update that arrives before any false one requests internal clock and
        /// rate none.
        /// </summary>
        private RensaviaOutputPairSettings.ClockSelection internalClockValue = sourceValue;
        private RensaviaOutputPairSettings.Rate previousRateValue = rateNoneValue;

        private DeviceParameter<bool> clockSelectionParameter;
        private DeviceParameter<RensaviaOutputPairSettings.Rate> rateParameter;

        private DeviceParameter<bool> ClockSelectionParameter
        { get { return clockSelectionParameter; } set { clockSelectionParameter = value; } }

        private DeviceParameter<RensaviaOutputPairSettings.Rate> RateParameter
        { get { return rateParameter; } set { rateParameter = value; } }

        public SrcEnabledDependency(RensaviaOutputPair outputPair)
        {
            var srcEnabledParameter = outputPair.SrcEnabled;
            ClockSelectionParameter = outputPair.Clock;
            RateParameter = outputPair.Rate;

            srcEnabledParameter.ValueUpdated += srcEnabled_ValueUpdated;
        }

        private void srcEnabled_ValueUpdated(object sender, ParameterValueEventArgs<bool> e)
        {
            UpdateParameters(e.Value);
        }

        /// <summary>
        /// Worked case: if the clock reads selection C and the rate is R when a false update
        /// arrives, both are saved, cInternal and rNone are requested and both parameters are
        /// disabled; the next true update re-enables them and requests C and R again. Once Dispose
        /// has cleared the parameters, updates return without effect.
        /// </summary>
        private void UpdateParameters(bool ready)
        {
            var clock = ClockSelectionParameter;
            var rate = RateParameter;

            if (clock == null || rate == null)
                return;

            if (ready)
            {
                // Each parameter is re-enabled before its restore request and disabled only after
                // its forced request, so every request is issued while the parameter is enabled.
                clock.IsEnabled = true;
                clock.RequestSet(internalClockValue.ToBool());

                rate.IsEnabled = true;
                rate.RequestSet(previousRateValue);
            }
            else
            {
                internalClockValue = clock.FormattedValue.ToClockSelect();
                clock.RequestSet(sourceValue.ToBool());
                clock.IsEnabled = false;

                previousRateValue = rate.FormattedValue;
                rate.RequestSet(rateNoneValue);
                rate.IsEnabled = false;
            }
        }


        /// <summary>
        /// The finalizer path does nothing, since Dispose(false) acts only when disposing is true.
        /// </summary>
        ~SrcEnabledDependency()
        {
            Dispose(false);
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Clearing the references makes any later UpdateParameters call return early.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                ClockSelectionParameter = null;
                RateParameter = null;
            }
        }
    }
}
