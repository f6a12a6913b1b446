/*
 * Provides an eight-channel compensated stage-box driver model, built on ControlLoader with fixed
 * channel ranges and trace sources shared by every instance. The nested factory is exported
 * through MEF composition, receives its classification by constructor injection and creates
 * drivers through LoadEditor. It also converts Dante device ids to driver ids through
 * EditPathAndJoinDirectory. The driver's constructor passes the static ranges to the base class
 * and then calls FinishInit.
 */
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

namespace PRIRORA.DanteStageBox.Driver
{
    [StageBoxDeviceContracts]
    [StageBoxSpecification(8, 0, 0, 0)]
    [DeviceClassification("8 I/O Dante Stage Box (Compensated)", false)]
    internal sealed class PartitionQueue : ControlLoader
    {
        [NotNull]
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource(
                "DanteStageBox.Driver.Models.CompensatedEightInOutDeviceDriver");

        [NotNull]
        private static readonly SeverityTraceSource infoTrace =
            new SeverityTraceSource(
                "DanteStageBox.Driver.Models.CompensatedEightInOutDeviceDriver(info)",
                SourceLevels.Information);

        /// <summary>
        /// One static instance is shared by all drivers of this model and passed to the base
        /// constructor.
        /// </summary>
        [NotNull]
        private static readonly DanteChannelRanges channelRanges =
            new DanteChannelRanges(new RangeSpecifier(8u, 8u), new RangeSpecifier(0u, 0u));

        public const ushort cancelCollectionAndurlInstance = 8;

        private PartitionQueue([NotNull] DeviceDriverConstructionArgs args)
            : base(args, channelRanges)
        {
            PriroraAssert.Assert(args != null);
            // Runs after the base constructor has received the channel ranges.
            FinishInit();
        }

        [NotNull]
        public override SeverityTraceSource Trace
        {
            get { return trace; }
        }

        [NotNull]
        public override SeverityTraceSource InfoTrace
        {
            get { return infoTrace; }
        }

        /// <summary>
        /// The Export attribute lets MEF find this factory as a DeviceDriverFactory.
        /// ImportingConstructor lets composition call the private constructor and supply the
        /// classification.
        /// </summary>
        [Export(typeof (DeviceDriverFactory))]
        internal sealed class AssistantFactory : ToolboxTable<PartitionQueue>
        {
            [ImportingConstructor]
            private AssistantFactory(CompensatedEightInOutClassification classification)
                : base(classification)
            {}

            [NotNull]
            protected override DeviceDriverBase LoadEditor(
                [NotNull] DeviceDriverConstructionArgs args)
            {
                // Each call creates a new driver from the given construction arguments.
                return new PartitionQueue(args);
            }

            public override string ConvertDanteDeviceIdToDriverDeviceId(
                SolteRen.DeviceId danteDeviceId)
            {
                return EditPathAndJoinDirectory(danteDeviceId);
            }
        }
    }
}
