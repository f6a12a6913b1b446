/*
 * Exposes one input pair of the card as two boolean device parameters and maps them to and from
 * RensaviaInputPairSettings. CreateAll builds the memory words once and gives each device IO the
 * parameters at its own index. Each parameter's value updates are passed to SettingChanged as
 * one-field settings.
 */
namespace PRIRORA.IOCard
{
    using System.Linq;
    using PRIRORA.IOCard;
    using IODevice = PRIRORA.IODevice;
    using SolraLor = PRIRORA.SolraLor;
    using NetworkTypes = PRIRORA.NetworkTypes;

    internal class RensaviaInputPair : CardIO<NetworkTypes.IODevice.RensaviaInputPairSettings>
    {
        /// <summary>
        /// Keys for the pair's parameters. Each member's name is also the name given to its memory
        /// word in CreateWords.
        /// </summary>
        private enum ParameterKey
        {
            parentUri,
            cancelAvailable
        }

        /// <summary>
        /// Filled once in the constructor with one parameter per key. The properties below read
        /// from it.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<ParameterKey, IODevice.Parameter.DeviceParameter> parameters;
        
        private RensaviaInputPair(int indexOnCard, IODevice.DeviceIO deviceIO, System.Collections.Generic.Dictionary<ParameterKey, IODevice.Parameter.DeviceParameter> parameters)
            : base(indexOnCard, deviceIO, parameters.Values.ToArray())
        {
            // This must be assigned before SubscribeToParameters, which reaches the parameters
            // through properties that index this dictionary.
            this.parameters = parameters;
            this.SubscribeToParameters();
        }
        
        /// <summary>
        /// The as cast yields null rather than throwing when the stored parameter is not a bool
        /// parameter.
        /// </summary>
        internal IODevice.Parameter.DeviceParameter<bool> SrcEnabledParameter => this.parameters[ParameterKey.parentUri] as IODevice.Parameter.DeviceParameter<bool>;
        
        internal IODevice.Parameter.DeviceParameter<bool> LockStatusParameter => this.parameters[ParameterKey.cancelAvailable] as IODevice.Parameter.DeviceParameter<bool>;
        
        public override NetworkTypes.IODevice.RensaviaInputPairSettings Settings
        {
            get
            {
                if (base.Disposed)
                {
                    return null;
                }

                var settings = new NetworkTypes.IODevice.RensaviaInputPairSettings
                {
                    SrcEnabled = this.SrcEnabledParameter.FormattedValue,
                    LockStatus = this.LockStatusParameter.FormattedValue,
                };
                
                return settings;
            }
        }
        
        private void SubscribeToParameters()
        {
            this.SrcEnabledParameter.ValueUpdated += this.OnSrcEnabledUpdated;
            this.LockStatusParameter.ValueUpdated += this.OnLockStatusUpdated;
        }
        
        public override bool ApplySettings(NetworkTypes.IODevice.RensaviaInputPairSettings settings)
        {
            // A disposed pair and null settings both give false. Otherwise true is returned even
            // when no field is set.
            if (base.Disposed)
            {
                return false;
            }
            
            if (settings == null)
            {
                return false;
            }
            
            // Only the SrcEnabled field is checked, and only when it is marked as set, so unset
            // fields never cause a write request.
            if (settings.FieldIsSet(NetworkTypes.IODevice.RensaviaInputPairSettings.Fields.SrcEnabled))
            {
                this.SrcEnabledParameter.RequestSet(settings.SrcEnabled);
            }
            return true;
        }

        private static System.Collections.Generic.Dictionary<ParameterKey, IODevice.Memory.WordInMemory> CreateWords
            (CardDriver driver) =>
            new System.Collections.Generic.Dictionary<ParameterKey, IODevice.Memory.WordInMemory>
            {
                { 
                    ParameterKey.parentUri, 
                    driver.CleanDialogAndReplaceBuilder(ParameterKey.parentUri.ToString(), ConfigCollectionEditorSerializer.outputList, true, false)
                },
                { 
                    ParameterKey.cancelAvailable, 
                    driver.CleanDialogAndReplaceBuilder(ParameterKey.cancelAvailable.ToString(), ConfigCollectionEditorSerializer.childOutput, false, true)
                },
            };
        
        /// <summary>
        /// For example, three device IOs give three pairs with IndexOnCard 0, 1 and 2. The pair at
        /// 1 takes DeviceParameters[1] from both words, so each word must hold a parameter for
        /// every index used.
        /// </summary>
        internal static RensaviaInputPair[] CreateAll(CardDriver driver, IODevice.DeviceIO[] deviceIOs)
        {
            // The words are created once for the whole card and shared by all pairs. Only the
            // parameter index differs.
            var words = CreateWords(driver);
            driver.DetachImageAndReplaceBuilder(words.Values);
            return deviceIOs.Select((deviceIO, index) => new RensaviaInputPair(index, deviceIO, words.ToParameters(index))).ToArray();
        }
        
        /// <summary>
        /// Reports the new value as a settings object with only SrcEnabled assigned.
        /// </summary>
        private void OnSrcEnabledUpdated(object sender, SolraLor.ParameterValueUpdatedEventArgs<bool> e)
        {
            this.SettingChanged(new NetworkTypes.IODevice.RensaviaInputPairSettings
            {
                SrcEnabled = e.Value,
            });
        }
        
        /// <summary>
        /// The same pattern for the second parameter, reported as LockStatus.
        /// </summary>
        private void OnLockStatusUpdated(object sender, SolraLor.ParameterValueUpdatedEventArgs<bool> e)
        {
            this.SettingChanged(new NetworkTypes.IODevice.RensaviaInputPairSettings {LockStatus = e.Value,});
        }
    }
}
