namespace SB_32_24.Driver
{
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.WelveZo;
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Parameter;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.Severity;
    using PRIRORA.SB_32_24;
    using PRIRORA.SB_32_24.Annotations;
    using PRIRORA.SB_32_24.Driver;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Control;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Ownership.Control;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// SB_32_24_B Device Driver.
    /// </summary>
    [DeviceContracts]
    [SB_32_24_Specification(32, 0, 0, 0, 0, 0, 0, 0, ImplementsRenraTroProtocol = true)]
    [DeviceClassification("SB 32.24 B", false)]
    internal sealed class ActivatorDictionaryMemoryResolver : ControlOptionsMemoryResolver<CompensatedDeviceParameterId>
    {
        /// <summary>
        /// Trace source.
        /// </summary>
        private static readonly SeverityTraceSource DriverTrace = new SeverityTraceSource("SB_32_24.Driver.SB_32_24_B_DeviceDriver");

        /// <summary>
        /// Trace source for information.
        /// </summary>
        private static readonly SeverityTraceSource Info = new SeverityTraceSource("SB_32_24.Driver.SB_32_24_B_DeviceDriver(info)", SourceLevels.Information);

        /// <summary>
        /// Initializes a new instance of the <see cref="ActivatorDictionaryMemoryResolver" /> class. 
        /// </summary>
        /// <param name="host">The host.</param>
        /// <param name="indexOnHost">The device index on the host.</param>
        /// <param name="deviceResources">The resources</param>
        public ActivatorDictionaryMemoryResolver(IHostsDevices host, ushort indexOnHost, ResourceImporter deviceResources)
            : base(host, indexOnHost, deviceResources)
        {
        }

        /// <summary>
        /// Gets the <c>trace</c> object.
        /// </summary>
        public override SeverityTraceSource Trace
        {
            get { return DriverTrace; }
        }

        /// <summary>
        /// Gets the <c>info</c> object.
        /// </summary>
        public override SeverityTraceSource InfoTrace
        {
            get { return Info; }
        }

        /// <summary>
        /// Gets the audio device builder
        /// </summary>
        /// <returns>SB_32_24_AudioDeviceIOBuilder</returns>
        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            return new NodeFactoryMemoryResolver(this.Resources);
        }

        /// <summary>
        /// Builds and registers IO for the device.
        /// </summary>
        /// <param name="netHost">The network host.</param>
        protected override void BuildAndRegisterIO(Host netHost)
        {
            // The base call builds the analogue IO that the next line reads.
            base.BuildAndRegisterIO(netHost);

            var analogueDeviceIO = this.GetDeviceIOCollection(SubHostId.AnalogueInputGainControlAndStatus);
            // This model links only compensation gain; no delay overload, gain-compensation
            // switches or channel count comparison are wired here.
            this.RegisterCompensationGainParameters(analogueDeviceIO);
        }

        /// <inheritdoc/>
        protected override LocalOwnershipStateDeviceParameter BatchBuildBitmapAndJoinDirectory()
        {
            return this.GetDeviceParameter<LocalOwnershipStateDeviceParameter>(CompensatedDeviceParameterId.MeteringEnable);
        }

        /// <summary>
        /// Registers compensation gain parameters for handling analogue input mode change.
        /// </summary>
        /// <param name="analogueDeviceIO">Analogue Device IO</param>
        public void RegisterCompensationGainParameters(DeviceIOCollection analogueDeviceIO)
        {
            // A missing entry or failed cast gives null here, and every input is then given null.
            var allChannels = this.ParametersById[CompensatedDeviceParameterId.CompensationGainAll] as IntDeviceParameter;

            foreach (var input in analogueDeviceIO.Inputs.Cast<CommandConverterMemoryResolver>())
            {
                input.OrderAssemblyAndJoinDirectory(allChannels);
            }
        }

        /// <summary>
        /// Registers compensation delay parameters for calculation.
        /// </summary>
        /// <param name="analogueDeviceIO">Analogue Device IO</param>
        public void RegisterCompensationDelayParameters(DeviceIOCollection analogueDeviceIO)
        {
            // Only input flags are collected, since this model has no analogue outputs to include.
            var analogueChannelSwitchParams = analogueDeviceIO.Inputs
                .Cast<CommandConverterMemoryResolver>()
                .SelectMany(input => input.GenerateResourceAndJoinDirectory)
                .ToArray<BoolDeviceParameter<bool>>();

            // This method is not called from BuildAndRegisterIO, so DelayOverload is linked only
            // if other code calls it.
            this.GetDeviceParameter<LogicalOrDeviceParameter>(CompensatedDeviceParameterId.DelayOverload).RegisterSwitchParameters(analogueChannelSwitchParams);
        }

        /// <summary>
        /// A Factory which produces 32.24 devices
        /// </summary>
        [Export(typeof(DeviceDriverFactory))]
        internal sealed class StreamTypeMemoryResolver : QueueTableMemoryResolver<ActivatorDictionaryMemoryResolver>
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="StreamTypeMemoryResolver"/> class.
            /// </summary>
            /// <param name="metadata">The metadata.</param>
            [ImportingConstructor]
            private StreamTypeMemoryResolver(SB_32_24_B_DeviceClassification metadata)
                : base(metadata)
            {
            }

            /// <summary>
            /// Creates device based on the metadata
            /// </summary>
            /// <param name="host">The host.</param>
            /// <param name="indexOnHost">The device index on the host.</param>
            /// <returns>SB_32_24.Driver.SB_32_24_B_DeviceDriver</returns>
            protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
            {
                // The factory is exported through MEF and builds the B model driver for each
                // device index on the host.
                return new ActivatorDictionaryMemoryResolver(host, indexOnHost, urlInstance);
            }
        }
    }
}
