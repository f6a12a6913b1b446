/*
 * Sealed driver for the compensated 8 I/O stage box, derived from DriveInvokerSymbolSite. Only the
 * input count constant is hidden (8), and the static channel ranges use 8 for both values of the
 * first range and zeros for the second. The constructor passes these ranges to the base and then
 * calls FinishInit. The nested RegistryTypeSymbolSite creates the driver through its private
 * constructor and converts Dante device IDs with the shared
 * DriveInvokerSymbolSite.SaveResourceAndSaveStream helper.
 */
namespace PRIRORA.DanteStageBox.Driver
{
    using SolteRen;
    using PRIRORA.DanteStageBox.Annotations;
    using PRIRORA.DanteStageBox.Driver;
    using PRIRORA.DanteStageBox.Driver.Construction;
    using PRIRORA.DanteStageBox.Driver.Models;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.IODevice;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante;
    using PRIRORA.UtilsLib;
    using System.Diagnostics;

    /// <summary>
    ///     A compensated eight in eight out Dante stage box device driver.
    /// </summary>
    [DeviceClassification(
        "8 I/O Dante Stage Box (Compensated)",
        isExternal: false)]
    [StageBoxDeviceContracts]
    [StageBoxSpecification(
        8,
        0,
        0,
        0)]
    internal sealed class PaneSymbolSite : DriveInvokerSymbolSite
    {
        /// <summary>
        ///     The device model's input count.
        /// </summary>
        public new const ushort generatorCollection = 8;

        #region Private Data

        /// <summary>
        /// A static source, so all instances of this driver share one Trace.
        /// </summary>
        private static readonly SeverityTraceSource parentLock =
            new SeverityTraceSource(
                "DanteStageBox.Driver.Models.CompensatedEightInOutDeviceDriver");

        /// <summary>
        /// Information-level source returned by InfoTrace.
        /// </summary>
        private static readonly SeverityTraceSource optionsCache =
            new SeverityTraceSource(
                "DanteStageBox.Driver.Models.CompensatedEightInOutDeviceDriver(info)",
                SourceLevels.Information);

        /// <summary>
        /// Both values of the first range are 8, and the second range is all zeros.
        /// </summary>
        private static readonly DanteChannelRanges captionCount =
            new DanteChannelRanges(
                new RangeSpecifier(generatorCollection, generatorCollection),
                new RangeSpecifier(0U, 0U));

        #endregion

        #region Constructors

        /// <summary>
        /// Initialises a new instance of the
        /// <see cref="PaneSymbolSite"/> type.
        /// </summary>
        /// <param name="activeSession">
        /// The device driver construction arguments.
        /// </param>
        private PaneSymbolSite(DeviceDriverConstructionArgs activeSession)
            : base(
                activeSession,
                captionCount)
        {
            // The base constructor has already received the arguments when this assert runs.
            PriroraAssert.Assert(activeSession != null);

            // FinishInit is called after the base constructor has taken the ranges.
            this.FinishInit();
        }

        #endregion

        #region Properties

        /// <inheritdoc />
        public override SeverityTraceSource Trace
        {
            get { return parentLock; }
        }

        /// <inheritdoc />
        public override SeverityTraceSource InfoTrace
        {
            get { return optionsCache; }
        }

        #endregion

        #region Nested Types

        internal sealed class RegistryTypeSymbolSite : ConnectionLayoutSymbolSite<PaneSymbolSite>
        {
            internal RegistryTypeSymbolSite(CompensatedEightInOutClassification activeSession)
                : base(activeSession)
            {
            }

            /// <summary>
            /// The only creation path shown, since the driver's constructor is private.
            /// </summary>
            protected override DeviceDriverBase ChangeMemory(DeviceDriverConstructionArgs activeSession)
            {
                return new PaneSymbolSite(activeSession);
            }

            public override string ConvertDanteDeviceIdToDriverDeviceId(DeviceId danteDeviceId)
            {
                // Same conversion as the compensated 16-input factory, through the shared static
                // helper.
                return DriveInvokerSymbolSite.SaveResourceAndSaveStream(danteDeviceId);
            }
        }

        #endregion
    }
}
