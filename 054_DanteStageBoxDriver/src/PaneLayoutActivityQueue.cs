using PRIRORA.DanteStageBox.Annotations;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.DanteStageBox.Driver.Models;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using System.Diagnostics;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// StageBox 8 in/out Analogue
    /// </summary>
    [DeviceClassification("8 I/O Dante Stage Box", false)]
    [StageBoxDeviceContracts]
    [StageBoxSpecification(syncObjectAvailable, windowMap, 4, 4)]
    internal sealed class PaneLayoutActivityQueue : DiskAttributeActivityQueue
    {
        /// <summary> The input channel count. </summary>
        public const ushort syncObjectAvailable = 8;

        /// <summary> The output channel count. </summary>
        public const ushort windowMap = 8;

        /// <summary> Initializes a new instance of the <see cref="PaneLayoutActivityQueue" /> class </summary>
        /// <param name="constructionArgs"> The construction args. </param>
        private PaneLayoutActivityQueue(DeviceDriverConstructionArgs constructionArgs)
            : base(constructionArgs, ChannelRanges)
        {
            PriroraAssert.Assert(constructionArgs != null);
            // FinishInit is called after the ranges are given to the base, as in the other models.
            FinishInit();
        }

        /// <summary> The SeverityTraceSource for warnings and errors </summary>
        private static readonly SeverityTraceSource Warn
            = new SeverityTraceSource("DanteStageBox.Driver.Models.UncompensatedEightInOutDeviceDriver");

        /// <summary> SeverityTraceSource for verbose debug notes </summary>
        private static readonly SeverityTraceSource Debug
            = new SeverityTraceSource(
                "DanteStageBox.Driver.Models.UncompensatedEightInOutDeviceDriver(info)",
                SourceLevels.Information);

        /// <summary>
        /// Channel range specifier for this device family
        /// </summary>
        private static readonly DanteChannelRanges ChannelRanges
            = new DanteChannelRanges(new RangeSpecifier(syncObjectAvailable, 0),
                new RangeSpecifier(windowMap, 0));

        /// <summary> Gets the trace source for warnings and errors </summary>
        /// <value> The trace. </value>
        public override SeverityTraceSource Trace => Warn;

        /// <summary>
        /// Informational trace source for this model.
        /// </summary>
        public override SeverityTraceSource InfoTrace => Debug;

        /// <summary> A model classification . </summary>
        internal sealed class MethodDesignerActivityQueue : OutlineSerializerActivityQueue<PaneLayoutActivityQueue>
        {
            /// <summary> Builds and returns a discrete model with the given arguments. </summary>
            /// <param name="classification"> The classification. </param>
            public MethodDesignerActivityQueue(UncompensatedEightInOutClassification classification)
                : base(classification)
            {
            }

            /// <summary> Builds the driver. </summary>
            /// <param name="constructionArgs"> The construction args. </param>
            /// <returns> The driver. </returns>
            protected override DeviceDriverBase BuildAssistant(DeviceDriverConstructionArgs constructionArgs)
            {
                // This nested class has a public constructor, while the others are internal; it is
                // still the only path to the private driver constructor.
                return new PaneLayoutActivityQueue(constructionArgs);
            }
        }
    }
}
