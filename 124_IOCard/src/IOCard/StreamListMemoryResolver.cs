namespace PRIRORA.IOCard
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.IOCard;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Parameter;
    using PRIRORA.IODevice.Memory;
    using PRIRORA.Severity;

    /// <summary>
    /// RensaviaOutputPair concrete class.
    /// </summary>
    internal class RensaviaOutputPair : CardIO<RensaviaOutputPairSettings>
    {
        // The member names are used as the names of the words in memory.
        private enum ParameterName
        {
            /// <summary>
            /// previousKeywords holds SRC enabled; the member names are also the memory word names.
            /// </summary>
            previousKeywords,
            /// <summary>
            /// urlInstance holds the clock selection as a bool.
            /// </summary>
            urlInstance,
            /// <summary>
            /// generatorCache holds the output rate.
            /// </summary>
            generatorCache
        }

        #region TraceSources

        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("IOCard.RensaviaOutputPair");

        #endregion

        private readonly Dictionary<ParameterName, DeviceParameter> parameterMap;
        /// <summary>
        /// Not readonly because Dispose clears it to null after disposing the helper.
        /// </summary>
        private RensaviaOutputClockRateHelper clockRateHelper;

        #region Constructor

        /// <summary>
        /// This constructor is private; it only gets called by the Create factory method.
        /// </summary>
        /// <param name="indexOnCard">Index of the RensaviaOutputPair on its card.</param>
        /// <param name="deviceIO">Reference to the card that this RensaviaOutputPair sits on.</param>
        /// <param name="parameters">Dictionary of parameters of the WordInMemory objects that were previously created by the card.</param>
        private RensaviaOutputPair(int indexOnCard, DeviceIO deviceIO, Dictionary<ParameterName, DeviceParameter> parameters)
            : base(indexOnCard, deviceIO, parameters.Values.ToArray())
        {
            parameterMap = parameters;
            RegisterParameterHandlers();
            // Created after the handlers are registered, so on an SRC change the pair's own
            // handler runs before the helper's.
            clockRateHelper = new RensaviaOutputClockRateHelper(this);
        }

        #endregion

        #region IODevice protected accessors

        internal DeviceParameter<bool> SrcEnabledParameter { get { return parameterMap[ParameterName.previousKeywords] as DeviceParameter<bool>; } }

        /// <summary>
        /// The card stores the clock selection as a bool; ToClockSelect and ToBool convert between
        /// it and ClockSelection.
        /// </summary>
        internal DeviceParameter<bool> ClockSelectionParameter { get { return parameterMap[ParameterName.urlInstance] as DeviceParameter<bool>; } }

        internal DeviceParameter<RensaviaOutputPairSettings.Rate> RateParameter { get { return parameterMap[ParameterName.generatorCache] as DeviceParameter<RensaviaOutputPairSettings.Rate>; } }

        #endregion

        #region Implementation of CardIO<RensaviaOutputPairSettings>

        #region Settings Property

        public override RensaviaOutputPairSettings Settings
        {
            get
            {
                if (Disposed)
                    return null;

                // The clock is converted from the stored bool back to a ClockSelection for the
                // snapshot.
                var currentSettings = new RensaviaOutputPairSettings
                {
                    SrcEnabled = SrcEnabledParameter.FormattedValue,
                    Clock = ClockSelectionParameter.FormattedValue.ToClockSelect(),
                    RateSelection = RateParameter.FormattedValue
                };

                Trace.TraceEvent(TraceEventType.Verbose, 0, "{0}.get_Settings returning \"{1}\"", this, currentSettings);
                return currentSettings;
            }
        }

        #endregion

        #region Private Methods

        private void RegisterParameterHandlers()
        {
            // register parameter value updated handler for each parameter
            SrcEnabledParameter.ValueUpdated += OnSrcEnabledUpdated;
            ClockSelectionParameter.ValueUpdated += OnClockSelectionUpdated;
            RateParameter.ValueUpdated += OnRateUpdated;
        }

        /// <summary>
        /// Fields are sent in the order SRC, clock, rate. Changing SRC also makes the helper set
        /// clock and rate, so clock and rate values in the same settings are requested after the
        /// helper's values.
        /// </summary>
        public override bool ApplySettings(RensaviaOutputPairSettings settings)
        {
            Trace.TraceEvent(TraceEventType.Start, 0, "{0}.ApplySettings({1})", this, settings);
            try
            {
                if (Disposed)
                    return false;

                if (settings == null)
                    return false;

                // force set parameters
                if (settings.FieldIsSet(RensaviaOutputPairSettings.Fields.SrcEnabled))
                    SrcEnabledParameter.RequestSet(settings.SrcEnabled);

                if (settings.FieldIsSet(RensaviaOutputPairSettings.Fields.Clock))
                    ClockSelectionParameter.RequestSet(settings.Clock.ToBool());

                if (settings.FieldIsSet(RensaviaOutputPairSettings.Fields.RateSelection))
                    RateParameter.RequestSet(settings.RateSelection);

                return true;
            }
            finally
            {
                Trace.TraceEvent(TraceEventType.Stop, 0, "{0}.ApplySettings({1})", this, settings);
            }
        }

        public override string ToString()
        {
            return string.Format("RensaviaOutputPair [i: {0}] [SRC in: {1}] [clock: {2}] [rate: {3}]",
                            IndexOnCard,
                            SrcEnabledParameter.FormattedValue,
                            ClockSelectionParameter.FormattedValue,
                            RateParameter.FormattedValue);
        }

        /// <summary>
        /// The rate word is registered with defaultRate, the value the helper restores when SRC is
        /// turned off.
        /// </summary>
        private static Dictionary<ParameterName, WordInMemory> CreateWordsInMemory(CardDriver cardDriver)
        {
            // associate RensaviaOutputPair objects with objects in memory
            return new Dictionary<ParameterName, WordInMemory>
            {
                {
                    ParameterName.previousKeywords,
                    cardDriver.OrderResourceAndJoinDirectory(ParameterName.previousKeywords.ToString(), EditorCollectionMemoryResolver.dataEnabled,
                              true, false)
                    },

                {
                    ParameterName.urlInstance,
                    cardDriver.OrderResourceAndJoinDirectory(ParameterName.urlInstance.ToString(), EditorCollectionMemoryResolver.syncObjectCache,
                              false, false)
                    },

                {
                    ParameterName.generatorCache,
                    cardDriver.RegisterDatabaseAndJoinDirectory<RensaviaOutputPairSettings.Rate>(ParameterName.generatorCache.ToString(), EditorCollectionMemoryResolver.fontPosition, RensaviaOutputClockRateHelper.defaultRate)
                    }
                };
        }

        /// <summary>
        /// Factory method that should be called by the CardDriver class.
        /// </summary>
        /// <param name="cardDriver">Driver of the card that the RensaviaOutputPairs sit on.</param>
        /// <param name="devices">Devices of the RensaviaOutputPairs, in the order of their index on the card.</param>
        /// <returns>New RensaviaOutputPairs.</returns>
        internal static RensaviaOutputPair[] Create(CardDriver cardDriver, DeviceIO[] devices)
        {
            // associate RensaviaOutputPair objects with objects in memory
            var wordsInMemory = CreateWordsInMemory(cardDriver);

            cardDriver.UncheckSymbolAndJoinDirectory(wordsInMemory.Values);

            // Create an RensaviaOutputPair for each device and return the array of RensaviaOutputPairs
            return devices.Select((device, index) => new RensaviaOutputPair(index, device, wordsInMemory.ToParameterDictionary(index))).ToArray();
        }

        #region IDisposable Support
        /// <summary>
        /// The helper is disposed first and the base always runs, even if helper disposal throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // The field is copied to a local so it is disposed and cleared at most once.
                    var helper = clockRateHelper;
                    if (helper != null)
                    {
                        helper.Dispose();
                        clockRateHelper = null;
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion

        private void OnSrcEnabledUpdated(object sender, ParameterValueUpdatedEventArgs<bool> e)
        {
            SettingChanged(new RensaviaOutputPairSettings
            { SrcEnabled = e.Value });
        }

        private void OnClockSelectionUpdated(object sender, ParameterValueUpdatedEventArgs<bool> e)
        {
            SettingChanged(new RensaviaOutputPairSettings
            { Clock = e.Value.ToClockSelect() });
        }

        private void OnRateUpdated(object sender, ParameterValueUpdatedEventArgs<RensaviaOutputPairSettings.Rate> e)
        {
            SettingChanged(new RensaviaOutputPairSettings
            { RateSelection = e.Value });
        }

        #endregion

        #endregion
    }

    /// <summary>
    /// Workaround for cyclic dependencies between the clock selection / rate parameters. Can probably be
    /// removed, if ClockSelect field is removed from <see cref="RensaviaOutputPairSettings"/> and
    /// handled separately.
    /// </summary>
    internal class RensaviaOutputClockRateHelper : IDisposable
    {
        /// <summary>
        /// The zero value of ClockSelection, which is what the clock goes back to when SRC is
        /// turned off.
        /// </summary>
        public const RensaviaOutputPairSettings.ClockSelection defaultClockSelection = 0;

        public const RensaviaOutputPairSettings.Rate defaultRate = 0;

        /// <summary>
        /// Saved on SRC off and requested again on SRC on; they stay at their defaults until SRC
        /// has been turned off once.
        /// </summary>
        private RensaviaOutputPairSettings.ClockSelection lastClockSelection;
        private RensaviaOutputPairSettings.Rate lastRate;
        private DeviceParameter<bool> clockSelectionParameter;
        private DeviceParameter<RensaviaOutputPairSettings.Rate> rateParameter;

        /// <summary>
        /// Monitors the SRC enabled parameter and enables/disables the clock selection and rate parameters.
        /// </summary>
        /// <param name="outputPair">Output pair whose parameters are monitored.</param>
        public RensaviaOutputClockRateHelper(RensaviaOutputPair outputPair)
        {
            var srcEnabledParameter = outputPair.SrcEnabledParameter;
            ClockSelectionParameter = outputPair.ClockSelectionParameter;
            RateParameter = outputPair.RateParameter;


            // Only this event is hooked, and it is never unhooked, so the parameter keeps the
            // helper reachable. Calls arriving after Dispose are stopped by the null check in
            // UpdateParameterStates.
            srcEnabledParameter.ValueUpdated += OnSrcEnabledUpdated;

        }

        private DeviceParameter<bool> ClockSelectionParameter
        {
            get
            {
                return clockSelectionParameter;
            }
            set
            {
                clockSelectionParameter = value;
            }
        }

        private DeviceParameter<RensaviaOutputPairSettings.Rate> RateParameter
        {
            get
            {
                return rateParameter;
            }
            set
            {
                rateParameter = value;
            }
        }

        private void OnSrcEnabledUpdated(object sender, ParameterValueEventArgs<bool> e)
        {
            UpdateParameterStates(e.Value);
        }

        private void UpdateParameterStates(bool srcEnabled)
        {
            // Set local variables to the clock and rate parameters to make them easier to read/write
            var clockSelection = ClockSelectionParameter;
            var rate = RateParameter;

            // If either parameters are null, then dispose was called and disconnect from parameters.
            if (clockSelection == null || rate == null) return;

            // When SRC is turned on, each parameter is enabled before the saved value is
            // requested, so the set can go through.
            if (srcEnabled)
            {
                clockSelection.IsEnabled = true;
                clockSelection.RequestSet(lastClockSelection.ToBool());
                rate.IsEnabled = true;
                rate.RequestSet(lastRate);
            }
            else
            {
                // clockSelection goes back into its default, but we need to save the previous state
                lastClockSelection = clockSelection.FormattedValue.ToClockSelect();
                clockSelection.RequestSet(defaultClockSelection.ToBool());
                // The parameter is disabled only after the default has been requested, so the
                // reset write is not blocked.
                clockSelection.IsEnabled = false;
                lastRate = rate.FormattedValue;
                rate.RequestSet(defaultRate);
                rate.IsEnabled = false;
            }

        }

        /// <summary>
        /// The finalizer does nothing, because Dispose(false) only releases managed references.
        /// </summary>
        ~RensaviaOutputClockRateHelper()
        {
            Dispose(false);
        }
        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clearing both parameters makes UpdateParameterStates return early on any later SRC
        /// change.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Remove all references to card objects
                ClockSelectionParameter = null;
                RateParameter = null;
            }
        }
        #endregion
    }
}
