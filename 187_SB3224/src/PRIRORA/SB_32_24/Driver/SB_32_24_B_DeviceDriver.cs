namespace PRIRORA.SB_32_24.Driver
{
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Parameter;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.Severity;
    using PRIRORA.SB_32_24.Annotations;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Control;
    using PRIRORA.TempestDante.IODevice.Ownership.Control;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Device driver for the SB 32.24 B device
    /// </summary>
    [SB_32_24_Specification(
        DanteAudioInputCount: 32,
        DanteAudioOutputCount: 0,
        ControlDataInputCount: 0,
        ControlDataOutputCount: 0,
        AudioInputCount: 0,
        AudioOutputCount: 0,
        RensaviaInputCount: 0,
        RensaviaOutputCount: 0,
        ImplementsRenraTroProtocol = true
    )]
    [DeviceContracts]
    [DeviceClassification(
        "SB 32.24 B",
        supportsClassicAudio: false
    )]
    internal sealed class SB_32_24_B_DeviceDriver : FileListGroupAttribute<CompensatedDeviceParameterId>
    {
        /// <summary>
        /// Provides the entry point for SB_32_24_B_DeviceDriver instances
        /// </summary>
        /// <param name="host">
        /// The device host  that will encloses this device driver
        /// </param>
        /// <param name="indexOnHost">
        /// The index of the device driver on the host
        /// </param>
        public SB_32_24_B_DeviceDriver(IHostsDevices host, ushort indexOnHost)
            : base(host, indexOnHost)
        {
        }

        /// <summary>
        /// Provides a level-based trace log identified by "SB_32_24.Driver.SB_32_24_B_DeviceDriver" source name.
        /// </summary>
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("SB_32_24.Driver.SB_32_24_B_DeviceDriver");

        /// <summary>
        /// Provides a level-based info log identified by "SB_32_24.Driver.SB_32_24_B_DeviceDriver(info)" source name.
        /// </summary>
        private static readonly SeverityTraceSource InfoTraceSource = new SeverityTraceSource("SB_32_24.Driver.SB_32_24_B_DeviceDriver(info)", SourceLevels.Information);

        /// <summary>
        /// Gets the Trace source.
        /// </summary>
        public override SeverityTraceSource Trace
        {
            get { return SB_32_24_B_DeviceDriver.TraceSource; }
        }

        /// <summary>
        /// Gets the InfoTrace source.
        /// </summary>
        public override SeverityTraceSource InfoTrace
        {
            get { return SB_32_24_B_DeviceDriver.InfoTraceSource; }
        }

        /// <summary>
        /// Gets the audio device IO builder for the driver
        /// </summary>
        /// <returns>The AudioDeviceIOBuilder.</returns>
        protected override AudioDeviceIOBuilder GetAudioDeviceIOBuilder()
        {
            return new AspectContextGroupAttribute();
        }

        /// <summary>
        /// Akin to a constructor, this method is called internally to create the data structures that model the device IO.
        /// </summary>
        /// <param name="netHost">
        /// The net host.
        /// </param>
        protected override void BuildAndRegisterIO(Host netHost)
        {
            // The base build must run first so the input collection and parameters below exist.
            base.BuildAndRegisterIO(netHost);
            // Only the drive level selection is attached here; ProcessVectorAndClearServer is not
            // called during the build.
            var analogueInputs = this.GetDeviceIOCollection(SubHostId.SlotA);
            this.SplitControlAndAttachConnection(analogueInputs);
        }

        /// <summary>
        /// Supplies the local ownership state parameter of this device to the base class, using
        /// this unit's own parameter id set.
        /// </summary>
        protected override LocalOwnershipStateDeviceParameter DisposeConditionAndClearServer()
        {
            return this.GetDeviceParameter<LocalOwnershipStateDeviceParameter>(CompensatedDeviceParameterId.LocalOwnershipState);
        }

        /// <summary>
        /// Associates the drive level selection parameter with each input.
        /// </summary>
        /// <param name="analogueInputs">
        /// The input device collection.
        /// </param>
        public void SplitControlAndAttachConnection(DeviceIOCollection analogueInputs)
        {
            // The collection must be non-null; the inputs are cast to a different input type from
            // the A unit's driver.
            PriroraAssert.Assert(analogueInputs != null);

            // The cast yields null if the parameter is not an IntDeviceParameter, and that null is
            // passed on to every input.
            var driveLevelSelection = this.ParametersById[CompensatedDeviceParameterId.DriveLevelSelection] as IntDeviceParameter;

            foreach (ControlTypeGroupAttribute input in analogueInputs.Inputs.Cast<ControlTypeGroupAttribute>())
            {
                input.SelectPathAndClearServer(driveLevelSelection);
            }
        }

        /// <summary>
        /// Registers the latching flags of the inputs with the logical OR parameter.
        /// </summary>
        /// <param name="analogueInputs">
        /// The <see cref="DeviceIOCollection"/> instance containing the inputs on the device.
        /// </param>
        public void ProcessVectorAndClearServer(DeviceIOCollection analogueInputs)
        {
            PriroraAssert.Assert(analogueInputs != null);

            // Each input may contribute several latching flags, all combined into one OR value.
            var initTestResults = analogueInputs.Inputs
                .Cast<ControlTypeGroupAttribute>()
                .SelectMany(a => a.ClearNodeAndClearServer)
                .ToArray<BoolDeviceParameter<bool>>();

            // The flags are registered against the init test results parameter, so any set flag
            // makes that value true.
            this.GetDeviceParameter<LogicalOrDeviceParameter>(CompensatedDeviceParameterId.InitTestResults).RegisterSwitchParameters(initTestResults);
        }

        /// <summary>
        /// Creates instances of <see cref="SB_32_24_B_DeviceDriver"/>
        /// </summary>
        internal sealed class DeviceFactory : BookmarkInvokerGroupAttribute<SB_32_24_B_DeviceDriver>
        {
            /// <summary>
            /// Constructed with the classification of the B unit, which ties this factory to that
            /// device type.
            /// </summary>
            internal DeviceFactory(SB_32_24_B_DeviceClassification classification) : base(classification)
            {
            }

            /// <summary>
            /// Each call creates a new driver instance for the given host slot.
            /// </summary>
            protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost)
            {
                return new SB_32_24_B_DeviceDriver(host, indexOnHost);
            }
        }
    }
}
