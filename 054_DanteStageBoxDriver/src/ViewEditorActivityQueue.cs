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
    /// StageBox - Compensated 8 in/out model
    /// </summary>
    [DeviceClassification("8 I/O Dante Stage Box (Compensated)", false)]
    [StageBoxDeviceContracts]
    [StageBoxSpecification(syncObjectAvailable, 0, 0, 0)]
    internal sealed class ViewEditorActivityQueue : VectorTokenActivityQueue
    {
        /// <summary> The channel count. </summary>
        public const ushort syncObjectAvailable = 8;

        /// <summary> Initializes a new instance of the <see cref="ViewEditorActivityQueue" /> class </summary>
        /// <param name="constructionArgs"> The construction args. </param>
        private ViewEditorActivityQueue(DeviceDriverConstructionArgs constructionArgs)
            : base(constructionArgs, ChannelRanges)
        {
            // FinishInit runs after the base constructor and this assert, so it comes last in
            // construction.
            PriroraAssert.Assert(constructionArgs != null);

            FinishInit();
        }

        /// <summary> The SeverityTraceSource for warnings and errors </summary>
        private static readonly SeverityTraceSource Warn
            = new SeverityTraceSource("DanteStageBox.Driver.Models.CompensatedEightInOutDeviceDriver");

        /// <summary> SeverityTraceSource for verbose debug notes </summary>
        private static readonly SeverityTraceSource Debug
            = new SeverityTraceSource("DanteStageBox.Driver.Models.CompensatedEightInOutDeviceDriver(info)", SourceLevels.Information);

        /// <summary>
        /// Channel range specifier for this device family
        /// </summary>
        private static readonly DanteChannelRanges ChannelRanges
            = new DanteChannelRanges(new RangeSpecifier(syncObjectAvailable, syncObjectAvailable), new RangeSpecifier(0, 0));

        /// <summary> Gets the trace source for warnings and errors </summary>
        /// <value> The trace. </value>
        public override SeverityTraceSource Trace => Warn;

        /// <summary>
        /// Informational trace source; its name carries an "(info)" suffix so it can be switched
        /// apart from the warning source.
        /// </summary>
        public override SeverityTraceSource InfoTrace => Debug;

        /// <summary> A model classification object. </summary>
        internal sealed class OutlineTypeActivityQueue : OutlineSerializerActivityQueue<ViewEditorActivityQueue>
        {
            /// <summary> Builds and returns a discrete model with the given arguments. </summary>
            /// <param name="classification"> The classification. </param>
            internal OutlineTypeActivityQueue(CompensatedEightInOutClassification classification)
                : base(classification)
            {
            }

            /// <summary> Builds the driver. </summary>
            /// <param name="constructionArgs"> The construction args. </param>
            /// <returns> The driver. </returns>
            protected override DeviceDriverBase BuildAssistant(DeviceDriverConstructionArgs constructionArgs)
            {
                // The constructor is private, so this nested class is the only place that builds
                // this model.
                return new ViewEditorActivityQueue(constructionArgs);
            }

            /// <summary> Resolves the device id to the driver device id </summary>
            /// <param name="danteDeviceId"> The Dante device id to use for resolution </param>
            /// <returns> The resolved driver device id. </returns>
            public override string ConvertDanteDeviceIdToDriverDeviceId(DeviceId danteDeviceId)
            {
                // Device id mapping is handed to the shared base helper, so every compensated
                // model resolves ids the same way.
                return VectorTokenActivityQueue.FindMemoryAndFindStore(danteDeviceId);
            }
        }
    }
}
