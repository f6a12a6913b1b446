/*
 * Defines the driver for the "16 In Dante Stage Box" and the nested factory that builds it.
 * Construction passes a static channel-range table to the base class and then calls FinishInit.
 * The private constructor is used only by the factory's PublishSelection. The driver shares its
 * base type with the 8 I/O driver, while the compensated 16-input driver derives from a different
 * base.
 */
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

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Implementation of <see cref="PRIRORA.NetworkTypes.IODevice.DeviceClassification"/> for SM 16 In un-compensated.
    /// </summary>
    [StageBoxSpecification(16, 0, 4, 4)]
    [StageBoxDeviceContractsAttribute]
    [DeviceClassification("16 In Dante Stage Box", false)]
    internal sealed class TextFileTypeEditorSerializer : ContextFactoryEditorSerializer
    {
        /// <summary>
        /// Equals the 16 in StageBoxSpecification and the 16 in the first range of channelRanges.
        /// </summary>
        public const ushort pathInstance = 16;

        #region Constructors

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("DanteStageBox.Driver.Models.UncompensatedSixteenInDeviceDriver");
        private static readonly SeverityTraceSource infoTrace =
            new SeverityTraceSource("DanteStageBox.Driver.Models.UncompensatedSixteenInDeviceDriver(info)",
                SourceLevels.Information);

        /// <summary>
        /// Unlike the other two drivers, args carries no NotNull annotation here. The assert in the
        /// body runs only after base(args, channelRanges), because a constructor initializer
        /// executes first.
        /// </summary>
        private TextFileTypeEditorSerializer(DeviceDriverConstructionArgs args)
            : base(args, channelRanges)
        {
            PriroraAssert.Assert(args != null);

            FinishInit();
        }
        #endregion

        #region Private Fields

        /// <summary>
        /// (16, 0) and (0, 0) are shared by all instances. The compensated driver uses (16, 16) for
        /// the first specifier.
        /// </summary>
        private static readonly DanteChannelRanges channelRanges = new DanteChannelRanges(
            new RangeSpecifier(16, 0), new RangeSpecifier(0, 0));
        #endregion

        #region IDeviceDriver Members
        /// <inheritdoc />
        public override SeverityTraceSource Trace => trace;

        /// <inheritdoc />
        public override SeverityTraceSource InfoTrace => infoTrace;
        #endregion

        /// <summary>
        /// Factory for the uncompensated 16-input classification. It has no ID conversion override,
        /// so the base behaviour applies.
        /// </summary>
        internal sealed class ProcessStreamEditorSerializer
            : AddinListEditorSerializer<TextFileTypeEditorSerializer>
        {
            internal ProcessStreamEditorSerializer([NotNull] UncompensatedSixteenInClassification classification)
                : base(classification) { }

            /// <inheritdoc />
            protected override DeviceDriverBase PublishSelection([NotNull] DeviceDriverConstructionArgs args)
            {
                // Calls the private constructor, which the nested class is allowed to access.
                return new TextFileTypeEditorSerializer(args);
            }
        }
    }
}
