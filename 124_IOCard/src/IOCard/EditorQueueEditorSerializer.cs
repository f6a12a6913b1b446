/*
 * Wraps one card DAC channel: its name string in memory plus the gain and achieved-gain parameters
 * of that channel's gain word. It turns their updates into partial DacSettings change notices and
 * routes applied settings back to them as set requests. Create builds the gain words for all
 * channels, registers them with the driver, then builds one channel object per device by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IOCard;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IOCard.Dac;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.IOCard
{
    /// <summary>
    /// Card DAC channel I/O, exposing the channel's name and gain as settings.
    /// </summary>
    class EditorQueueEditorSerializer : CardIO<DacSettings>
    {
        /// <summary>
        /// Keyed by ParameterId.Gain and ParameterId.AchievedGain, as built by the gain word's
        /// Parameters; the same parameters also go to the base as an array.
        /// </summary>
        readonly Dictionary<ParameterId, DeviceParameter> parameters;

        EditorQueueEditorSerializer(int index, DeviceIO device, NameStringInMemory nameInMemory, Dictionary<ParameterId, DeviceParameter> parameters)
            : base(index, device, parameters.Values.ToArray())
        {
            NameInMemory = nameInMemory;
            this.parameters = parameters;

            // Subscribes only after NameInMemory and parameters are assigned, since both handlers
            // depend on them.
            AddSettingsValueChangedHandlers();
        }

        public NameStringInMemory NameInMemory { get; private set; }

        internal GainDeviceParameter GainParameter => parameters[ParameterId.Gain] as GainDeviceParameter;

        internal GainDeviceParameter AchievedGainParameter => parameters[ParameterId.AchievedGain] as GainDeviceParameter;

        public override DacSettings Settings
        {
            // Returns null once disposed; otherwise a fresh snapshot of the name and the gain's
            // formatted value.
            get { return (Disposed) ? null : new DacSettings 
            { 
                Name = NameInMemory.Value,
                Gain = GainParameter.FormattedValue
            }; }
        }

        void AddSettingsValueChangedHandlers()
        {
            NameInMemory.ValueUpdated += NameParameterValueUpdated;
            GainParameter.ValueUpdated += GainParameterValueUpdated;
        }

        /// <summary>
        /// Returns false when disposed or given null; otherwise only fields marked as set are
        /// requested, so an unset field leaves that value untouched, and true is returned whatever
        /// the requests themselves report.
        /// </summary>
        public override bool ApplySettings(DacSettings settings)
        {
            if (Disposed) return false;

            if (settings == null) return false;

            if (settings.FieldIsSet(DacSettings.Fields.Name)) NameInMemory.RequestSet(settings.Name);

            if (settings.FieldIsSet(DacSettings.Fields.Gain)) GainParameter.RequestSet(settings.Gain);

            return true;
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if(disposing)
                {
                    // Local copy so the property can be cleared after the name is disposed.
                    NameStringInMemory nameInMemory = NameInMemory;
                    if(nameInMemory != null)
                    {
                        nameInMemory.Dispose();
                        NameInMemory = null;
                    }

                    parameters.Values.DisposeAll();
                }
            }
            finally
            {
                // Runs in finally so base cleanup happens even if disposing the members throws.
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// namesInMemory must hold at least as many entries as devices, since channel i takes
        /// namesInMemory[i]; device i and its gain word share index i, e.g. index 3 maps to the
        /// word at the driver's address plus 21.
        /// </summary>
        public static EditorQueueEditorSerializer[] Create(CardDriver dac, DeviceIO[] devices, NameStringInMemory[] namesInMemory)
        {
            ToolbarSerializerEditorSerializer[] dacScalingWordParameters =
                devices.Select((device,i) => new ToolbarSerializerEditorSerializer(dac, (ushort)i)).ToArray();

            dac.AddParameters(dacScalingWordParameters);

            return devices.Select((device, i) => new EditorQueueEditorSerializer(i, device, namesInMemory[i], dacScalingWordParameters[i].Parameters)).ToArray();
        }

        void NameParameterValueUpdated(object sender, PRIRORA.SolraLor.ParameterValueEventArgs<String> e)
        {
            // Publishes a DacSettings with only the name assigned.
            SettingChanged(new DacSettings { Name = e.Value });
        }

        void GainParameterValueUpdated(object sender, PRIRORA.SolraLor.ParameterValueUpdatedEventArgs<double> e)
        {
            // Publishes a DacSettings with only the gain assigned, taken from the updated value.
            SettingChanged(new DacSettings { Gain = e.Value });
        }
    }
}
