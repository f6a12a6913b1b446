using PRIRORA.DanteStageBox.Annotations;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.DanteStageBox.Driver.Models;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using System.Diagnostics;
using SolteRen;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// StageBox Compensated 16 in Model
    /// </summary>
    [DeviceClassification("16 In Dante Stage Box (Compensated)", false)]
    [StageBoxDeviceContracts]
    [StageBoxSpecification(syncObjectAvailable, 0, 0, 0)]
    internal sealed class SelectionServiceActivityQueue : VectorTokenActivityQueue
    {
        /// <summary> The channel count. </summary>
        public const ushort syncObjectAvailable = 16;

        /// <summary> Initializes a new instance of the <see cref="SelectionServiceActivityQueue" /> class </summary>
        /// <param name="constructionArgs"> The construction args. </param>
        private SelectionServiceActivityQueue(DeviceDriverConstructionArgs constructionArgs)
            : base(constructionArgs, ChannelRanges)
        {
            PriroraAssert.Assert(constructionArgs != null);
            // Init completes only after the channel ranges have been handed to the base.
            FinishInit();
        }

        /// <summary> The SeverityTraceSource for warnings and errors </summary>
        private static readonly SeverityTraceSource Warn
            = new SeverityTraceSource("DanteStageBox.Driver.Models.CompensatedSixteenInDeviceDriver");

        /// <summary> SeverityTraceSource for verbose debug notes </summary>
        private static readonly SeverityTraceSource Debug
            = new SeverityTraceSource(
                "DanteStageBox.Driver.Models.CompensatedSixteenInDeviceDriver(info)",
                SourceLevels.Information);

        /// <summary>
        /// Channel range specifier for this device family
        /// </summary>
        private static readonly DanteChannelRanges ChannelRanges
            = new DanteChannelRanges(new RangeSpecifier(syncObjectAvailable, syncObjectAvailable), new RangeSpecifier(0, 0));

        /// <summary> Gets the trace source for warnings and errors </summary>
        /// <value> The trace. </value>
        public override SeverityTraceSource Trace => Warn;

        /// <summary>
        /// Informational trace source for this model, kept apart from the warning source above.
        /// </summary>
        public override SeverityTraceSource InfoTrace => Debug;

        /// <summary> A driver classification . </summary>
        internal sealed class ReferenceProviderActivityQueue : OutlineSerializerActivityQueue<SelectionServiceActivityQueue>
        {
            /// <summary> Builds and returns a discrete model with the given arguments. </summary>
            /// <param name="classification"> The classification. </param>
            internal ReferenceProviderActivityQueue(CompensatedSixteenInClassification classification)
                : base(classification)
            {
            }

            /// <summary> Builds the driver. </summary>
            /// <param name="constructionArgs"> The construction args. </param>
            /// <returns> The driver. </returns>
            protected override DeviceDriverBase BuildAssistant(DeviceDriverConstructionArgs constructionArgs)
            {
                // Only this nested class can reach the private constructor.
                return new SelectionServiceActivityQueue(constructionArgs);
            }

            /// <summary> Resolves the device id to the driver device id </summary>
            /// <param name="danteDeviceId"> The Dante device id to use for resolution </param>
            /// <returns> The resolved driver device id. </returns>
            public override string ConvertDanteDeviceIdToDriverDeviceId(DeviceId danteDeviceId)
            {
                // Shares the base id conversion with the compensated 8 I/O model.
                return VectorTokenActivityQueue.FindMemoryAndFindStore(danteDeviceId);
            }
        }
    }
}
