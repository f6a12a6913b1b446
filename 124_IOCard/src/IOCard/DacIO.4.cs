namespace PRIRORA.IOCard
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.IODevice.Memory;
    using PRIRORA.IODevice.Parameter;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Parameters;
    using PRIRORA.IOCard;
    using PRIRORA.IOCard.Dac;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.UtilsLib;

    // Encapsulates the settings and state of a single DAC instance on a board.
    internal class DacIO : CardIO<DacSettings>
    {
        // A map, indexed by ParameterId, from parameter id to the corresponding
        // DeviceParameter object.
        private readonly Dictionary<ParameterId, DeviceParameter> deviceParameters;

        // Property variables
        private NameStringInMemory nameInMemory;

        /// <summary>
        /// Private constructor. Use CreateInstances to create instances.
        /// </summary>
        private DacIO(int index, PRIRORA.IODevice.DeviceIO deviceIO, NameStringInMemory nameInMemory, Dictionary<ParameterId, DeviceParameter> parameters)
            : base(index, deviceIO, parameters.Values.ToArray())
        {
            // Assigned before RegisterEventHandlers, which subscribes to this name object.
            this.NameInMemory = nameInMemory;
            // The gain accessors read from this map, so it must be set before handlers are
            // registered.
            this.deviceParameters = parameters;
            this.RegisterEventHandlers();
        }

        /// <summary>
        /// Gets the in-memory name string for this instance.
        /// </summary>
        public NameStringInMemory NameInMemory
        {
            get => this.nameInMemory;

            private set => this.nameInMemory = value;
        }

        #region DeviceParameter Accessors
        /// <summary>
        /// Gets the DeviceParameter for the gain of this instance.
        /// </summary>
        internal GainDeviceParameter GainParameter =>
            this.deviceParameters[ParameterId.Gain] as GainDeviceParameter;

        /// <summary>
        /// Gets the device parameter for the achieved gain of this instance.
        /// </summary>
        internal GainDeviceParameter AchievedGainParameter =>
            this.deviceParameters[ParameterId.AchievedGain] as GainDeviceParameter;
        #endregion


        /// <summary>
        /// Gets the current settings for this DAC instance.
        /// </summary>
        public override DacSettings Settings
        {
            get
            {
                // Returns null after disposal because NameInMemory has been released by then.
                if (this.Disposed)
                {
                    return null;
                }

                return new DacSettings
                {
                    Name = this.NameInMemory.Value,
                    Gain = this.GainParameter.FormattedValue
                };
            }
        }


        /// <summary>
        /// Called after construction to register for event notifications
        /// </summary>
        private void RegisterEventHandlers()
        {
            this.NameInMemory.ValueUpdated += this.OnNameUpdated;
            this.GainParameter.ValueUpdated += this.OnGainUpdated;
        }

        #region CardIO<DacSettings> Implementation
        /// <summary>
        /// Apply new DAC settings. Only those fields that are set in the settings are applied.
        /// </summary>
        /// <returns>False if this instance has been disposed or no settings were
        /// given, and true otherwise.</returns>
        public override bool ApplySettings(DacSettings settings)
        {
            if (this.Disposed)
            {
                return false;
            }

            if (settings == null)
            {
                return false;
            }

            // Only fields marked as set are applied, so a partial settings object leaves other
            // values untouched.
            if (settings.FieldIsSet(DacSettings.Fields.Name))
            {
                this.NameInMemory.RequestSet(settings.Name);
            }

            if (settings.FieldIsSet(DacSettings.Fields.Gain))
            {
                // The gain is in decibels relative to the operating level; the parameter converts
                // it to the native word value.
                this.GainParameter.RequestSet(settings.Gain);
            }

            return true;
        }
        #endregion


        #region IDisposable Implementation
        /// <summary>
        /// Dispose pattern implementation.
        /// </summary>
        /// <param name="disposing">True if called by external code; false when
        /// called by the finalizer.</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Null check lets Dispose run more than once without disposing the name twice.
                    if (this.NameInMemory != null)
                    {
                        this.NameInMemory.Dispose();
                        this.NameInMemory = null;
                    }

                    // Disposes both gain and achieved gain, which are the parameters shared with
                    // the DacGainWord.
                    this.deviceParameters.Values.DisposeAll();
                }
            }
            finally
            {
                // In a finally block so the base cleanup runs even if disposing a parameter
                // throws.
                base.Dispose(disposing);
            }
        }
        #endregion


        /// <summary>
        /// Create DAC instances for the given card driver
        /// </summary>
        public static DacIO[] CreateInstances(CardDriver cardDriver, PRIRORA.IODevice.DeviceIO[] deviceIOs
            , NameStringInMemory[] namesInMemory)
        {
            // One gain word per device IO, where the DAC index is the position in deviceIOs.
            var gainWords =
                deviceIOs.Select((deviceIO, index) => new DacGainWord(cardDriver, (ushort)index))
                .ToArray();

            // All gain words are registered before any DacIO subscribes to their parameters.
            cardDriver.UncheckSymbolAndJoinDirectory(gainWords);

            // namesInMemory must have at least as many entries as deviceIOs, or the indexing
            // throws.
            return deviceIOs.Select((deviceIO, index) =>
                new DacIO(index, deviceIO, namesInMemory[index], gainWords[index].ParametersById))
                .ToArray();
        }


        /// <summary>
        /// Handle a change of the name in memory
        /// </summary>
        private void OnNameUpdated(object sender, ParameterValueEventArgs<string> e)
        {
            // Reports only the changed field; Gain is left unset.
            this.SettingChanged(new DacSettings { Name = e.Value });
        }

        /// <summary>
        /// Handler for gain parameter ValueUpdated events.
        /// </summary>
        private void OnGainUpdated(object sender, ParameterValueUpdatedEventArgs<double> e)
        {
            // e.Value is the formatted gain in decibels, not the native word value.
            this.SettingChanged(new DacSettings { Gain = e.Value });
        }
    }
}
