using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;
using System.Collections.Generic;

namespace PRIRORA.IOCard
{
    /// <summary>
    /// Describes the instance of a DAC driver.
    /// </summary>
    internal partial class Dac : CardIO<DacSettings>
    {
        /// <summary>
        /// Gets the instance's Device Name string in Hardware Memory
        /// </summary>
        public NameStringInMemory NameInMemory
        {
            get { return nameInMemory; }
            private set { nameInMemory = value; }
        }
        /// <summary>
        /// Writable Gain parameter
        /// </summary>
        internal GainDeviceParameter RequestedGainParameter => parametersById[ParameterId.Gain] as GainDeviceParameter;
        /// <summary>
        /// Read-only gain of the DAC
        /// </summary>
        /// <remarks>
        /// The Achieved Gain reports the value representing the gain right now,
        /// which might not be what the Requested Gain currently is.
        /// </remarks>
        internal GainDeviceParameter AchievedGainParameter => parametersById[ParameterId.AchievedGain] as GainDeviceParameter;

        /// <summary>
        /// Construct the DAC driver instance.
        /// </summary>
        private Dac(int id, DeviceIO deviceIO, NameStringInMemory name, Dictionary<ParameterId, DeviceParameter> parameters)
            : base(id, deviceIO, parameters.Values.ToArray())
        {
            // The name must be assigned before SubscribeToParameters, which attaches a handler to
            // it and would otherwise throw on null.
            NameInMemory = name;
            parametersById = parameters;
            // Subscribing last means no change event can fire into a half-built instance.
            SubscribeToParameters();
        }

        private readonly Dictionary<ParameterId, DeviceParameter> parametersById;

        private NameStringInMemory nameInMemory;

        /// <summary>
        /// The current settings of the DAC, or null once disposed.
        /// </summary>
        public override DacSettings Settings
        {
            get
            {
                if (Disposed)
                    return null;

                // Reports the requested gain, not the achieved one, so settings read back reflect
                // what was asked for even while hardware lags.
                return new DacSettings { Name = NameInMemory.Value, Gain = RequestedGainParameter.FormattedValue };
            }
        }

        private void SubscribeToParameters()
        {
            NameInMemory.ValueUpdated += OnNameUpdated;
            RequestedGainParameter.ValueUpdated += OnGainUpdated;
        }

        /// <summary>
        /// Apply a bulk change to the CardDAC device.
        /// </summary>
        /// <param name="settings">The <see cref="DacSettings"/> structure describing the change.</param>
        /// <returns>True if successful.</returns>
        public override bool ApplySettings(DacSettings settings)
        {
            // A disposed DAC rejects all changes; no field is applied.
            if (Disposed)
                return false;

            if (null == settings)
                return false;

            // Only fields marked as set are applied, so a settings object carrying just a gain
            // leaves the name untouched.
            if (settings.FieldIsSet(DacSettings.Fields.Name))
                NameInMemory.RequestSet(settings.Name);

            if (settings.FieldIsSet(DacSettings.Fields.Gain))
                RequestedGainParameter.RequestSet(settings.Gain);

            // True means the requests were issued, not that the hardware accepted them.
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Copied to a local so the null check and dispose act on the same instance.
                    var name = NameInMemory;
                    if (null != name)
                    {
                        name.Dispose();
                        NameInMemory = null;
                    }

                    // Disposes both the requested and achieved gain parameters held for this
                    // channel.
                    parametersById.Values.DisposeAll();
                }
            }
            finally
            {
                // Runs in finally so the base always releases its resources even if a parameter
                // dispose throws.
                base.Dispose(disposing);
            }
        }

        public static Dac[] RegisterNew(CardDriver card, DeviceIO[] deviceIOs, NameStringInMemory[] names)
        {
            // All gain words are built first so the card can deploy their memory in one step
            // before any DAC instance exists.
            var gainWords = deviceIOs.Select((deviceIO, index) => new DacGainWord(card, (ushort)index)).ToArray();
            card.AddWordsToCodeHandler(gainWords);
            // Each DAC takes the name at the same index, so names must have at least as many
            // entries as deviceIOs.
            return deviceIOs.Select((deviceIO, index) => new Dac(index, deviceIO, names[index], gainWords[index].ParametersById)).ToArray();
        }

        /// <summary>
        /// Distribute a change to the Name
        /// </summary>
        private void OnNameUpdated(object sender, ParameterValueEventArgs<string> e)
        {
            // Only the name field is set, so listeners see a change to the name alone.
            SettingChanged(new DacSettings { Name = e.Value });
        }

        /// <summary>
        /// Distribute a change to the Gain
        /// </summary>
        private void OnGainUpdated(object sender, ParameterValueUpdatedEventArgs<double> e)
        {
            // Only the gain field is set, so listeners see a change to the gain alone.
            SettingChanged(new DacSettings { Gain = e.Value });
        }
    }
}
