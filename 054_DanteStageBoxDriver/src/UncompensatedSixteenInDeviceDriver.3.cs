namespace PRIRORA.DanteStageBox.Driver
{
    using System.Diagnostics;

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
    /// Device driver for a 16 in only
    /// Dante stagebox.
    /// </summary>
    [DeviceClassification("16 In Dante Stage Box", false)]
    [StageBoxDeviceContracts]
    [StageBoxSpecification(16, 0, 4, 4)]
    internal sealed class UncompensatedSixteenInDeviceDriver : NodeSiteDatabaseEditor
    {
        /// <summary>
        /// Number of analogue inputs associated with the device.
        /// </summary>
        public const ushort InputCount = 16;

        /// <summary>
        /// Logs errors and warnings events etc.
        /// </summary>
        private static readonly SeverityTraceSource log =
            new SeverityTraceSource("DanteStageBox.Driver.Models.UncompensatedSixteenInDeviceDriver");

        /// <summary>
        /// Logs verbose diagnostics.
        /// </summary>
        private static readonly SeverityTraceSource infoLog =
            new SeverityTraceSource("DanteStageBox.Driver.Models.UncompensatedSixteenInDeviceDriver(info)", SourceLevels.Information);

        /// <summary>
        /// Allocates and enables for the Dante device I/O channels, used by <see cref="UncompensatedSixteenInDeviceDriver"/>.
        /// </summary>
        private static readonly DanteChannelRanges channelRanges = new DanteChannelRanges(
            new RangeSpecifier(16, 0),
            new RangeSpecifier(0, 0));

        /// <summary>
        /// Initialises a new instance of the <see cref="UncompensatedSixteenInDeviceDriver"/> class.
        /// </summary>
        /// <para>
        /// See <see cref="NodeSiteDatabaseEditor"/> for details of base constraints..
        /// </para>
        private UncompensatedSixteenInDeviceDriver(DeviceDriverConstructionArgs args)
            : base(args, channelRanges)
        {
            // The base constructor has already consumed the arguments, so this only reports null
            // arguments in builds where assertions are active.
            PriroraAssert.Assert(args != null);

            // Called after the base has been given the 16 in, 0 out ranges, so initialisation sees
            // every input channel.
            this.FinishInit();
        }

        /// <summary>
        /// Gets a trace source to for use by derivative classes.
        /// </summary>
        public override SeverityTraceSource Trace
        {
            get
            {
                // Every instance logs through this one static source.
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
                // Verbose diagnostics go to their own Information-level source, apart from errors
                // and warnings.
                return infoLog;
            }
        }

        /// <summary>
        /// Factory class to create <see cref="DeviceDriverBase"/> for a 16 in only
        /// Dante stagebox.
        /// </summary>
        internal sealed class Factory
            : IconSiteDatabaseEditor<UncompensatedSixteenInDeviceDriver>
        {
            /// <summary>
            /// Initialises a new instance of the <see cref="Factory"/> class.
            /// </summary>
            internal Factory(UncompensatedSixteenInClassification classification)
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
                // This is the only construction path, because the driver's constructor is private.
                return new UncompensatedSixteenInDeviceDriver(args);
            }
        }
    }
}
