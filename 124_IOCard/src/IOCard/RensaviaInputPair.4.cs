/*
 * Exposes an input pair's two boolean device parameters, source-enabled and lock status, as a
 * settings object for each device on a card. CreateAll makes one memory word per parameter on the
 * driver, shared by all devices, and gives each instance the parameter at its own index from every
 * word. The constructor subscribes to both parameters, and every value update raises
 * SettingChanged carrying only the changed field. ApplySettings writes SrcEnabled only, so
 * LockStatus is reported but never requested here.
 */
namespace PRIRORA.IOCard
{
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Memory;
    using PRIRORA.IODevice.Parameter;
    using SolraLor;
    using NetworkTypes.IODevice;
    using System.Collections.Generic;
    using System.Linq;

    internal class RensaviaInputPair : CardIO<RensaviaInputPairSettings>
    {
        /// <summary>
        /// Each member's name string also names its memory word in CreateWords, so renaming a
        /// member renames the word.
        /// </summary>
        private enum ParameterKey
        {
            outputCollection,
            childWrapper
        }

        /// <summary>
        /// Same parameters passed to the base, kept by key so the typed properties can find them.
        /// </summary>
        private readonly Dictionary<ParameterKey, DeviceParameter> parameters;

        private RensaviaInputPair(int index, DeviceIO device,
            Dictionary<ParameterKey, DeviceParameter> parameters)
            : base(index, device, parameters.Values.ToArray())
        {
            // Must be assigned before SubscribeParameters, because the property getters index this
            // dictionary.
            this.parameters = parameters;

            this.SubscribeParameters();
        }

        #region Device Parameter Properites

        internal DeviceParameter<bool> SrcEnabledParameter
        {
            // The as-cast yields null if the word behind this key holds another value type, and
            // SubscribeParameters would then throw NullReferenceException.
            get { return this.parameters[ParameterKey.outputCollection] as DeviceParameter<bool>; }
        }

        internal DeviceParameter<bool> LockStatusParameter
        {
            get { return this.parameters[ParameterKey.childWrapper] as DeviceParameter<bool>; }
        }

        #endregion

        public override RensaviaInputPairSettings Settings
        {
            get
            {
                // After disposal there is no snapshot; otherwise each call builds a new one from
                // the current formatted values.
                if (this.Disposed)
                    return null;

                return new RensaviaInputPairSettings
                {
                    SrcEnabled = this.SrcEnabledParameter.FormattedValue,
                    LockStatus = this.LockStatusParameter.FormattedValue,
                };
            }
        }

        private void SubscribeParameters()
        {
            this.SrcEnabledParameter.ValueUpdated += this.OnSrcEnabledUpdated;
            this.LockStatusParameter.ValueUpdated += this.OnLockStatusUpdated;
        }

        public override bool ApplySettings(RensaviaInputPairSettings settings)
        {
            if (this.Disposed)
                return false;

            if (null == settings)
                return false;

            // Only fields flagged as set are requested, so a partial settings object leaves the
            // others untouched.
            if (settings.FieldIsSet(RensaviaInputPairSettings.Fields.SrcEnabled))
                this.SrcEnabledParameter.RequestSet(settings.SrcEnabled);

            // The results of RequestSet are not checked, so true only means the requests were
            // issued.
            return true;
        }

        private static Dictionary<ParameterKey, WordInMemory> CreateWords(CardDriver driver)
        {
            return new Dictionary<ParameterKey, WordInMemory>
            {
                {ParameterKey.outputCollection,
                    (WordInMemory) driver.CreateBoolWord(ParameterKey.outputCollection.ToString(),
                        RensaviaRegisters.InputSrcEnabled, true, false)},
                {ParameterKey.childWrapper,
                    (WordInMemory) driver.CreateBoolWord(ParameterKey.childWrapper.ToString(),
                        RensaviaRegisters.InputLockStatus, false, true)}
            };
        }

        internal static RensaviaInputPair[] CreateAll(CardDriver driver, DeviceIO[] devices)
        {
            var context = new
            {
                words = CreateWords(driver),
            };

            driver.AddWords(context.words.Values);

            // The Select index is both the card index and the position in each word's
            // DeviceParameters: the third device gets index 2 and the parameters at position 2.
            return devices
                .Select((device, index) => new RensaviaInputPair(index, device, context.words.ParametersAt(index)))
                .ToArray();
        }

        private void OnSrcEnabledUpdated(object sender, ParameterValueUpdatedEventArgs<bool> e)
        {
            this.SettingChanged(new RensaviaInputPairSettings {SrcEnabled = e.Value});
        }

        private void OnLockStatusUpdated(object sender, ParameterValueUpdatedEventArgs<bool> e)
        {
            this.SettingChanged(new RensaviaInputPairSettings {LockStatus = e.Value});
        }
    }
}
