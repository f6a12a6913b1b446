namespace PRIRORA.DanteStageBox.Driver
{
    using System;

    using PRIRORA.WelveZo.Ownership;
    using PRIRORA.DanteStageBox.Driver;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Control;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// The base class for transmitted audio input channels.
    /// </summary>
    internal abstract partial class TemplateProviderDatabaseEditor<TParameterId> : AudioInputChannel<TParameterId>, ITransmittedChannel where TParameterId : struct
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TemplateProviderDatabaseEditor{TParameterId}"/> class.
        /// </summary>
        /// <param name="slot">
        /// The slot.
        /// </param>
        /// <param name="channelNumber">
        /// The channel number.
        /// </param>
        protected TemplateProviderDatabaseEditor(Slot slot, int channelNumber)
            : this(slot, channelNumber, false)
        {
        }

        /// <summary>
        /// The ownership.
        /// </summary>
        public sealed override DomainId? OwnershipDomainId => DomainId.AudioDomain;
    }

    /// <summary>
    /// The base class for analogue gain conditioning providers without an operating level.
    /// </summary>
    internal abstract class NetworkSettingsDatabaseEditor : IProvidesAnalogueGainConditioning
    {
        /// <summary>
        /// Gets the auto pad enable.
        /// </summary>
        public abstract SwitchDeviceParameter AutoPadEnable { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkSettingsDatabaseEditor"/> class.
        /// </summary>
        protected NetworkSettingsDatabaseEditor()
        {
        }

        /// <summary>
        /// The operating level parameter.
        /// </summary>
        IntDeviceParameter IProvidesAnalogueGainConditioning.OperatingLevel => throw new NotSupportedException();
    }
}
