/*
 * Defines the driver for the "16 In Dante Stage Box (Compensated)" and the nested factory that
 * builds it. The driver passes a static channel-range table to its base class and then calls
 * FinishInit. Its constructor is private, so instances come only from the factory's
 * PublishSelection, which a nested class may call. The factory also converts Dante device IDs to
 * driver IDs by delegating to the static UpdateQueueAndReplaceBuilder on the base type.
 */
using System.Diagnostics;

using SolteRen;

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
    /// Implementation of <see cref="PRIRORA.NetworkTypes.IODevice.DeviceClassification"/> for SM 16 In with compensation.
    /// </summary>
    [StageBoxSpecification(16, 0, 0, 0)]
    [StageBoxDeviceContractsAttribute]
    [DeviceClassification("16 In Dante Stage Box (Compensated)", false)]
    internal sealed class SelectionEventArgsEditorSerializer : ImageDictionaryEditorSerializer
    {
        /// <summary>
        /// Equals the 16 in the StageBoxSpecification attribute and the 16 in the first range of
        /// channelRanges.
        /// </summary>
        public const ushort pathInstance = 16;

        #region Constructors

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("DanteStageBox.Driver.Models.CompensatedSixteenInDeviceDriver");
        private static readonly SeverityTraceSource infoTrace =
            new SeverityTraceSource("DanteStageBox.Driver.Models.CompensatedSixteenInDeviceDriver(info)",
                SourceLevels.Information);

        /// <summary>
        /// Private, so only the nested factory creates instances. base(args, channelRanges) runs
        /// before this body, and the static table is set by then, because static initialisers run
        /// before the first instance is made.
        /// </summary>
        private SelectionEventArgsEditorSerializer([NotNull] DeviceDriverConstructionArgs args)
            : base(args, channelRanges)
        {
            PriroraAssert.Assert(args != null);

            FinishInit();
        }
        #endregion

        #region Private Fields

        /// <summary>
        /// One table is built for the type and shared by every instance. It uses (16, 16) for the
        /// first specifier, where the uncompensated 16-input driver uses (16, 0).
        /// </summary>
        private static readonly DanteChannelRanges channelRanges = new DanteChannelRanges(
            new RangeSpecifier(16, 16), new RangeSpecifier(0, 0));
        #endregion

        #region IDeviceDriver Members

        /// <inheritdoc />
        public override SeverityTraceSource Trace => trace;

        /// <inheritdoc />
        public override SeverityTraceSource InfoTrace => infoTrace;
        #endregion

        /// <summary>
        /// Factory for the compensated classification. Unlike the factories of the other two
        /// drivers, it overrides the Dante-to-driver device ID conversion.
        /// </summary>
        internal sealed class PackageScopeEditorSerializer
            : AddinListEditorSerializer<SelectionEventArgsEditorSerializer>
        {
            internal PackageScopeEditorSerializer([NotNull] CompensatedSixteenInClassification classification)
                : base(classification) { }

            /// <inheritdoc />
            protected override DeviceDriverBase PublishSelection([NotNull] DeviceDriverConstructionArgs args)
            {
                // Builds a new driver from the given construction args on each call.
                return new SelectionEventArgsEditorSerializer(args);
            }

            /// <inheritdoc />
            public override string ConvertDanteDeviceIdToDriverDeviceId(DeviceId danteDeviceId) =>
                ImageDictionaryEditorSerializer.UpdateQueueAndReplaceBuilder(danteDeviceId);
        }
    }
}
