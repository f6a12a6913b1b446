/*
 * Defines the driver for the "8 I/O Dante Stage Box" and the nested factory that builds it.
 * Construction passes a static channel-range table to the base class, asserts the args and then
 * calls FinishInit. The private constructor is reached only through the factory's
 * PublishSelection. Unlike the compensated 16-input factory, this one keeps the base type's device
 * ID conversion, because it has no override.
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
    /// Implementation of <see cref="DeviceClassification"/> for SM 8 I/O
    /// </summary>
    [StageBoxSpecification(8, 8, 4, 4)]
    [StageBoxDeviceContractsAttribute]
    [DeviceClassification("8 I/O Dante Stage Box", false)]
    internal sealed class StoreConverterEditorSerializer : ContextFactoryEditorSerializer
    {
        /// <summary>
        /// Both constants are 8, matching the first two numbers of StageBoxSpecification and the 8
        /// in each range of channelRanges.
        /// </summary>
        public const ushort pathInstance = 8;
        public const ushort colorInitialized = 8;

        #region Constructors

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("DanteStageBox.Driver.Models.UncompensatedEightInOutDeviceDriver");
        private static readonly SeverityTraceSource infoTrace =
            new SeverityTraceSource("DanteStageBox.Driver.Models.UncompensatedEightInOutDeviceDriver(info)",
                SourceLevels.Information);

        /// <summary>
        /// Private, so only the nested factory creates instances. The static channelRanges is
        /// initialised before any instance exists, so the base constructor always receives the
        /// built table.
        /// </summary>
        private StoreConverterEditorSerializer([NotNull] DeviceDriverConstructionArgs args)
            : base(args, channelRanges)
        {
            PriroraAssert.Assert(args != null);

            FinishInit();
        }
        #endregion

        #region Private Fields

        /// <summary>
        /// Shared by all instances. Both specifiers are (8, 0), while the 16-input drivers put 16
        /// in the first and (0, 0) in the second.
        /// </summary>
        private static readonly DanteChannelRanges channelRanges = new DanteChannelRanges(
            new RangeSpecifier(8, 0), new RangeSpecifier(8, 0));
        #endregion

        #region IDeviceDriver Members

        /// <inheritdoc />
        public override SeverityTraceSource Trace => trace;

        /// <inheritdoc />
        public override SeverityTraceSource InfoTrace => infoTrace;
        #endregion

        internal sealed class PluginTreeEditorSerializer
            : AddinListEditorSerializer<StoreConverterEditorSerializer>
        {
            /// <summary>
            /// Public here, while the 16-input factories use internal constructors. It takes the 8
            /// I/O classification.
            /// </summary>
            public PluginTreeEditorSerializer([NotNull] UncompensatedEightInOutClassification classification)
                : base(classification) { }

            /// <inheritdoc />
            protected override DeviceDriverBase PublishSelection([NotNull] DeviceDriverConstructionArgs args)
            {
                // Each call builds a new driver from the args.
                return new StoreConverterEditorSerializer(args);
            }
        }
    }
}
