/*
 * Models one output pair on a card as three device parameters (enable, clock, sample rate) and
 * converts between them and a RensaviaOutputPairSettings object. The static factory defines the
 * memory words once per card, registers them with the card, then builds one instance per DeviceIO,
 * each receiving its own parameter dictionary by index. Each constructor subscribes to the
 * parameters' update events so that changes are reported through SettingChanged. ApplySettings
 * pushes settings into the parameters, Settings reads them back as a snapshot, and Dispose
 * releases the invoker before the base class.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.IOCard;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace PRIRORA.IOCard
{
    /// <summary>
    ///     Represents a pair of RENSAVIA outputs on the <see cref="CardDriver" />.
    /// </summary>
    internal class RensaviaOutputPair : CardIO<RensaviaOutputPairSettings>
    {
        /// <summary>
        /// Static, so every output pair writes to the same trace source; each message includes the
        /// instance's ToString to tell pairs apart.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("IOCard.RensaviaOutputPair");

        private enum Parameters
        {
            Enabled,
            Clock,
            RateSelection
        }

        /// <summary>
        /// Keyed by the enum below; the typed properties cast with "as", so a stored parameter of
        /// another type would make them return null.
        /// </summary>
        private readonly Dictionary<Parameters, DeviceParameter> parameters;
        /// <summary>
        /// Created with this instance in the constructor and released and cleared in Dispose.
        /// </summary>
        private OptionsInvokerDriveConverter optionsInvokerDriveConverter;

        private RensaviaOutputPair(int index, DeviceIO cardParent,
            Dictionary<Parameters, DeviceParameter> deviceParameters)
            : base(index, cardParent, deviceParameters.Values.ToArray())
        {
            parameters = deviceParameters;
            // Must run after the dictionary is assigned, because the handler subscriptions read
            // the parameters through the typed properties.
            UpdateCommandAndAddCommand();
            optionsInvokerDriveConverter = new OptionsInvokerDriveConverter(this);
        }

        /// <summary>
        ///     Gets or sets whether the output is enabled.
        /// </summary>
        internal DeviceParameter<bool> EnabledParameter
        {
            get { return parameters[Parameters.Enabled] as DeviceParameter<bool>; }
        }

        /// <summary>
        ///     Gets or sets the clock.
        /// </summary>
        internal DeviceParameter<bool> ClockParameterParameter
        {
            // The clock is stored as a bool and converted to and from the settings' clock-select
            // form with ToClockSelect and ToBool.
            get { return parameters[Parameters.Clock] as DeviceParameter<bool>; }
        }

        /// <summary>
        ///     Gets or sets the sample rate.
        /// </summary>
        internal DeviceParameter<RensaviaOutputPairSettings.Rate> SampleRateParameter
        {
            get { return parameters[Parameters.RateSelection] as DeviceParameter<RensaviaOutputPairSettings.Rate>; }
        }

        /// <summary>
        ///     Gets the code protected serialisation settings instance
        ///     for this <see cref="CardIO" />.
        /// </summary>
        /// <value>
        ///     Settings instance.
        /// </value>
        public override RensaviaOutputPairSettings Settings
        {
            get
            {
                // A disposed pair returns null rather than reading its parameters.
                if (Disposed) return null;
                RensaviaOutputPairSettings settings =
                    new RensaviaOutputPairSettings
                    {
                        SrcEnabled = EnabledParameter.FormattedValue,
                        Clock = ClockParameterParameter.FormattedValue.ToClockSelect(),
                        RateSelection = SampleRateParameter.FormattedValue
                    };
                trace.TraceEvent(TraceEventType.Verbose, 0, "{0}.get_Settings returning \"{1}\"", this, settings);
                return settings;
            }
        }

        private void UpdateCommandAndAddCommand()
        {
            EnabledParameter.ValueUpdated += EnableUpdated;
            ClockParameterParameter.ValueUpdated += ClockUpdated;
            SampleRateParameter.ValueUpdated += RateUpdated;
        }

        /// <summary>
        ///     Sets a new SerialisationSettings instance to the
        ///     <see cref="CardIO" />.
        /// </summary>
        /// <param name="settings">Settings values to apply.</param>
        /// <returns>True for success.</returns>
        public override bool ApplySettings(RensaviaOutputPairSettings settings)
        {
            // Start and Stop are paired through the finally block, so Stop is traced even on the
            // early returns or an exception.
            trace.TraceEvent(TraceEventType.Start, 0, "{0}.ApplySettings({1})", this, settings);
            try
            {
                if (Disposed) return false;

                // null indicates nothing to do
                if (settings == null)
                    return false;

                // Only fields reported by FieldIsSet are requested, so a settings object with just
                // Clock set calls only ClockParameterParameter.RequestSet(settings.Clock.ToBool())
                // and leaves enable and rate untouched.
                if (settings.FieldIsSet(RensaviaOutputPairSettings.Fields.SrcEnabled))
                    EnabledParameter.RequestSet(settings.SrcEnabled);

                if (settings.FieldIsSet(RensaviaOutputPairSettings.Fields.Clock))
                    ClockParameterParameter.RequestSet(settings.Clock.ToBool());

                if (settings.FieldIsSet(RensaviaOutputPairSettings.Fields.RateSelection))
                    SampleRateParameter.RequestSet(settings.RateSelection);

                // True is returned whatever each RequestSet call reports; only disposal or a null
                // settings object gives false.
                return true;
            }
            finally
            {
                trace.TraceEvent(TraceEventType.Stop, 0, "{0}.ApplySettings({1})", this, settings);
            }
        }

        /// <summary>
        ///     Provides a descriptive string for this instance.
        /// </summary>
        /// <returns>
        ///     <see cref="string" />.
        /// </returns>
        public override string ToString()
        {
            return string.Format("RensaviaOutputPair [i: {0}] [SRC in: {1}] [clock: {2}] [rate: {3}]",
                IndexOnCard,
                EnabledParameter.FormattedValue,
                ClockParameterParameter.FormattedValue,
                SampleRateParameter.FormattedValue);
        }

        /// <summary>
        /// Enable and clock are bool words added with NavigateContextAndAddCommand; the rate word
        /// is typed by the Rate enum and starts from default(Rate).
        /// </summary>
        private static Dictionary<Parameters, WordInMemory> DefineParametersAndAddCommand(
            CardDriver cardParent)
        {
            return new Dictionary<Parameters, WordInMemory>
            {
                {
                    Parameters.Enabled,
                    cardParent.NavigateContextAndAddCommand(Parameters.Enabled.ToString(),
                        TemplateSerializerDriveConverter.wrapperCache, true, false)
                },
                {
                    Parameters.Clock,
                    cardParent.NavigateContextAndAddCommand(Parameters.Clock.ToString(),
                        TemplateSerializerDriveConverter.handlerAvailable, false, false)
                },
                {
                    Parameters.RateSelection,
                    cardParent.DisableMenuItemAndAddCommand<RensaviaOutputPairSettings.Rate>(
                        Parameters.RateSelection.ToString(),
                        TemplateSerializerDriveConverter.optionsCache,
                        default(RensaviaOutputPairSettings.Rate))
                }
            };
        }

        /// <summary>
        ///     Creates and initialise an instance of this class for each
        ///     <see cref="DeviceIO" /> in <paramref name="qty" />.
        /// </summary>
        /// <param name="cardParent">Card to assign this output to.</param>
        /// <param name="qty">Device IO domains to build and initialise instances for.</param>
        /// <returns>Array of requested instances.</returns>
        internal static RensaviaOutputPair[] CreateAndInitialiseMultipleAndAddCommand(CardDriver cardParent, DeviceIO[] qty)
        {
            // The words are defined once per call and shared; OrderResource is given each
            // instance's index to produce that instance's parameter dictionary.
            Dictionary<Parameters, WordInMemory> memoryWords = DefineParametersAndAddCommand(cardParent);
            cardParent.QuoteMenuItemAndAddCommand(memoryWords.Values);
            // The index i is the position in qty, so instances are numbered from 0 in domain
            // order, and an empty qty yields an empty array.
            return qty.Select((item, i) =>
                new RensaviaOutputPair(i, item, PathDriveConverter.OrderResource<Parameters>(memoryWords, i))).ToArray();
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Copying to a local and then clearing the field means a second Dispose call
                    // finds null and does not dispose the invoker again.
                    OptionsInvokerDriveConverter localInvoker = optionsInvokerDriveConverter;
                    if (localInvoker != null)
                    {
                        localInvoker.Dispose();
                        optionsInvokerDriveConverter = null;
                    }
                }
            }
            finally
            {
                // Runs even if disposing the invoker throws, so the base class always completes
                // its own disposal.
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Each handler builds a settings object that populates just the one parameter that
        /// changed, so SettingChanged receives that single value rather than a full snapshot.
        /// </summary>
        private void EnableUpdated(object sender, ParameterValueUpdatedEventArgs<bool> e)
        {
            SettingChanged(new RensaviaOutputPairSettings {SrcEnabled = e.Value});
        }

        private void ClockUpdated(object sender, ParameterValueUpdatedEventArgs<bool> e)
        {
            // The bool from the event is converted with ToClockSelect, matching the conversion
            // used in Settings.
            SettingChanged(new RensaviaOutputPairSettings {Clock = e.Value.ToClockSelect()});
        }

        private void RateUpdated(object sender, ParameterValueUpdatedEventArgs<RensaviaOutputPairSettings.Rate> e)
        {
            SettingChanged(new RensaviaOutputPairSettings {RateSelection = e.Value});
        }
    }
}
