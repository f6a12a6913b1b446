using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IOCard;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;
using Parameter = PRIRORA.SolraLor.Parameters.Parameter;
using Dac = PRIRORA.IOCard.Dac;

namespace PRIRORA.IOCard
{
    /// <summary>
    ///     Encapsulates DAC Channel Parameters.
    /// </summary>
    internal class DacChannel : CardIO<DacSettings>
    {
        #region Fields
        /// <summary>
        ///     Dictionary containing the DeviceParameters identified by their Dac.ParameterId enum value.
        /// </summary>
        private readonly Dictionary<Dac.ParameterId, DeviceParameter> deviceParameters;

        /// <summary>
        ///     Backing field for the NameInMemory Property.
        /// </summary>
        private NameStringInMemory nameInMemory;
        #endregion //Fields

        #region Constructors
        /// <summary>
        ///     Initialises a new instance of the <see cref="DacChannel" /> class for each of the DAC Channels.
        /// </summary>
        /// <param name="channelIndex">Zero-based index of the DAC channel.</param>
        /// <param name="deviceIO">DeviceIO object of the DAC channel.</param>
        /// <param name="name">Object that provides the memory locations for the name of the DAC channel.</param>
        /// <param name="parameters">The device parameters of the DAC channel, indexed by their ParameterId.</param>
        private DacChannel(int channelIndex, DeviceIO deviceIO, NameStringInMemory name,
                                   Dictionary<Dac.ParameterId, DeviceParameter> parameters) : base(channelIndex, deviceIO, parameters.Values.ToArray())
        {
            // The name and the parameters are stored before subscribing, because SubscribeToEvents
            // reads both NameInMemory and InputGainParameter.
            NameInMemory = name;
            // The dictionary is shared with the gain word that built it, so Gain and AchievedGain
            // here are the same objects that the gain word updates from memory.
            deviceParameters = parameters;

            //Events 
            SubscribeToEvents();
        }
        #endregion //Constructors

        #region Properties
        /// <summary>
        ///     Gets DAC Channel Name
        /// </summary>
        public NameStringInMemory NameInMemory
        {
            get { return nameInMemory; }

            private set { nameInMemory = value; }
        }

        /// <summary>
        ///     Gets the Gain Parameter.
        /// </summary>
        internal GainDeviceParameter InputGainParameter
        {
            // The "as" cast gives null rather than throwing if the Gain entry is not a
            // GainDeviceParameter, so callers would fail later with a null reference.
            get { return deviceParameters[Dac.ParameterId.Gain] as GainDeviceParameter; }
        }

        /// <summary>
        ///     Gets the Achieved Gain Parameter.
        /// </summary>
        internal GainDeviceParameter AchievedGainParameter
        {
            get { return deviceParameters[Dac.ParameterId.AchievedGain] as GainDeviceParameter; }
        }

        /// <summary>
        ///     Returns a DacSettings object that contains the current settings of the DAC
        /// </summary>
        public override DacSettings Settings
        {
            get
            {
                // A disposed channel reports no settings instead of reading a name object that
                // Dispose has set to null.
                if (Disposed) return null;

                // Only Name and Gain are reported; the achieved gain is not part of the settings.
                return new DacSettings
                {
                    Name = NameInMemory.Value,
                    Gain = InputGainParameter.FormattedValue
                };
            }
        }
        #endregion //Properties

        #region Methods
        /// <summary>
        ///     Sets the DAC Channel to mirror the supplied settings
        /// </summary>
        /// <param name="settings">A DacSettings object containing the DAC settings to be applied.</param>
        /// <returns>
        ///     Returns true if Successful and if any requested changes can be effected, Returns false if any requested
        ///     changes cannot be effected.
        /// </returns>
        public override bool ApplySettings(DacSettings settings)
        {
            // A disposed channel accepts nothing, since NameInMemory is null after Dispose.
            if (Disposed) return false;
            if (settings == null) return false;

            // Only the fields marked as set are applied, so a partial settings object leaves the
            // other field unchanged.
            if (settings.FieldIsSet(DacSettings.Fields.Name)) NameInMemory.RequestSet(settings.Name);
            if (settings.FieldIsSet(DacSettings.Fields.Gain)) InputGainParameter.RequestSet(settings.Gain);
            // True only means the requests were made; whether the name or the gain was actually
            // written is not checked here.
            return true;
        }

        /// <summary>
        ///     Release All unmanaged resources owned by this instance, and optionally any Managed resources. Disposes the
        ///     name and the device parameters.
        /// </summary>
        /// <param name="disposing">
        ///     True to release both managed and unmanaged resources; false to release only unmanaged
        ///     resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // The null check lets Dispose run more than once without failing on the name.
                    if (NameInMemory != null)
                    {
                        NameInMemory.Dispose();
                        NameInMemory = null;
                    }
                    // The device parameters are also disposed by the gain word that created them,
                    // so each may be disposed twice.
                    DisposableExtensions.DisposeAll(deviceParameters.Values);
                }
            }
            finally
            {
                // The base dispose runs in finally, so it still happens if disposing the name or
                // the parameters throws.
                base.Dispose(disposing);
            }
        }

        /// <summary>
        ///     Factory Method to create a DAC channel instance for each of the supplied DeviceIO objects.
        /// </summary>
        /// <param name="cardDriver">CardDriver object representing the DAC card.</param>
        /// <param name="deviceIOs">DeviceIO objects, one for each DAC channel.</param>
        /// <param name="names">
        ///     StringInMemory objects that will provide Memory locations for the name of each DAC
        ///     Channel.
        /// </param>
        /// <returns>An instance of the DAC channel class - one for each channel of the card supplied.</returns>
        public static DacChannel[] CreateChannels(CardDriver cardDriver, DeviceIO[] deviceIOs, NameStringInMemory[] names)
        {
            // Create new gain word object for each channel.
            var gainWords = deviceIOs.Select(
                (unusedDeviceIO, channelIndex) => new DacGainWord(cardDriver, (ushort) channelIndex)).ToArray();

            // Register the gain words with the card to receive asynchronous gain updates.
            cardDriver.QuoteProjectAndClearServer(gainWords);

            // Create new DAC object for each channel.
            return deviceIOs.Select(
                (deviceIO, channelIndex) => new DacChannel(channelIndex, deviceIO, names[channelIndex],
                    gainWords[channelIndex].DeviceParametersById)).ToArray();
        }

        /// <summary>
        ///     Registers an event handler with the event further along the call chain.
        /// </summary>
        private void SubscribeToEvents()
        {
            // These handlers are never detached here; they stay on the name and the gain parameter
            // until those objects are disposed.
            NameInMemory.ValueUpdated += OnNameUpdated;
            InputGainParameter.ValueUpdated += OnGainUpdated;
        }

        /// <summary>
        ///     Handles the ValueUpdated Event of the NameInMemory
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void OnNameUpdated(object sender, ParameterValueEventArgs<string> e)
        {
            // The settings object carries only the name, so listeners see only the field that
            // changed.
            SettingChanged(new DacSettings {Name = e.Value});
        }

        /// <summary>
        ///     Handles the ValueUpdated Event of the Gain parameter.
        /// </summary>
        private void OnGainUpdated(object sender, ParameterValueUpdatedEventArgs<double> e)
        {
            // Only the requested gain is reported; changes to the achieved gain raise no setting
            // change here.
            SettingChanged(new DacSettings {Gain = e.Value});
        }
        #endregion
    }
}
