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
    /// StageBox Uncompensated 16 in Model
    /// </summary>
    [DeviceClassification("16 In Dante Stage Box", false)]
    [StageBoxDeviceContracts]
    [StageBoxSpecification(syncObjectAvailable, 0, 4, 4)]
    internal sealed class ContextCollectionActivityQueue : DiskAttributeActivityQueue
    {
        /// <summary> The input channel count. </summary>
        public const ushort syncObjectAvailable = 16;

        /// <summary> Initializes a new instance of the <see cref="ContextCollectionActivityQueue" /> class </summary>
        /// <param name="constructionArgs"> The construction args. </param>
        private ContextCollectionActivityQueue(DeviceDriverConstructionArgs constructionArgs)
            : base(constructionArgs, ChannelRanges)
        {
            PriroraAssert.Assert(constructionArgs != null);
            // FinishInit runs last, after the asserted arguments have reached the base.
            FinishInit();
        }

        /// <summary> The SeverityTraceSource for warnings and errors </summary>
        private static readonly SeverityTraceSource Warn
            = new SeverityTraceSource("DanteStageBox.Driver.Models.UncompensatedSixteenInDeviceDriver");

        /// <summary> SeverityTraceSource for verbose debug notes </summary>
        private static readonly SeverityTraceSource Debug
            = new SeverityTraceSource(
                "DanteStageBox.Driver.Models.UncompensatedSixteenInDeviceDriver(info)",
                SourceLevels.Information);

        /// <summary>
        /// Channel range specifier for this device family
        /// </summary>
        private static readonly DanteChannelRanges ChannelRanges
            = new DanteChannelRanges(new RangeSpecifier(syncObjectAvailable, 0), new RangeSpecifier(0, 0));

        /// <summary> Gets the trace source for warnings and errors </summary>
        /// <value> The trace. </value>
        public override SeverityTraceSource Trace => Warn;

        /// <summary>
        /// Informational trace source for this model.
        /// </summary>
        public override SeverityTraceSource InfoTrace => Debug;

        /// <summary> A model classification. </summary>
        internal sealed class TextFileDesignerActivityQueue : OutlineSerializerActivityQueue<ContextCollectionActivityQueue>
        {
            /// <summary> Builds and returns a discrete model with the given arguments. </summary>
            /// <param name="classification"> The classification. </param>
            internal TextFileDesignerActivityQueue(UncompensatedSixteenInClassification classification)
                : base(classification)
            {
            }

            /// <summary> Builds the driver. </summary>
            /// <param name="constructionArgs"> The construction args. </param>
            /// <returns> The driver. </returns>
            protected override DeviceDriverBase BuildAssistant(DeviceDriverConstructionArgs constructionArgs)
            {
                // Only this nested class can reach the private constructor.
                return new ContextCollectionActivityQueue(constructionArgs);
            }
        }
    }
}
