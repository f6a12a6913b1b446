namespace PRIRORA.DanteStageBox.Driver
{
    using System.Linq;

    using SolteRen;

    using PRIRORA.DanteStageBox;
    using PRIRORA.DanteStageBox.Driver;
    using PRIRORA.DanteStageBox.Driver.Construction;
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Parameter;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.TempestDante;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Control;
    using PRIRORA.TempestDante.IODevice.Construction;

    /// <summary>
    /// The base class for compensated device drivers.
    /// </summary>
    internal abstract class ServerStreamDatabaseEditor : PathLayoutDatabaseEditor<CompensatedDeviceParameterId>, IProvidesAnalogueGainConditioning
    {
        /// <summary>
        /// The device id suffix.
        /// </summary>
        internal const string line = ".Comp";

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerStreamDatabaseEditor"/> class. 
        /// Creates the compensated driver for the specified device.
        /// </summary>
        /// <param name="args">
        /// Parent host where this device belongs.
        /// </param>
        /// <param name="danteChannelRanges">
        /// Range of Dante TX and RX channels consumed by this device.
        /// </param>
        protected ServerStreamDatabaseEditor(DeviceDriverConstructionArgs args, DanteChannelRanges danteChannelRanges)
            : base(args, danteChannelRanges)
        {
        }

        /// <summary>
        /// Build target id.
        /// </summary>
        /// <param name="danteDeviceId">
        /// A Dante device identifier.
        /// </param>
        /// <returns>
        /// A new target id.
        /// </returns>
        internal static string SearchPackageAndExtractControl(DeviceId danteDeviceId)
        {
            // Appending the suffix keeps the compensated driver's id distinct from the plain id
            // converted from the same Dante device id.
            return ConvertDanteDeviceIdToDriverId(danteDeviceId) + line;
        }

        /// <summary>
        /// Build the device id.
        /// </summary>
        /// <param name="danteDeviceId">
        /// A Dante device identifier.
        /// </param>
        /// <returns>
        /// A string containing the device id.
        /// </returns>
        protected override string BuildDeviceId(DeviceId danteDeviceId)
        {
            // Both the static builder and this override go through one method, so ids built before
            // and after construction always match.
            return SearchPackageAndExtractControl(danteDeviceId);
        }

        /// <summary>
        /// Gets the operating level device parameter.
        /// </summary>
        public IntDeviceParameter OperatingLevel => this.GetDeviceParameter<IntDeviceParameter>(CompensatedDeviceParameterId.OperatingLevel);

        /// <summary>
        /// Gets the auto pad device parameter.
        /// </summary>
        public SwitchDeviceParameter AutoPadEnable => this.GetDeviceParameter<SwitchDeviceParameter>(CompensatedDeviceParameterId.AutoPadEnable);

        /// <summary>
        /// Register Dante device IO and additional device parameters.
        /// </summary>
        /// <param name="netHost">
        /// The parent host containing this device.
        /// </param>
        protected override void BuildAndRegisterIO(Host netHost)
        {
            // The base registers the IO first; the compensated input collection read next must
            // already exist.
            base.BuildAndRegisterIO(netHost);
            var inputs = this.GetDeviceIOCollection(SubHostId.CompensatedAudioInputChannels);
            // The cast requires every compensated input to implement ResourceEditorDatabaseEditor,
            // otherwise enumeration throws InvalidCastException.
            inputs.Inputs.Cast<ResourceEditorDatabaseEditor>().RegisterTreeNode(this);

            // The logical OR parameter is fed the switches of the inputs just registered, so this
            // must run after the collection above is filled.
            this.IncreaseConnectionAndExtractControl(inputs);
        }

        /// <summary>
        /// Register agc switch parameters with or parameter.
        /// </summary>
        /// <param name="deviceIO">
        /// The device io.
        /// </param>
        public void IncreaseConnectionAndExtractControl(DeviceIOCollection deviceIO)
        {
            // ToArray fixes the switch set at this moment, so channels added to the collection
            // later are not included in the OR.
            var autoGainAlgorithmEnableParameters = deviceIO.Inputs.Cast<DatabaseDesignerDatabaseEditor>()
                .SelectMany(channel => channel.ProcessGroupAndExtractControl).ToArray();
            this.GetDeviceParameter<LogicalOrDeviceParameter>(CompensatedDeviceParameterId.AutoGainAlgorithmEnable)
                .RegisterSwitchParameters(autoGainAlgorithmEnableParameters);
        }

        /// <summary>
        /// Gets the AudioDeviceIOBuilder that is used by BuildAndRegisterIO.
        /// </summary>
        /// <returns>
        /// The AudioDeviceIOBuilder instance.
        /// </returns>
        /// <remarks>
        /// This method can be overridden in derived classes to ensure that
        /// AudioDeviceIOBuilderDecorator instances can get access to the base class's
        /// AudioDeviceIOBuilder.
        /// </remarks>
        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            // The builder is given the channel ranges held by the base class, which are stored in
            // its constructor before this runs.
            return new PageServiceDatabaseEditor(this.DanteChannelRanges);
        }
    }
}
