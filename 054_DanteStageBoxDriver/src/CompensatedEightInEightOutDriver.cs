/*
 * Declares the driver for the compensated eight-input stage box, whose attributes carry its
 * contracts, specification and product classification. The constructor passes static channel
 * ranges to the base class and then calls FinishInit. The nested Factory is the only code that can
 * reach the private constructor, and it also converts Dante device ids through the shared
 * StageBoxDeviceDriver helper.
 */
using PRIRORA.DanteStageBox.Annotations;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.DanteStageBox.Driver.Models;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    [StageBoxDeviceContracts]
    [StageBoxSpecification(8, 0, 0, 0)]
    [DeviceClassification(productName: "8 I/O Dante Stage Box (Compensated)", isSlave: false)]
    internal sealed class CompensatedEightInEightOutDriver : StageBoxDeviceDriver
    {
        public const ushort STAGE_BOX_ID = 8;

        /// <summary>
        ///     Initializes a new instance of the <see cref="CompensatedEightInEightOutDriver" /> class.
        /// </summary>
        /// <param name="args">
        ///     The arguments required to construct the device driver.
        /// </param>
        private CompensatedEightInEightOutDriver(DeviceDriverConstructionArgs args)
            : base(args, CHANNEL_SPECIFIERS)
        {
            PriroraAssert.Assert(args != null);
            // Runs only after the base constructor has received CHANNEL_SPECIFIERS.
            FinishInit();
        }

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("DanteStageBox.Driver.Models.CompensatedEightInOutDeviceDriver");

        private static readonly SeverityTraceSource infoTraceSource =
            new SeverityTraceSource("DanteStageBox.Driver.Models.CompensatedEightInOutDeviceDriver(info)", System.Diagnostics.SourceLevels.Information);

        /// <summary>
        /// Static, so it is initialized before any instance exists and can be read in the
        /// constructor's base call. The two specifiers are (8, 8) and (0, 0).
        /// </summary>
        private static readonly DanteChannelRanges CHANNEL_SPECIFIERS =
            new DanteChannelRanges(
                new RangeSpecifier(8, 8),
                new RangeSpecifier(0, 0));

        /// <inheritdoc cref="DeviceDriverBase" />
        public override SeverityTraceSource Trace
        {
            get { return traceSource; }
        }

        /// <inheritdoc cref="DeviceDriverBase" />
        public override SeverityTraceSource InfoTrace
        {
            get { return infoTraceSource; }
        }

        /// <summary>
        /// Builds instances of the <see cref="CompensatedEightInEightOutDriver" /> class.
        /// </summary>
        internal sealed class Factory : StageBoxDeviceDriverFactory<CompensatedEightInEightOutDriver>
        {
            internal Factory(CompensatedEightInOutClassification classification)
                : base(classification)
            {
            }

            /// <summary>
            /// Nested classes can call private constructors, so this override is the creation path
            /// for instances.
            /// </summary>
            protected override DeviceDriverBase CreateDriver(DeviceDriverConstructionArgs args)
            {
                return new CompensatedEightInEightOutDriver(args);
            }

            public override string ConvertDanteDeviceIdToDriverDeviceId(SolteRen.DeviceId danteDeviceId)
            {
                // The id conversion is shared with the other stage box drivers through the base
                // class's static helper.
                return StageBoxDeviceDriver.ConvertDanteDeviceId(danteDeviceId);
            }
        }
    }
}
