namespace PRIRORA.DanteStageBox.Driver
{
    using System.ComponentModel.Composition;
    using System.Diagnostics;

    using PRIRORA.DanteStageBox.Annotations;
    using PRIRORA.DanteStageBox.Driver;
    using PRIRORA.DanteStageBox.Driver.Construction;
    using PRIRORA.DanteStageBox.Driver.Models;
    using PRIRORA.IODevice;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// <para>This is the device driver for all 8 I/O Dante Stage Box devices.</para>
    /// </summary>
    [StageBoxSpecification(8, 8, 4, 4)]
    [StageBoxDeviceContractsAttribute]
    [DeviceClassification("8 I/O Dante Stage Box", false)]
    internal sealed class UncompensatedEightInOutDeviceDriver : NodeStream
    {
        /// <summary>
        /// This is the number of analogue input channels on these devices
        /// </summary>
        public const ushort NumberOfAnalogueInputs = 8;

        /// <summary>
        /// This is the number of analogue output channels on these devices
        /// </summary>
        public const ushort NumberOfAnalogueOutputs = 8;

        /// <summary>
        /// The trace source used to create trace logs common to all of our device drivers.
        /// </summary>
        private static readonly SeverityTraceSource DriverTrace = new SeverityTraceSource("DanteStageBox.Driver.Models.UncompensatedEightInOutDeviceDriver");

        /// <summary>
        /// The trace source used to create only informational trace logs (I.E. the default)
        /// </summary>
        private static readonly SeverityTraceSource InformationTrace = new SeverityTraceSource("DanteStageBox.Driver.Models.UncompensatedEightInOutDeviceDriver(info)", SourceLevels.Information);

        /// <summary>
        /// The format in which channel ranges and device names are specified
        /// </summary>
        private static readonly DanteChannelRanges DanteChannelRanges = new DanteChannelRanges(new RangeSpecifier(NumberOfAnalogueInputs, 0), new RangeSpecifier(NumberOfAnalogueOutputs, 0));

        /// <summary>
        /// Initialises a new instance of the <see cref="UncompensatedEightInOutDeviceDriver" /> class. 
        /// </summary>
        /// <param name="danteDevice">
        /// The dante device.
        /// </param>
        private UncompensatedEightInOutDeviceDriver(DeviceDriverConstructionArgs danteDevice)
            : base(danteDevice, DanteChannelRanges)
        {
            // Asserts the construction args are non-null; the base constructor has already run
            // with them by this point.
            PriroraAssert.Assert(danteDevice != null);

            // FinishInit runs last, after the base constructor has applied the 8 input and 8
            // output channel ranges.
            this.FinishInit();
        }

        /// <summary>
        /// Provides the trace source for common trace logs
        /// </summary>
        public override SeverityTraceSource Trace
        {
            get
            {
                // A static source shared by every instance of this model, so all 8 I/O devices log
                // under one name.
                return DriverTrace;
            }
        }

        /// <summary>
        /// Provides the trace source for info only trace logs
        /// </summary>
        public override SeverityTraceSource InfoTrace
        {
            get
            {
                // Created with SourceLevels.Information, so this source passes informational
                // messages and above.
                return InformationTrace;
            }
        }

        /// <summary>
        /// The imported device driver factory for 8 In/Out devices
        /// </summary>
        [Export(typeof(DeviceDriverFactory))]
        internal sealed class UncompensatedEightInOutDeviceDriverFactory : ToolboxTable<UncompensatedEightInOutDeviceDriver>
        {
            /// <summary>
            /// Initialises a new instance of the <see cref="UncompensatedEightInOutDeviceDriverFactory" /> class. 
            /// </summary>
            /// <param name="deviceInfo">
            /// The device info.
            /// </param>
            [ImportingConstructor]
            public UncompensatedEightInOutDeviceDriverFactory(UncompensatedEightInOutClassification deviceInfo)
                : base(deviceInfo)
            {
            }

            /// <summary>
            /// Creates the device driver.
            /// </summary>
            /// <param name="constructionArgs">
            /// The construction args.
            /// </param>
            /// <returns>
            /// The <see cref="DeviceDriverBase"/>.
            /// </returns>
            protected override DeviceDriverBase LoadEditor(DeviceDriverConstructionArgs constructionArgs)
            {
                // The only way an instance is made, since the driver constructor is private; the
                // MEF-exported factory is the sole creator.
                return new UncompensatedEightInOutDeviceDriver(constructionArgs);
            }
        }
    }
}
