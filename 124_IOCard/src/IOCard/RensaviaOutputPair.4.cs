/*
 * Exposes one output pair of the card as a source-enabled flag, a clock flag and a rate, and maps
 * them to and from RensaviaOutputPairSettings. CreateAll builds three shared memory words and
 * gives each device IO the parameters at its own index. Each pair owns a RensaviaOutputPairSync
 * that listens to the source-enabled flag. On false, the sync saves clock and rate, writes their
 * defaults and disables them. On true, it re-enables them and writes the saved values back.
 * Dispose releases that sync before the base class.
 */
namespace PRIRORA.IOCard
{
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.IOCard;
    using IODevice = PRIRORA.IODevice;
    using SolraLor = PRIRORA.SolraLor;
    using NetworkTypes = PRIRORA.NetworkTypes;
    using Severity = PRIRORA.Severity;
        
    /// <summary>
    /// One output pair on the card. Clock and rate are kept in step with the source-enabled flag
    /// through an RensaviaOutputPairSync.
    /// </summary>
    internal class RensaviaOutputPair : CardIO<NetworkTypes.IODevice.RensaviaOutputPairSettings>
    {
        private enum ParameterKey
        {
            parentUri,
            cancelAvailable,
            containerDisposed
        }
        
        /// <summary>
        /// Static, so shared by all pairs. The Settings getter writes Verbose events to it, and
        /// ApplySettings writes Start and Stop events.
        /// </summary>
        private static readonly PRIRORA.Severity.SeverityTraceSource trace = new PRIRORA.Severity.SeverityTraceSource("IOCard.RensaviaOutputPair");

        private readonly System.Collections.Generic.Dictionary<ParameterKey, IODevice.Parameter.DeviceParameter> parameters;
        /// <summary>
        /// Not readonly because Dispose sets it to null after disposing it.
        /// </summary>
        private RensaviaOutputPairSync sync;

        private RensaviaOutputPair(int indexOnCard, IODevice.DeviceIO deviceIO, System.Collections.Generic.Dictionary<ParameterKey, IODevice.Parameter.DeviceParameter> parameters)
            : base(indexOnCard, deviceIO, parameters.Values.ToArray())
        {
            this.parameters = parameters;
            this.SubscribeToParameters();
            // Created last because the sync's constructor reads the three parameter properties,
            // which need this.parameters to be assigned.
            this.sync = new RensaviaOutputPairSync(this);
        }
        
        internal IODevice.Parameter.DeviceParameter<bool> SrcEnabledParameter => this.parameters[ParameterKey.parentUri] as IODevice.Parameter.DeviceParameter<bool>;
        
        internal IODevice.Parameter.DeviceParameter<bool> ClockParameter => this.parameters[ParameterKey.cancelAvailable] as IODevice.Parameter.DeviceParameter<bool>;
        
        /// <summary>
        /// Like the other two properties, the as cast gives null if the stored parameter has
        /// another type.
        /// </summary>
        internal IODevice.Parameter.DeviceParameter<NetworkTypes.IODevice.RensaviaOutputPairSettings.Rate> RateParameter => this.parameters[ParameterKey.containerDisposed] as IODevice.Parameter.DeviceParameter<NetworkTypes.IODevice.RensaviaOutputPairSettings.Rate>;
        
        public override NetworkTypes.IODevice.RensaviaOutputPairSettings Settings
        {
            get
            {
                if (base.Disposed)
                {
                    return null;
                }
                
                // The clock is held as a bool parameter and converted with ToClockSelect for the
                // settings object. ApplySettings converts it back with ToBool.
                var settings = new NetworkTypes.IODevice.RensaviaOutputPairSettings
                        {
                            SrcEnabled = this.SrcEnabledParameter.FormattedValue,
                            Clock = this.ClockParameter.FormattedValue.ToClockSelect(),
                            RateSelection = this.RateParameter.FormattedValue,
                        };
                // The pair is formatted through ToString, so this log line also reads all three
                // parameters.
                trace.TraceEvent(TraceEventType.Verbose, 0, "{0}.get_Settings returning \"{1}\"", this, settings);
                return settings;
            }
        }

        private void SubscribeToParameters()
        {
            this.SrcEnabledParameter.ValueUpdated += this.OnSrcEnabledUpdated;
            this.ClockParameter.ValueUpdated += this.OnClockUpdated;
            this.RateParameter.ValueUpdated += this.OnRateUpdated;
        }
        
