/*
 * Two sealed stage-box driver types are declared here, both deriving from TemplateOutlineAttribute
 * and differing only in their attribute metadata, constant and channel ranges. Each has a private
 * constructor and a nested class derived from SymbolQueueOutlineAttribute, whose ShowNetwork
 * override is the only code shown that creates the driver. The constructor passes a static
 * DanteChannelRanges to the base and then calls FinishInit. Each driver also supplies a shared
 * pair of trace sources and hands device-id conversion to DetachViewAndReplacePage.
 */
using System.Diagnostics;
using PRIRORA.DanteStageBox.Annotations;
using PRIRORA.DanteStageBox.Driver;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.DanteStageBox.Driver.Models;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.TempestDante;

namespace PRIRORA.DanteStageBox.Driver
{
    [DeviceClassification("8 I/O Dante Stage Box (Compensated)", false)]
    [StageBoxDeviceContracts]
    [StageBoxSpecification(8, 0, 0, 0)]
    internal sealed class BuilderHelperOutlineAttribute : TemplateOutlineAttribute
    {
        /// <summary>
        /// Factory for the outer driver; because the driver's constructor is private, construction
        /// from outside the type has to go through ShowNetwork here.
        /// </summary>
        internal sealed class ResourceTreeOutlineAttribute : SymbolQueueOutlineAttribute<BuilderHelperOutlineAttribute>
        {
            internal ResourceTreeOutlineAttribute(CompensatedEightInOutClassification classification) : base(classification)
            {
            }

            protected override DeviceDriverBase ShowNetwork(DeviceDriverConstructionArgs constructionArgs)
            {
                return new BuilderHelperOutlineAttribute(constructionArgs);
            }

            /// <summary>
            /// The Dante id is passed unchanged to DetachViewAndReplacePage, the same call the
            /// sixteen-input variant makes, so both variants map ids the same way.
            /// </summary>
            public override string ConvertDanteDeviceIdToDriverDeviceId(SolteRen.DeviceId danteDeviceId)
            {
                return DetachViewAndReplacePage(danteDeviceId);
            }
        }

        /// <summary>
        /// channelRanges is a static field, so it is initialised before the first instance is built
        /// and the base always receives that single shared instance, even though it is declared
        /// further down.
        /// </summary>
        private BuilderHelperOutlineAttribute(DeviceDriverConstructionArgs constructionArgs) : base(constructionArgs, channelRanges)
        {
            PriroraAssert.Assert(constructionArgs != null);
            // Calling FinishInit from the sealed, most-derived constructor means it runs only
            // after every base constructor has finished.
            FinishInit();
        }

        /// <summary>
        /// Equals the first StageBoxSpecification argument (8).
        /// </summary>
        public const ushort                    addressCollection   = 8;
        /// <summary>
        /// Static, so all instances of this driver log to one shared source; the info source below
        /// is created with SourceLevels.Information, while this one uses the default level.
        /// </summary>
        private static readonly SeverityTraceSource          trace = new SeverityTraceSource("DanteStageBox.Driver.Models.CompensatedEightInOutDeviceDriver");
        private static readonly SeverityTraceSource          infoTrace  = new SeverityTraceSource("DanteStageBox.Driver.Models.CompensatedEightInOutDeviceDriver(info)", SourceLevels.Information);
        private static readonly DanteChannelRanges channelRanges = new DanteChannelRanges(new RangeSpecifier(8U, 8U), new RangeSpecifier(0U, 0U));

        public override SeverityTraceSource Trace     => trace;
        public override SeverityTraceSource InfoTrace => infoTrace;
    }

    [DeviceClassification("16 In Dante Stage Box (Compensated)", false)]
    [StageBoxDeviceContracts]
    [StageBoxSpecification(16, 0, 0, 0)]
    internal sealed class NodeDesignerOutlineAttribute : TemplateOutlineAttribute
    {
        /// <summary>
        /// Same factory pattern as the eight-channel variant, building NodeDesignerOutlineAttribute
        /// instead.
        /// </summary>
        internal sealed class XmlFileTableOutlineAttribute : SymbolQueueOutlineAttribute<NodeDesignerOutlineAttribute>
        {
            internal XmlFileTableOutlineAttribute(CompensatedSixteenInClassification classification) : base(classification)
            {
            }

            protected override DeviceDriverBase ShowNetwork(DeviceDriverConstructionArgs constructionArgs)
            {
                return new NodeDesignerOutlineAttribute(constructionArgs);
            }

            public override string ConvertDanteDeviceIdToDriverDeviceId(SolteRen.DeviceId danteDeviceId)
            {
                return DetachViewAndReplacePage(danteDeviceId);
            }
        }

        private NodeDesignerOutlineAttribute(DeviceDriverConstructionArgs constructionArgs) : base(constructionArgs, channelRanges)
        {
            PriroraAssert.Assert(constructionArgs != null);
            FinishInit();
        }

        /// <summary>
        /// Equals the first StageBoxSpecification argument (16).
        /// </summary>
        public const ushort                    addressCollection   = 16;
        private static readonly SeverityTraceSource          trace = new SeverityTraceSource("DanteStageBox.Driver.Models.CompensatedSixteenInDeviceDriver");
        private static readonly SeverityTraceSource          infoTrace  = new SeverityTraceSource("DanteStageBox.Driver.Models.CompensatedSixteenInDeviceDriver(info)", SourceLevels.Information);
        /// <summary>
        /// Unlike the eight-channel variant's (8, 8), the first range here is (16, 16); the second
        /// is (0, 0) in both.
        /// </summary>
        private static readonly DanteChannelRanges channelRanges = new DanteChannelRanges(new RangeSpecifier(16U, 16U), new RangeSpecifier(0U, 0U));

        public override SeverityTraceSource Trace     => trace;
        public override SeverityTraceSource InfoTrace => infoTrace;
    }
}
