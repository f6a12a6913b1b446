/*
 * Two sealed stage-box drivers are declared here, each built on StoreDictionaryOutlineAttribute,
 * so they take part in its analogue aggregate, snapshot and GPI handling. Each has a private
 * constructor and a nested factory whose ShowNetwork override is the only shown way to create it.
 * The constructor passes a static channel-range set to the base, then calls FinishInit. Unlike the
 * compensated variants, neither nested factory overrides ConvertDanteDeviceIdToDriverDeviceId.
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
    /// <summary>
    /// The shared base reads GPI input and output counts from the concrete type's specification
    /// attribute, so the last StageBoxSpecification numbers here affect GPI channel building.
    /// </summary>
    [DeviceClassification("8 I/O Dante Stage Box", false)]
    [StageBoxDeviceContracts]
    [StageBoxSpecification(8, 8, 4, 4)]
    internal sealed class DirectorySettingsOutlineAttribute : StoreDictionaryOutlineAttribute
    {
        /// <summary>
        /// Its constructor is public, while the sixteen-input factory's constructor is internal.
        /// </summary>
        internal sealed class GroupAttributeOutlineAttribute : SymbolQueueOutlineAttribute<DirectorySettingsOutlineAttribute>
        {
            public GroupAttributeOutlineAttribute(UncompensatedEightInOutClassification classification) : base(classification)
            {
            }

            protected override DeviceDriverBase ShowNetwork(DeviceDriverConstructionArgs constructionArgs)
            {
                return new DirectorySettingsOutlineAttribute(constructionArgs);
            }
        }

        /// <summary>
        /// channelRanges is static and is initialised before the first instance is built, so the
        /// base receives it even though it is declared below.
        /// </summary>
        private DirectorySettingsOutlineAttribute(DeviceDriverConstructionArgs constructionArgs) : base(constructionArgs, channelRanges)
        {
            PriroraAssert.Assert(constructionArgs != null);
            // FinishInit is called from the sealed constructor, so it runs after both base
            // constructors have finished.
            FinishInit();
        }

        public const ushort                    addressCollection   = 8;
        /// <summary>
        /// A second public constant, also 8; the sixteen-input variant declares no counterpart.
        /// </summary>
        public const ushort                    dataID              = 8;
        private static readonly SeverityTraceSource          trace = new SeverityTraceSource("DanteStageBox.Driver.Models.UncompensatedEightInOutDeviceDriver");
        private static readonly SeverityTraceSource          infoTrace  = new SeverityTraceSource("DanteStageBox.Driver.Models.UncompensatedEightInOutDeviceDriver(info)", SourceLevels.Information);
        /// <summary>
        /// Both ranges are (8, 0) here, whereas the sixteen-input variant uses (16, 0) and (0, 0).
        /// </summary>
        private static readonly DanteChannelRanges channelRanges = new DanteChannelRanges(new RangeSpecifier(8U, 0U), new RangeSpecifier(8U, 0U));

        public override SeverityTraceSource Trace     => trace;
        public override SeverityTraceSource InfoTrace => infoTrace;
    }

    [DeviceClassification("16 In Dante Stage Box", false)]
    [StageBoxDeviceContracts]
    [StageBoxSpecification(16, 0, 4, 4)]
    internal sealed class WindowOptionsOutlineAttribute : StoreDictionaryOutlineAttribute
    {
        /// <summary>
        /// Same factory pattern as the eight-channel variant, building
        /// WindowOptionsOutlineAttribute.
        /// </summary>
        internal sealed class ReferenceContextOutlineAttribute : SymbolQueueOutlineAttribute<WindowOptionsOutlineAttribute>
        {
            internal ReferenceContextOutlineAttribute(UncompensatedSixteenInClassification classification) : base(classification)
            {
            }

            protected override DeviceDriverBase ShowNetwork(DeviceDriverConstructionArgs constructionArgs)
            {
                return new WindowOptionsOutlineAttribute(constructionArgs);
            }
        }

        private WindowOptionsOutlineAttribute(DeviceDriverConstructionArgs constructionArgs) : base(constructionArgs, channelRanges)
        {
            PriroraAssert.Assert(constructionArgs != null);
            FinishInit();
        }

        public const ushort                    addressCollection   = 16;
        private static readonly SeverityTraceSource          trace = new SeverityTraceSource("DanteStageBox.Driver.Models.UncompensatedSixteenInDeviceDriver");
        private static readonly SeverityTraceSource          infoTrace  = new SeverityTraceSource("DanteStageBox.Driver.Models.UncompensatedSixteenInDeviceDriver(info)", SourceLevels.Information);
        /// <summary>
        /// Only the first range is non-zero here, matching the zero second StageBoxSpecification
        /// argument on this type.
        /// </summary>
        private static readonly DanteChannelRanges channelRanges = new DanteChannelRanges(new RangeSpecifier(16U, 0U), new RangeSpecifier(0U, 0U));

        public override SeverityTraceSource Trace     => trace;
        public override SeverityTraceSource InfoTrace => infoTrace;
    }
}
