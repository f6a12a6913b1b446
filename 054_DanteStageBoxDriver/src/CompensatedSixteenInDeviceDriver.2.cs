namespace PRIRORA.DanteStageBox.Driver
{
    using System.Diagnostics;

    using SolteRen;

    using PRIRORA.DanteStageBox.Annotations;
    using PRIRORA.DanteStageBox.Driver;
    using PRIRORA.DanteStageBox.Driver.Construction;
    using PRIRORA.DanteStageBox.Driver.Models;
    using PRIRORA.IODevice;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Device driver for a gain compensated 16 in only
    /// Dante stagebox.
    /// </summary>
    [StageBoxSpecification(16, 0, 0, 0)]
    [DeviceClassification("16 In Dante Stage Box (Compensated)", false)]
    [StageBoxDeviceContracts]
    internal sealed class CompensatedSixteenInDeviceDriver : ServerStreamDatabaseEditor
    {
        /// <summary>
        /// Number of analogue inputs associated with the device.
        /// </summary>
        public const ushort InputCount = 16;

        /// <summary>
        /// Logs errors and warnings events etc.
        /// </summary>
        private static readonly SeverityTraceSource log =
            new SeverityTraceSource("DanteStageBox.Driver.Models.CompensatedSixteenInDeviceDriver");

        /// <summary>
        /// Logs verbose diagnostics.
        /// </summary>
        private static readonly SeverityTraceSource infoLog =
            new SeverityTraceSource("DanteStageBox.Driver.Models.CompensatedSixteenInDeviceDriver(info)", SourceLevels.Information);

        /// <summary>
        /// Allocates and enables for the Dante device I/O channels, used by <see cref="CompensatedSixteenInDeviceDriver"/>
        /// </summary>
        /// <para>
        /// 16 in only device.
        /// </para>
        private static readonly DanteChannelRanges channelRanges = new DanteChannelRanges(
            new RangeSpecifier(16, 16),
            new RangeSpecifier(0, 0));
        
        /// <summary>
        /// Initialises a new instance of the <see cref="CompensatedSixteenInDeviceDriver"/> class.
        /// </summary>
        /// <para>
        /// See <see cref="ServerStreamDatabaseEditor"/> for details of base
        /// constraints..
        /// </para>
        private CompensatedSixteenInDeviceDriver(DeviceDriverConstructionArgs args)
            : base(args, channelRanges)
        {
            // The base constructor has already run with the arguments by this point, so this check
            // only reports null arguments in builds where assertions are active.
            PriroraAssert.Assert(args != null);

            // Called last, after the base has been given the channel ranges, so any initialisation
            // it does sees a fully constructed driver of this model.
            this.FinishInit();
        }

        /// <summary>
        /// Gets a trace source to for use by derivative classes.
        /// </summary>
        public override SeverityTraceSource Trace
        {
            get
            {
                // Returns the class-wide source, so every instance of this model logs under the
                // one name.
                return log;
            }
        }

        /// <summary>
        /// Gets a trace source to for use by derivative classes.
        /// </summary>
        public override SeverityTraceSource InfoTrace
        {
            get
            {
                // Kept apart from the error log, at Information level, so verbose output can be
                // enabled without raising the level of the main log.
                return infoLog;
            }
        }

        /// <summary>
        /// Factory class to create <see cref="DeviceDriverBase"/> for a gain compensated 16 in only
        /// Dante stagebox.
        /// </summary>
        internal sealed class Factory : IconSiteDatabaseEditor<CompensatedSixteenInDeviceDriver>
        {
            /// <summary>
            /// Initialises a new instance of the <see cref="Factory"/> class.
            /// </summary>
            internal Factory(CompensatedSixteenInClassification classification)
                : base(classification)
            {
            }

            /// <summary>
            /// Abstract method provided for derived classes to create their version
            /// of a device driver.
            /// </summary>
            /// <param name="args">
            /// A <see cref="DeviceDriverConstructionArgs"/> that is immutable and and deeply validated
            /// according to it's attributes.
            /// </param>
            /// <returns>
            /// A <see cref="DeviceDriverBase"/> subtype.
            /// </returns>
            protected override DeviceDriverBase ExtractControl(DeviceDriverConstructionArgs args)
            {
                // The constructor is private, so this factory is the only way to create this
                // driver; the arguments come already validated by the base factory.
                return new CompensatedSixteenInDeviceDriver(args);
            }

            /// <summary>
            /// Converts a vendor <see cref="DeviceId"/> to the driver device id of this device
            /// class.
            /// </summary>
            /// <remarks>
            /// This method is used when a device is first discovered.
            /// </remarks>
            /// <param name="danteDeviceId">
            /// A vendor <see cref="DeviceId"/>
            /// </param>
            /// <returns>
            /// The driver device id.
            /// </returns>
            public override string ConvertDanteDeviceIdToDriverDeviceId(DeviceId danteDeviceId)
            {
                // Only this model's factory overrides the conversion, which decides the driver
                // device id when a device of this class is first discovered.
                return SearchPackageAndExtractControl(danteDeviceId);
            }
        }
    }
}
