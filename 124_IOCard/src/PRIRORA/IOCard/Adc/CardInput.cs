/*
 * Groups the settings of one input channel behind typed parameters and keeps them in step with the
 * device in both directions. RegisterNew builds every channel at once. It creates one AdcGainWord
 * per IO plus a shared set of mapped words, and registers all of them with the controller. It then
 * gives each CardInput its own dictionary of parameters keyed by ParameterId. Parameter update
 * events flow out through SettingChanged as partial AdcSettings, while ApplySettings sends only
 * the fields marked as set back as RequestSet calls. High sensitivity and pad also feed dB offsets
 * into the requested and achieved offset parameters.
 */
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.IOCard.Adc
{
    public sealed class CardInput : CardIO<AdcSettings>
    {
        /// <summary>
        /// Instances are made only by RegisterNew. The same parameters go to the base as an array
        /// and are kept by id for the typed properties. SubscribeToParameters must run after both
        /// fields are assigned, because it reads them through those properties.
        /// </summary>
        private CardInput(
            int index,
            DeviceIO io,
            NameStringInMemory nameMemory,
            Dictionary<ParameterId, DeviceParameter> parameters)
                : base(index, io, parameters.Values.ToArray())
        {
            NameInMemory = nameMemory;
            parametersById = parameters;
            SubscribeToParameters();
        }

        public NameStringInMemory NameInMemory
        {
            get
            {
                return nameInMemory;
            }
            private set
            {
                nameInMemory = value;
            }
        }

        /// <summary>
        /// Each typed property indexes parametersById directly. A missing id throws
        /// KeyNotFoundException, and an entry of a different type comes back as null from the as
        /// cast.
        /// </summary>
        public GainParameter GainParameter { get { return parametersById[ParameterId.Gain] as GainParameter; } }

        public AchievedInputGainDeviceParameter AchievedGainParameter { get { return parametersById[ParameterId.AchievedGain] as AchievedInputGainDeviceParameter; } }

        public GainOffsetParameter GainOffsetParameter { get { return parametersById[ParameterId.GainOffset] as GainOffsetParameter; } }

        public GainOffsetParameter AchievedGainOffsetParameter { get { return parametersById[ParameterId.AchievedGainOffset] as AchievedGainOffsetParameter; } }

        public DeviceParameter<bool> HighSensitivityParameter { get { return parametersById[ParameterId.HighSensitivity] as DeviceParameter<bool>; } }

        public DeviceParameter<bool> PhantomPowerParameter { get { return parametersById[ParameterId.PhantomPower] as DeviceParameter<bool>; } }

        public DeviceParameter<bool> AttentionParameter { get { return parametersById[ParameterId.Attention] as DeviceParameter<bool>; } }
        public DeviceParameter<bool> PadParameter { get { return parametersById[ParameterId.Pad] as DeviceParameter<bool>; } }

        public DeviceParameter<bool> HpfParameter { get { return parametersById[ParameterId.HpfIn] as DeviceParameter<bool>; } }

        public DeviceParameter<bool> LimiterParameter { get { return parametersById[ParameterId.Limiter] as DeviceParameter<bool>; } }

        /// <summary>
        /// Returns null once disposed. Otherwise it returns a full snapshot of the eight
        /// user-facing fields, read from current parameter values. The offsets and the achieved
        /// gain are not included.
        /// </summary>
        public override AdcSettings Settings
        {
            get
            {
                if (Disposed)
                {
                    return null;
                }

                return new AdcSettings
                {
                    Name = NameInMemory.Value,
                    PhantomPower = PhantomPowerParameter.FormattedValue,
                    Attention = AttentionParameter.FormattedValue,
                    Pad = PadParameter.FormattedValue,
                    Filter = HpfParameter.FormattedValue,
                    Limiter = LimiterParameter.FormattedValue,
                    HighSensitivity = HighSensitivityParameter.FormattedValue,
                    Gain = GainParameter.FormattedValue
                };
            }
        }

        private void SubscribeToParameters(
            )
        {
            NameInMemory.ValueUpdated += OnNameUpdated;
            GainParameter.ValueUpdated += OnGainUpdated;
            HighSensitivityParameter.ValueUpdated += OnHighSensitivityUpdated;
            PhantomPowerParameter.ValueUpdated += OnPhantomPowerUpdated;
            // Only the attention parameter has its PropagationPolicy set here, before its handler
            // is attached; the others keep the policy they were created with.
            AttentionParameter.PropagationPolicy = PropagationPolicy.Default;
            AttentionParameter.ValueUpdated += OnAttentionUpdated;
            PadParameter.ValueUpdated += OnPadUpdated;
            HpfParameter.ValueUpdated += OnHpfUpdated;
            LimiterParameter.ValueUpdated += OnLimiterUpdated;

            // Runs after every handler is attached. Building the offsets refreshes their values at
            // once, from the current switch states.
            SetupGainOffsets();
        }

        private void SetupGainOffsets(
            )
        {

            // Maps each switch to the dB it contributes while it counts as on. For example, high
            // sensitivity on gives -15.1, pad on gives -20, and both on give -35.1. An
            // InvertedBoolDeviceParameter key counts when it is off instead.
            var toPdb = new Dictionary<DeviceParameter<bool>, double>
            {
                { HighSensitivityParameter, -15.1 },
                { PadParameter, -20.000 },
            };

            // Both offset parameters copy these entries into their own dictionaries, so sharing
            // one instance is fine. Registering the same key twice on one parameter would throw
            // from Dictionary.Add, so this runs once per channel.
            GainOffsetParameter.CleanCommandAndAddCommand(toPdb);
            AchievedGainOffsetParameter.CleanCommandAndAddCommand(toPdb);

            // Only the achieved offset is linked to a gain parameter; the requested offset stays
            // standalone here.
            AchievedGainParameter.SetGainOffsetParameter(AchievedGainOffsetParameter);
        }

        /// <summary>
        /// Reports gain, high sensitivity and pad together, read from the parameters rather than
        /// from event args. A listener therefore gets all three in a consistent state, whichever
        /// one changed.
        /// </summary>
        private void NotifyGainSettingsChanged()
        {
            SettingChanged(new AdcSettings
            {
                Gain = GainParameter.FormattedValue,
                HighSensitivity = HighSensitivityParameter.FormattedValue,
                Pad = PadParameter.FormattedValue
            });
        }

        /// <summary>
        /// Returns false when disposed or given null, and true otherwise, because the results of
        /// the RequestSet calls are ignored. Fields that are not set leave their parameters
        /// untouched. For example, settings with only Pad set produce one request on PadParameter.
        /// Gain is requested before high sensitivity.
        /// </summary>
        public override bool ApplySettings(AdcSettings settings)
        {
            if (Disposed)
            {
                return false;
            }

            if (settings == null)
            {
                return false;
            }

            if (settings.FieldIsSet(AdcSettings.Fields.Name))
            {
                NameInMemory.RequestSet(settings.Name);
            }

            if (settings.FieldIsSet(AdcSettings.Fields.PhantomPower))
            {
                PhantomPowerParameter.RequestSet(settings.PhantomPower);
            }

            if (settings.FieldIsSet(AdcSettings.Fields.Attention))
            {
                AttentionParameter.RequestSet(settings.Attention);
            }

            if (settings.FieldIsSet(AdcSettings.Fields.Pad))
            {
                PadParameter.RequestSet(settings.Pad);
            }

            if (settings.FieldIsSet(AdcSettings.Fields.Filter))
            {
                HpfParameter.RequestSet(settings.Filter);
            }

            if (settings.FieldIsSet(AdcSettings.Fields.Limiter))
            {
                LimiterParameter.RequestSet(settings.Limiter);
            }

            // Gain and high sensitivity are tested through AdcSettings.GainField and
            // HighSensitivityField instead of the Fields values used above.
            if (settings.FieldIsSet(AdcSettings.GainField))
            {
                GainParameter.RequestSet(settings.Gain);
            }

            if (settings.FieldIsSet(AdcSettings.HighSensitivityField))
            {
                HighSensitivityParameter.RequestSet(settings.HighSensitivity);
            }

            return true;
        }

        /// <summary>
        /// Disposes the name memory and every parameter in the dictionary, including both offset
        /// parameters, which detach their switch handlers. The base Dispose runs in finally, even
        /// if one of those throws.
        /// </summary>
        protected override void Dispose(
            bool disposing
            )
        {
            try
            {
                if (disposing)
                {
                    // A local copy makes the null check and the Dispose call use the same
                    // reference before the property is cleared.
                    var oldNameInMemory = NameInMemory;
                    if (oldNameInMemory != null)
                    {
                        oldNameInMemory.Dispose();
                        NameInMemory = null;
                    }

                    parametersById.Values.DisposeAll();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Expects ios and nameMemory to run in parallel: channel i uses ios[i] and nameMemory[i].
        /// A shorter nameMemory throws IndexOutOfRangeException.
        /// </summary>
        internal static CardInput[] RegisterNew(
            CardDriver controller,
            DeviceIO[] ios,
            NameStringInMemory[] nameMemory
            )
        {
            // Channel i gets its own gain word, numbered by casting i to ushort.
            var cardMemory = ios
                .Select((io, i) => new AdcGainWord(controller, (ushort)i))
                .ToArray();

            var wordMemory = AdcParameterMapping.CreateWords(controller);

            // Registers every word in one call, before any channel's parameters are built from
            // them.
            controller.AddWordsToCodeHandler(Enumerables.Flatten<WordInMemory>(
                new IEnumerable<WordInMemory>[] { cardMemory, wordMemory.Values }));

            // One read-only host serves the offset parameters of all channels.
            var readonlyParameters = new ReadonlyParameterHost(controller, Families.AdcInput);

            // Builds channel i's dictionary in three steps: the mapped word parameters, then that
            // channel's gain word parameters, then two fresh offset parameters. Dictionary.Add
            // throws on a duplicate id, so these sources must not overlap.
            Func<int, Dictionary<ParameterId, DeviceParameter>> resolveParameters = i =>
            {
                var channelParameters = wordMemory.ToParameterDictionary(i);

                foreach (var p in cardMemory[i].ParametersById)
                {
                    channelParameters.Add(p.Key, p.Value);
                }

                channelParameters.Add(ParameterId.GainOffset, new RequestedGainOffsetParameter(readonlyParameters));
                channelParameters.Add(ParameterId.AchievedGainOffset, new AchievedGainOffsetParameter(readonlyParameters));

                return channelParameters;
            };

            // ToArray forces construction now, so every channel has subscribed and set up its
            // offsets before RegisterNew returns.
            return ios
                .Select((io, index) => new CardInput(index, io, nameMemory[index], resolveParameters.Invoke(index)))
                .ToArray();
        }

        /// <summary>
        /// Like the handlers below, this reports only the one changed field, taken from the event
        /// value.
        /// </summary>
        private void OnNameUpdated(object sender, ParameterValueEventArgs<string> e)
        {
            SettingChanged(new AdcSettings
            {
                Name = e.Value
            });
        }

        private void OnGainUpdated(object sender, ParameterValueUpdatedEventArgs<double> e)
        {
            NotifyGainSettingsChanged();
        }

        private void OnHighSensitivityUpdated(object sender, ParameterValueUpdatedEventArgs<bool> e)
        {
            NotifyGainSettingsChanged();
        }

        private void OnPhantomPowerUpdated(object sender, ParameterValueUpdatedEventArgs<bool> e)
        {
            SettingChanged(new AdcSettings
            {
                PhantomPower = e.Value
            });
        }

        private void OnAttentionUpdated(object sender, ParameterValueUpdatedEventArgs<bool> e)
        {
            SettingChanged(new AdcSettings
            {
                Attention = e.Value
            });
        }

        private void OnPadUpdated(object sender, ParameterValueUpdatedEventArgs<bool> e)
        {
            NotifyGainSettingsChanged();
        }

        private void OnHpfUpdated(object sender, ParameterValueUpdatedEventArgs<bool> e)
        {
            SettingChanged(new AdcSettings
            {
                Filter = e.Value
            });
        }

        private void OnLimiterUpdated(object sender, ParameterValueUpdatedEventArgs<bool> e)
        {
            SettingChanged(new AdcSettings
            {
                Limiter = e.Value
            });
        }

        /// <summary>
        /// Every parameter of the channel is filled once by the constructor and never replaced. All
        /// typed properties and Dispose work through this dictionary.
        /// </summary>
        private readonly Dictionary<ParameterId, DeviceParameter> parametersById;

        private NameStringInMemory nameInMemory;
    }
}
