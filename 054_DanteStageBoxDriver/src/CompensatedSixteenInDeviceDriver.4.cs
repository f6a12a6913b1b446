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
    /// <para>This is the device driver for all 16 In Dante Stage Box devices with compensated/calibrated analogue inputs.</para>
    /// </summary>
    [StageBoxSpecification(16, 0, 0, 0)]
    [StageBoxDeviceContractsAttribute]
    [DeviceClassification("16 In Dante Stage Box (Compensated)", false)]
    internal sealed class CompensatedSixteenInDeviceDriver : ControlLoader
    {
        /// <summary>
        /// This is the number of compensated analogue input channels on these devices
        /// </summary>
        public const ushort NumberOfAnalogueInputs = 16;

        /// <summary>
        /// The trace source used to create trace logs common to all of our device drivers.
        /// </summary>
        private static readonly SeverityTraceSource DriverTrace = new SeverityTraceSource("DanteStageBox.Driver.Models.CompensatedSixteenInDeviceDriver");

        /// <summary>
        /// The trace source used to create only informational trace logs (I.E. the default)
        /// </summary>
        private static readonly SeverityTraceSource InformationTrace = new SeverityTraceSource("DanteStageBox.Driver.Models.CompensatedSixteenInDeviceDriver(info)", SourceLevels.Information);

        /// <summary>
        /// The format in which channel ranges and device names are specified
        /// </summary>
        private static readonly DanteChannelRanges DanteChannelRanges = new DanteChannelRanges(new RangeSpecifier(NumberOfAnalogueInputs, 16), new RangeSpecifier(0, 0));

        /// <summary>
        /// Initialises a new instance of the <see cref="CompensatedSixteenInDeviceDriver" /> class. 
        /// </summary>
        /// <param name="danteDevice">
        /// The dante device.
        /// </param>
        private CompensatedSixteenInDeviceDriver(DeviceDriverConstructionArgs danteDevice)
            : base(danteDevice, DanteChannelRanges)
        {
            // Asserts the construction args are non-null; the base constructor has already run
            // with them by this point.
            PriroraAssert.Assert(danteDevice != null);

            // FinishInit runs last, after the base constructor has applied the channel ranges, so
            // the driver is fully set up before it completes.
            this.FinishInit();
        }

        /// <summary>
        /// Provides the trace source for common trace logs
        /// </summary>
        public override SeverityTraceSource Trace
        {
            get
            {
                // A static source shared by every instance of this model, so all 16 In compensated
                // devices log under one name.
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
        /// The imported device driver factory for 16 In Compensated devices
        /// </summary>
        [Export(typeof(DeviceDriverFactory))]
        internal sealed class CompensatedSixteenInDeviceDriverFactory : ToolboxTable<CompensatedSixteenInDeviceDriver>
        {
            /// <summary>
            /// Initialises a new instance of the <see cref="CompensatedSixteenInDeviceDriverFactory" /> class. 
            /// </summary>
            /// <param name="deviceInfo">
            /// The device info.
            /// </param>
            [ImportingConstructor]
            private CompensatedSixteenInDeviceDriverFactory(CompensatedSixteenInClassification deviceInfo)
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
                // factory exported through MEF is the sole creator.
                return new CompensatedSixteenInDeviceDriver(constructionArgs);
            }

            /// <summary>
            /// Converts the dante device ID to driver device ID.
            /// </summary>
            /// <param name="danteDeviceId">
            /// The dante device ID.
            /// </param>
            /// <returns>
            /// The System.String.
            /// </returns>
            public override string ConvertDanteDeviceIdToDriverDeviceId(SolteRen.DeviceId danteDeviceId)
            {
                // Compensated models map the Dante device ID through EditPathAndJoinDirectory; the
                // other two models do not override this mapping.
                return EditPathAndJoinDirectory(danteDeviceId);
            }
        }
    }
}
