using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IOCard;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IOCard {
    /// <summary>
    /// Controls an RENSAVIA output pair of a card.
    /// </summary>
    internal class RensaviaOutputPair : CardIO<RensaviaOutputPairSettings> {

        #region Constructors & Private Variables
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("IOCard.RensaviaOutputPair");   // Debugging Information

        // The key is the parameter name and the value is the parameter.
        private readonly Dictionary<ParameterName, DeviceParameter> parameters;

        /// <summary>
        /// Create an RENSAVIA output pair that uses named parameters.
        /// </summary>
        /// <param name="index">Index of this sub device on the card.</param>
        /// <param name="parent">The parent device.</param>
        /// <param name="namedParameters">Dictionary of named DeviceParameters.</param>
        private RensaviaOutputPair(int index, DeviceIO parent, Dictionary<ParameterName, DeviceParameter> namedParameters)
            : base(index, parent, namedParameters.Values.ToArray()) {
            parameters = namedParameters;
            SubscribeToParameters();
            // The link subscribes to the SRC parameter after SubscribeToParameters, so on each SRC
            // change this pair's own handler runs first and the link's handler runs second. Moving
            // this line above the subscription reverses that order.
            clockRateLink = new RensaviaClockRateLink(this);
        }
        #endregion Constructors & Private Variables

        #region Parameters
        /// <summary>
        /// Contains the SRC on/off control parameter.
        /// </summary>
        internal DeviceParameter<bool> SrcEnabledParameter { get { return parameters[ParameterName.activeSession] as DeviceParameter<bool>; } }

        /// <summary>
        /// Contains the clock select parameter.
        /// </summary>
        internal DeviceParameter<bool> ClockParameter { get { return parameters[ParameterName.parentLock] as DeviceParameter<bool>; } }

        /// <summary>
        /// Contains the sample per second rate select parameter.
        /// </summary>
        internal DeviceParameter<RensaviaOutputPairSettings.Rate> RateSelectParameter { get { return parameters[ParameterName.optionsCache] as DeviceParameter<RensaviaOutputPairSettings.Rate>; } }

        // Event handlers
        private void SubscribeToParameters() {
            SrcEnabledParameter.ValueUpdated += new EventHandler<PRIRORA.SolraLor.ParameterValueUpdatedEventArgs<bool>>(OnSrcEnabledUpdated);
            ClockParameter.ValueUpdated += new EventHandler<PRIRORA.SolraLor.ParameterValueUpdatedEventArgs<bool>>(OnClockUpdated);
            RateSelectParameter.ValueUpdated += new EventHandler<PRIRORA.SolraLor.ParameterValueUpdatedEventArgs<RensaviaOutputPairSettings.Rate>>(OnRateUpdated);
        }

        #endregion Parameters

        #region CardIO Implementation
        /// <summary>
        /// Exposes a snapshot of the settings that are present in the system.
        /// </summary>
        public override RensaviaOutputPairSettings Settings {
            get {
                // A disposed pair reports null instead of a snapshot. Callers must handle null.
                if (Disposed)
                    return null;

                // The snapshot is built from the parameters' current formatted values, not from
                // any request still pending.
                var result = new RensaviaOutputPairSettings() {
                    SrcEnabled = SrcEnabledParameter.FormattedValue,
                    Clock = ClockParameter.FormattedValue.ToClockSelect(),
                    RateSelection = RateSelectParameter.FormattedValue
                };
                trace.TraceEvent(TraceEventType.Verbose, 0, "{0}.get_Settings returning \"{1}\"", this, result);
                return result;
            }
        }

        /// <summary>
        /// Applies a snapshot of the settings that are present in the system.
        /// </summary>
        /// <param name="settings">The new settings to be used.</param>
        /// <returns>True if the settings were forwarded to the parameters.  False if the device is disposed or no settings were given.</returns>
        public override bool ApplySettings(RensaviaOutputPairSettings settings) {
            trace.TraceEvent(TraceEventType.Start, 0, "{0}.ApplySettings({1})", this, settings);
            try {
                // The Start/Stop trace pair is always emitted, even when this returns early for a
                // disposed pair or null settings.
                if (Disposed)
                    return false;

                if (settings == null)
                    return false;

                // Only fields marked as set are forwarded. Unset fields keep their current device
                // value, so a partial settings object changes only what it names.
                if (settings.FieldIsSet(RensaviaOutputPairSettings.Fields.SrcEnabled))
                    SrcEnabledParameter.RequestSet(settings.SrcEnabled);
                // The settings use a ClockSelection, while the parameter stores a bool. ToBool and
                // ToClockSelect convert between the two.
                if (settings.FieldIsSet(RensaviaOutputPairSettings.Fields.Clock))
                    ClockParameter.RequestSet(settings.Clock.ToBool());
                if (settings.FieldIsSet(RensaviaOutputPairSettings.Fields.RateSelection))
                    RateSelectParameter.RequestSet(settings.RateSelection);

                // The parameters will trigger the actual send/etc...
                return true; // Assume success! There isn't a way yet to tell the device to "apply"
            } finally {
                trace.TraceEvent(TraceEventType.Stop, 0, "{0}.ApplySettings({1})", this, settings);
            }
        }

        /// <summary>
        /// Describes the state of "This" in a human readable form, intended for debug purposes.
        /// </summary>
        /// <returns>The index on the card and the current SRC, clock and rate values.</returns>
        public override string ToString() {
            return string.Format("RensaviaOutputPair [i: {0}] [SRC in: {1}] [clock: {2}] [rate: {3}]",
                IndexOnCard, SrcEnabledParameter.FormattedValue, ClockParameter.FormattedValue, RateSelectParameter.FormattedValue);
        }

        #endregion Implementation
        #region Hardware access
        // ---------------------------------------- Factory area ---------------------------------------

        /// <summary>
        /// Create the named memories intended to be used to initialize instances of RensaviaOutputPair.
        /// </summary>
        /// <param name="driver">The card driver that creates the memories.</param>
        /// <returns>A dictionary of named memories suitable for initializing instances of the RensaviaOutputPair class</returns>
        private static Dictionary<ParameterName, WordInMemory> CreateMemories(CardDriver driver) {
            // Each parameter name maps to exactly one memory. The ParameterName values used here
            // must match those read by the property getters, or the indexer there throws.
            return new Dictionary<ParameterName, WordInMemory> {
                { ParameterName.activeSession, driver.ExitIconAndSaveStream( ParameterName.activeSession.ToString(), PaneListSymbolSite.currentCaption , true, false )},
                { ParameterName.parentLock, driver.ExitIconAndSaveStream( ParameterName.parentLock.ToString(), PaneListSymbolSite.propStoreList , false, false )},
                { ParameterName.optionsCache, driver.BatchBuildTeltanexAndSaveStream<RensaviaOutputPairSettings.Rate>( ParameterName.optionsCache.ToString(), PaneListSymbolSite.valuesID, default(RensaviaOutputPairSettings.Rate))}
            };
        }

        /// <summary>
        /// Creates the parents.Length quantity of RensaviaOutputPair objects.
        /// </summary>
        /// <param name="driver">The card driver that creates the memories.</param>
        /// <param name="parents">One parent device for each RensaviaOutputPair.</param>
        /// <returns>The created RensaviaOutputPair objects, one per parent.</returns>
        internal static RensaviaOutputPair[] Create(CardDriver driver, DeviceIO[] parents) {
            var memories = CreateMemories(driver);
            // The memories are formatted once, before any pair is built on them.
            driver.FormatConnectionAndSaveStream(memories.Values);
            // One set of memories is shared by every pair. Pair n takes the n-th device parameter
            // from each memory, so parents must not outnumber the device parameters each memory
            // holds.
            return parents.Select((parent, index) => new RensaviaOutputPair(index, parent, memories.ToDeviceParameters(index))).ToArray();
        }
        #endregion Hardware Access

        #region Private Implementation

        /// <summary>
        /// Receives the notification that the SRC control has been set.
        /// </summary>
        /// <param name="sender">The object that is sending the notification.</param>
        /// <param name="e">Contains the new SRC on/off state.</param>
        private void OnSrcEnabledUpdated(object sender, PRIRORA.SolraLor.ParameterValueUpdatedEventArgs<bool> e) {
            // The notification carries only the field that changed. Every other field stays unset,
            // so receivers can merge it as a partial update.
            SettingChanged(new RensaviaOutputPairSettings() {
                SrcEnabled = e.Value
            });
        }

        /// <summary>
        /// Receives the notification that the clock control has been set.
        /// </summary>
        /// <param name="sender">The object that is sending the notification.</param>
        /// <param name="e">Contains the new clock state.</param>
        private void OnClockUpdated(object sender, PRIRORA.SolraLor.ParameterValueUpdatedEventArgs<bool> e) {
            SettingChanged(new RensaviaOutputPairSettings() {
                Clock = e.Value.ToClockSelect()
            });
        }

        /// <summary>
        /// Receives the notification that the rate control has been set.
        /// </summary>
        /// <param name="sender">The object that is sending the notification.</param>
        /// <param name="e">Contains the new rate.</param>
        private void OnRateUpdated(object sender, PRIRORA.SolraLor.ParameterValueUpdatedEventArgs<RensaviaOutputPairSettings.Rate> e) {
            SettingChanged(new RensaviaOutputPairSettings() {
                RateSelection = e.Value
            });
        }

        #endregion Private Implementation

        /// <summary>
        /// Names of the parameters of an RENSAVIA output pair.
        /// </summary>
        private enum ParameterName {
            activeSession = 0,
            parentLock,
            optionsCache,
        }

        // Fields...
        private RensaviaClockRateLink clockRateLink;

        #region IDisposable Support

        /// <summary>
        /// Dispose an instance of an arbitrary subdevice.
        /// </summary>
        /// <param name="disposing">true to dispose of managed resources.</param>
        protected override void Dispose(bool disposing) {
            try {
                if (disposing) {
                    // The null check and reset make repeated Dispose calls harmless for the link.
                    if (clockRateLink != null) {
                        clockRateLink.Dispose();
                        clockRateLink = null;
                    }
                }
            } finally {
                // The base disposal runs even if disposing the link throws.
                base.Dispose(disposing);
            }
        }
        #endregion IDisposable Support

    }

    /// <summary>
    /// Ties the clock select and rate select parameters to the SRC control.
    /// When the SRC is turned off, the current clock and rate are saved, set to their defaults and disabled.
    /// When the SRC is turned on, both are enabled again and the saved values are restored.
    /// </summary>
    internal class RensaviaClockRateLink : System.IDisposable {

        /// <summary>
        /// Both defaults are the zero value of their enum type. SRC-off forces the clock and rate
        /// to these values.
        /// </summary>
        public const RensaviaOutputPairSettings.ClockSelection DefaultClock = default(RensaviaOutputPairSettings.ClockSelection);
        public const RensaviaOutputPairSettings.Rate DefaultRate = default(RensaviaOutputPairSettings.Rate);

        // Fields...
        private RensaviaOutputPairSettings.ClockSelection savedClock;
        private RensaviaOutputPairSettings.Rate savedRate;
        private DeviceParameter<bool> clockParameter;
        private DeviceParameter<RensaviaOutputPairSettings.Rate> rateParameter;

        public RensaviaClockRateLink(RensaviaOutputPair outputPair) {
            var srcEnabled = outputPair.SrcEnabledParameter;
            ClockSelectionParameter = outputPair.ClockParameter;
            RateParameter = outputPair.RateSelectParameter;

            // Only the SRC parameter is subscribed to. Clock and rate changes made by the user
            // while SRC is on are picked up only at the next SRC-off capture.
            srcEnabled.ValueUpdated += new EventHandler<PRIRORA.SolraLor.ParameterValueUpdatedEventArgs<bool>>(OnSrcEnabledUpdated);
        }

        /// <summary>
        /// The finalizer has no unmanaged work. Dispose(false) leaves all state untouched.
        /// </summary>
        ~RensaviaClockRateLink() {
            Dispose(false);
        }

        #region IDisposable Support

        /// <summary>
        /// Dispose of this object.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Support

        private DeviceParameter<bool> ClockSelectionParameter {
            get { return clockParameter; }
            set { clockParameter = value; }
        }

        private DeviceParameter<RensaviaOutputPairSettings.Rate> RateParameter {
            get { return rateParameter; }
            set { rateParameter = value; }
        }

        // Event Handlers
        private void OnSrcEnabledUpdated(object sender, PRIRORA.SolraLor.ParameterValueEventArgs<bool> e) {
            SyncClockAndRate(e.Value);
        }

        // Private Methods
        /// <summary>
        /// Keeps the clock select and rate select parameters in sync with the SRC state.
        /// </summary>
        /// <param name="srcEnabled">The new SRC on/off state.</param>
        private void SyncClockAndRate(bool srcEnabled) {
            var clock = ClockSelectionParameter;
            var rate = RateParameter;

            // After Dispose both references are null. The SRC subscription is never removed, so
            // later SRC updates reach this handler and return here without touching anything.
            if (clock == null || rate == null)
                return;

            if (srcEnabled)
            {
                // The parameter is re-enabled before the saved value is requested, so the restore
                // is not applied to a disabled parameter.
                clock.IsEnabled = true;
                // savedClock holds whatever was captured at the last SRC-off. If SRC is turned on
                // without a prior off, this requests the field's default value.
                clock.RequestSet(savedClock.ToBool());

                rate.IsEnabled = true;
                rate.RequestSet(savedRate);
            } else {
                // The current clock must be read before the default is requested below. Reversing
                // the two steps would save the default instead of the user's choice, and turning
                // SRC back on would not restore the real value.
                savedClock = clock.FormattedValue.ToClockSelect();

                // The default is requested while the parameter is still enabled. Only after that
                // is it disabled, so the reset is not blocked by the disabled state.
                clock.RequestSet(DefaultClock.ToBool());
                clock.IsEnabled = false;
                // The rate follows the same order as the clock: save first, then request the
                // default, then disable.
                savedRate = rate.FormattedValue;
                rate.RequestSet(DefaultRate);
                rate.IsEnabled = false;
            }
        }

        /// <summary>
        /// Disposal only drops the two parameter references. The finalizer passes false, so
        /// finalization does nothing.
        /// </summary>
        private void Dispose(bool disposing) {
            if (disposing) {
                ClockSelectionParameter = null;
                RateParameter = null;
            }
        }

    }
}
