/*
 * Exposes one DAC channel's settings, a name and a gain, to the device layer. Create builds one
 * gain word per DeviceIO and passes all of them to the driver's TestDeploymentAndReplacePage. It
 * then pairs each index with its name string and with that gain word's parameters. Settings
 * snapshots the current values; ApplySettings requests only the fields that are marked as set.
 * Updates to the name or gain are reported through SettingChanged as settings carrying that single
 * field.
 */
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Parameter;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IOCard;
using PRIRORA.IOCard.Dac;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.IOCard
{
    internal class DacIO : CardIO<DacSettings>
    {
        private readonly Dictionary<ParameterId, DeviceParameter> parameters;
        NameStringInMemory nameInMemory;

        private DacIO(
            int index, DeviceIO deviceIO, NameStringInMemory nameInMemoryForDac, Dictionary<ParameterId, DeviceParameter> parametersById)
            : base(index, deviceIO, parametersById.Values.ToArray())
        {
            NameInMemory = nameInMemoryForDac;
            this.parameters = parametersById;
            AttachHandlers();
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

        internal GainDeviceParameter GainParameter
        {
            get
            {
                // This throws KeyNotFoundException if the entry is missing, and returns null if
                // the entry is not a GainDeviceParameter.
                return parameters[ParameterId.Gain] as GainDeviceParameter;
            }
        }

        internal GainDeviceParameter AchievedGainParameter
        {
            get
            {
                return parameters[ParameterId.AchievedGain] as GainDeviceParameter;
            }
        }

        public override DacSettings Settings
        {
            get
            {
                // After disposal this returns null instead of touching the released name string.
                return Disposed
                    ? null
                    : new DacSettings
                    {
                        Name = NameInMemory.Value,
                        Gain = GainParameter.FormattedValue
                    };
            }
        }

        private void AttachHandlers()
        {
            NameInMemory.ValueUpdated += OnNameUpdated;
            GainParameter.ValueUpdated += OnGainUpdated;
        }

        public override bool ApplySettings(DacSettings settings)
        {
            // Once past these checks the call returns true whether or not the requested sets
            // succeed.
            if (Disposed) return false;
            if (settings == null) return false;
            if (settings.FieldIsSet(DacSettings.Fields.Name)) { NameInMemory.RequestSet(settings.Name); }
            if (settings.FieldIsSet(DacSettings.Fields.Gain)) { GainParameter.RequestSet(settings.Gain); }
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // The name string is copied locally and checked for null before it is disposed
                    // and cleared.
                    NameStringInMemory memory = NameInMemory;
                    memory?.Dispose();
                    NameInMemory = null;
                    // This disposes every parameter taken from the gain word, including the
                    // achieved gain.
                    parameters.Values.DisposeAll();
                }
            }
            finally { base.Dispose(disposing); }
        }

        public static DacIO[] Create(
            CardDriver cardDriver, DeviceIO[] deviceIOs, NameStringInMemory[] namesInMemory)
        {
            // The index is cast to ushort and also indexes namesInMemory, which must have at least
            // as many entries as deviceIOs.
            DacGainWord[] gainWords = deviceIOs.Select((deviceIO, index) => new DacGainWord(cardDriver, (ushort)index)).ToArray();
            // The driver sees all the gain words before any DacIO is built around them.
            cardDriver.TestDeploymentAndReplacePage(gainWords);
            return deviceIOs.Select((deviceIO, index) => new DacIO(index, deviceIO, namesInMemory[index], gainWords[index].ParametersById)).ToArray();
        }

        private void OnNameUpdated(object sender, ParameterValueEventArgs<string> e)
        {
            SettingChanged(new DacSettings { Name = e.Value });
        }

        /// <summary>
        /// The setting carries only the gain field, so receivers see a single-field change.
        /// </summary>
        private void OnGainUpdated(object sender, ParameterValueUpdatedEventArgs<double> e)
        {
            SettingChanged(new DacSettings { Gain = e.Value });
        }
    }
}