        public override bool ApplySettings(NetworkTypes.IODevice.RensaviaOutputPairSettings settings)
        {
            // The Stop event in the finally block pairs with this Start on every exit, including
            // both early false returns.
            trace.TraceEvent(TraceEventType.Start, 0, "{0}.ApplySettings({1})", this, settings);

            try
            {
                if (base.Disposed)
                {
                    return false;
                }

                if (settings == null)
                {
                    return false;
                }

                // Each field is requested only when marked as set, in the order source-enabled,
                // clock, rate. Unset fields keep their current values.
                if (settings.FieldIsSet(NetworkTypes.IODevice.RensaviaOutputPairSettings.Fields.SrcEnabled))
                {
                    this.SrcEnabledParameter.RequestSet(settings.SrcEnabled);
                }

                if (settings.FieldIsSet(NetworkTypes.IODevice.RensaviaOutputPairSettings.Fields.Clock))
                {
                    this.ClockParameter.RequestSet(settings.Clock.ToBool());
                }

                if (settings.FieldIsSet(NetworkTypes.IODevice.RensaviaOutputPairSettings.Fields.RateSelection))
                {
                    this.RateParameter.RequestSet(settings.RateSelection);
                }

                // True is returned whenever the pair is not disposed and settings is non-null,
                // even if no field was set.
                return true;
            }
            finally
            {
                trace.TraceEvent(TraceEventType.Stop, 0, "{0}.ApplySettings({1})", this, settings);
            }
        }

        /// <summary>
        /// Supplies the {0} argument of the trace calls.
        /// </summary>
        public override string ToString() =>
            $"RensaviaOutputPair [i: {this.IndexOnCard}] [SRC in: {this.SrcEnabledParameter.FormattedValue}] [clock: {this.ClockParameter.FormattedValue}] [rate: {this.RateParameter.FormattedValue}]";

        /// <summary>
        /// Three words keyed like the parameters. The rate word is typed by the Rate enum and is
        /// given default(Rate) as its last argument.
        /// </summary>
        private static System.Collections.Generic.Dictionary<ParameterKey, IODevice.Memory.WordInMemory> CreateWords 
            (CardDriver driver) =>
            new System.Collections.Generic.Dictionary<ParameterKey, IODevice.Memory.WordInMemory>
            {
                {
                    ParameterKey.parentUri,
                    driver.CleanDialogAndReplaceBuilder(ParameterKey.parentUri.ToString(), ConfigCollectionEditorSerializer.wrapperPosition, true, false)
                },
                {
                    ParameterKey.cancelAvailable,
                    driver.CleanDialogAndReplaceBuilder(ParameterKey.cancelAvailable.ToString(), ConfigCollectionEditorSerializer.logMap, false, false)
                },
                {
                    ParameterKey.containerDisposed,
                    driver.TestOutlineAndReplaceBuilder<NetworkTypes.IODevice.RensaviaOutputPairSettings.Rate>(ParameterKey.containerDisposed.ToString(), ConfigCollectionEditorSerializer.syncObjectMap, default(NetworkTypes.IODevice.RensaviaOutputPairSettings.Rate)) 
                },
            };
        
        internal static RensaviaOutputPair[] CreateAll
            (CardDriver driver, IODevice.DeviceIO[] deviceIOs)
        {
            // As for input pairs, the words are made once per card and passed to
            // DetachImageAndReplaceBuilder. They are then indexed per device IO, so each word
            // needs a parameter for every index used.
            var words = CreateWords(driver);
            driver.DetachImageAndReplaceBuilder(words.Values);
            return deviceIOs.Select((deviceIO, index) => new RensaviaOutputPair(index, deviceIO, words.ToParameters(index))).ToArray();
        }
        
        protected override void Dispose(bool disposing)
        {
            try
            {
                // The sync is touched only when disposing. When called from a finalizer, the sync
                // is left alone.
                if (disposing)
                {
                    this.sync?.Dispose();
                    // Together with the null-conditional call above, nulling the field lets a
                    // second Dispose skip the sync.
                    this.sync = null;
                }
            }
            finally
            {
                // Base cleanup still runs if disposing the sync throws.
                base.Dispose(disposing);
            }
        }
        
        private void OnSrcEnabledUpdated(object sender, SolraLor.ParameterValueUpdatedEventArgs<bool> e)
        {
            this.SettingChanged(new NetworkTypes.IODevice.RensaviaOutputPairSettings
            {
                SrcEnabled = e.Value,
            });
        }
        
        /// <summary>
        /// Converts the device's bool to a ClockSelection before reporting it as a one-field
        /// settings change.
        /// </summary>
        private void OnClockUpdated(object sender, SolraLor.ParameterValueUpdatedEventArgs<bool> e)
        {
            this.SettingChanged(new NetworkTypes.IODevice.RensaviaOutputPairSettings
            {
                Clock = e.Value.ToClockSelect(),
            });
        }
        
        private void OnRateUpdated(object sender, SolraLor.ParameterValueUpdatedEventArgs<NetworkTypes.IODevice.RensaviaOutputPairSettings.Rate> e)
        {
            this.SettingChanged(new NetworkTypes.IODevice.RensaviaOutputPairSettings
            {
                RateSelection = e.Value,
            });
        }
    }
}
