using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IOCard;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IOCard
{
    /// <summary>
    /// The constructor discards its string, so applying this attribute stores nothing.
    /// </summary>
    internal class AssemblyInfoAttribute : System.Attribute
    {
        public AssemblyInfoAttribute(string str)
        {

        }
    }
}

namespace PRIRORA.IOCard
{
    /// <summary>
    ///     Represents a pair of RENSAVIA inputs on the <see cref="CardDriver" />.
    /// </summary>
    internal class RensaviaInputPair : CardIO<RensaviaInputPairSettings>
    {
        private enum Parameters
        {
            Enabled,
            LockStatus
        }

        private readonly Dictionary<Parameters, DeviceParameter> parameters;

        /// <summary>
        /// The base receives the dictionary values as an array, while this class keeps the
        /// dictionary so each parameter can be found by its enum key.
        /// </summary>
        private RensaviaInputPair(int index, DeviceIO cardParent,
            Dictionary<Parameters, DeviceParameter> deviceParameters)
            : base(index, cardParent, deviceParameters.Values.ToArray())
        {
            parameters = deviceParameters;
            // Handlers are attached in the constructor, so every later hardware update is reported
            // through SettingChanged.
            UpdateCommandAndAddCommand();
        }

        /// <summary>
        ///     Gets or sets whether the input is enabled.
        /// </summary>
        internal DeviceParameter<bool> EnabledParameter
        {
            get { return parameters[Parameters.Enabled] as DeviceParameter<bool>; }
        }

        /// <summary>
        ///     Gets the lock status of the input.
        /// </summary>
        internal DeviceParameter<bool> LockStatusParameter
        {
            get { return parameters[Parameters.LockStatus] as DeviceParameter<bool>; }
        }

        /// <summary>
        ///     Gets the code protected serialisation settings instance
        ///     for this <see cref="CardIO" />.
        /// </summary>
        /// <value>
        ///     Settings instance.
        /// </value>
        public override RensaviaInputPairSettings Settings
        {
            get
            {
                // After disposal null is returned instead of reading parameters that may no longer
                // be valid.
                if (Disposed) return null;
                return new RensaviaInputPairSettings
                {
                    SrcEnabled = EnabledParameter.FormattedValue,
                    LockStatus = LockStatusParameter.FormattedValue
                };
            }
        }

        private void UpdateCommandAndAddCommand()
        {
            EnabledParameter.ValueUpdated += EnableUpdated;
            LockStatusParameter.ValueUpdated += LockStatusUpdated;
        }

        /// <summary>
        ///     Sets a new SerialisationSettings instance to the
        ///     <see cref="CardIO" />.
        /// </summary>
        /// <param name="settings">Settings values to apply.</param>
        /// <returns>True for success.</returns>
        public override bool ApplySettings(RensaviaInputPairSettings settings)
        {
            if (Disposed) return false;

            // null indicates nothing to do
            if (settings == null)
                return false;

            // Only fields marked as set are applied, so a partial settings object leaves the other
            // values unchanged.
            if (settings.FieldIsSet(RensaviaInputPairSettings.Fields.SrcEnabled))
                EnabledParameter.RequestSet(settings.SrcEnabled);
            return true;
        }

        /// <summary>
        /// The last two arguments differ between the entries, with Enabled passing true, false and
        /// LockStatus passing false, true, so they cannot be swapped.
        /// </summary>
        private static Dictionary<Parameters, WordInMemory> DefineParametersAndAddCommand(
            CardDriver cardParent)
        {
            return new Dictionary<Parameters, WordInMemory>
            {
                {
                    Parameters.Enabled,
                    cardParent.NavigateContextAndAddCommand(Parameters.Enabled.ToString(),
                        TemplateSerializerDriveConverter.parentData, true, false)
                },
                {
                    Parameters.LockStatus,
                    cardParent.NavigateContextAndAddCommand(Parameters.LockStatus.ToString(),
                        TemplateSerializerDriveConverter.wrapperLength, false, true)
                }
            };
        }

        /// <summary>
        ///     Creates and initialise an instance of this class for each
        ///     <see cref="DeviceIO" /> in <paramref name="qty" />.
        /// </summary>
        /// <param name="cardParent">Card to assign this input to.</param>
        /// <param name="qty">Device IO domains to build and initialise instances for.</param>
        /// <returns>Array of requested instances.</returns>
        internal static RensaviaInputPair[] CreateAndInitialiseMultipleAndAddCommand(CardDriver cardParent, DeviceIO[] qty)
        {
            Dictionary<Parameters, WordInMemory> memoryWords = DefineParametersAndAddCommand(cardParent);
            // The memory words are registered on the card once, before any pair is built, and all
            // pairs then share them.
            cardParent.QuoteMenuItemAndAddCommand(memoryWords.Values);
            // Each domain's position becomes the pair index, and that index selects which slice of
            // the shared words the pair gets.
            return qty.Select((item, i) =>
                new RensaviaInputPair(i, item, PathDriveConverter.OrderResource<Parameters>(memoryWords, i))).ToArray();
        }

        private void EnableUpdated(object sender, ParameterValueUpdatedEventArgs<bool> e)
        {
            SettingChanged(new RensaviaInputPairSettings {SrcEnabled = e.Value});
        }

        private void LockStatusUpdated(object sender, ParameterValueUpdatedEventArgs<bool> e)
        {
            SettingChanged(new RensaviaInputPairSettings {LockStatus = e.Value});
        }
    }
}
