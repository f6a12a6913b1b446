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
    /// Device driver for an 8 in/out/control
    /// Dante stagebox.
    /// </summary>
    [DeviceClassification("8 I/O Dante Stage Box", false)]
    [StageBoxDeviceContracts]
    [StageBoxSpecification(8, 8, 4, 4)]
    internal sealed class UncompensatedEightInOutDeviceDriver : NodeSiteDatabaseEditor
    {
        /// <summary>
        /// Number of analogue inputs associated with the device.
        /// </summary>
        public const ushort InputCount = 8;

        /// <summary>
        /// Number of analogue output associated with the device.
        /// </summary>
        public const ushort OutputCount = 8;

        /// <summary>
        /// Logs errors and warnings events etc.
        /// </summary>
        private static readonly SeverityTraceSource log =
            new SeverityTraceSource("DanteStageBox.Driver.Models.UncompensatedEightInOutDeviceDriver");

        /// <summary>
        /// Logs verbose diagnostics.
        /// </summary>
        private static readonly SeverityTraceSource infoLog =
            new SeverityTraceSource("DanteStageBox.Driver.Models.UncompensatedEightInOutDeviceDriver(info)", SourceLevels.Information);

        /// <summary>
        /// Allocates and enables for the Dante device I/O channels, used by <see cref="UncompensatedEightInOutDeviceDriver"/>.
        /// </summary>
        /// <para>
        /// 8 in 8 out 4 (from 8) control device.
        /// </para>
        private static readonly DanteChannelRanges channelRanges = new DanteChannelRanges(
            new RangeSpecifier(8, 0), new RangeSpecifier(8, 0));

        /// <summary>
        /// Initialises a new instance of the <see cref="UncompensatedEightInOutDeviceDriver"/> class.
        /// </summary>
        /// <para>
        /// See <see cref="NodeSiteDatabaseEditor"/> for details of base constraints..
        /// </para>
        private UncompensatedEightInOutDeviceDriver(DeviceDriverConstructionArgs args)
            : base(args, channelRanges)
        {
            // The base constructor has already used the arguments, so this assertion only flags
            // null arguments after the fact, in builds where assertions run.
            PriroraAssert.Assert(args != null);

            // Runs after the base has received the 8 in and 8 out channel ranges, so
            // initialisation works on the full channel set.
            this.FinishInit();
        }

        /// <summary>
        /// Gets a trace source to for use by derivative classes.
        /// </summary>
        public override SeverityTraceSource Trace
        {
            get
            {
                // A static source shared by all instances, so every box of this model logs under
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
                // The Information-level source keeps verbose output separate from errors and
                // warnings.
                return infoLog;
            }
        }

        /// <summary>
        /// Factory class to create <see cref="DeviceDriverBase"/> for a 8 in/out/control
        /// Dante stagebox.
        /// </summary>
        internal sealed class Factory 
            : IconSiteDatabaseEditor<UncompensatedEightInOutDeviceDriver>
        {
            /// <summary>
            /// Initialises a new instance of the <see cref="Factory"/> class.
            /// </summary>
            public Factory(UncompensatedEightInOutClassification classification)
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
                // The constructor is private, so all instances of this driver come through the
                // factory.
                return new UncompensatedEightInOutDeviceDriver(args);
            }
        }
    }
}
