/*
 * Sealed driver for the compensated 16-input stage box, derived from DriveInvokerSymbolSite. It
 * passes its static channel ranges and construction arguments to the base and then calls
 * FinishInit. It provides shared static trace sources for normal and information output. The
 * nested EmulatorManagerSymbolSite is a ConnectionLayoutSymbolSite that creates this driver
 * through its private constructor and converts Dante device IDs with
 * DriveInvokerSymbolSite.SaveResourceAndSaveStream.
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
    /// A compensated sixteen in Dante stage box device driver.
    /// </summary>
    [DeviceClassification(
        "16 In Dante Stage Box (Compensated)",
        isExternal: false)]
    [StageBoxDeviceContracts]
    [StageBoxSpecification(
        16,
        0,
        0,
        0)]
    internal sealed class DeviceStreamSymbolSite : DriveInvokerSymbolSite
    {
        /// <summary>
        /// The device model's input count.
        /// </summary>
        public new const ushort generatorCollection = 16;

        #region Private Data

        /// <summary>
        /// A static source, so every instance of this driver returns the same object from Trace.
        /// </summary>
        private static readonly SeverityTraceSource parentLock =
            new SeverityTraceSource(
                "DanteStageBox.Driver.Models.CompensatedSixteenInDeviceDriver");

        /// <summary>
        /// Separate source at Information level, returned by InfoTrace.
        /// </summary>
        private static readonly SeverityTraceSource optionsCache =
            new SeverityTraceSource(
                "DanteStageBox.Driver.Models.CompensatedSixteenInDeviceDriver(info)",
                SourceLevels.Information);

        /// <summary>
        /// The new const hides the base member, so both values of the first range are 16. The
        /// uncompensated 16-input driver passes 0 as the second value instead, and here the second
        /// range is all zeros.
        /// </summary>
        private static readonly DanteChannelRanges captionCount =
            new DanteChannelRanges(
                new RangeSpecifier(generatorCollection, generatorCollection),
                new RangeSpecifier(0U, 0U));

        #endregion

        #region Constructors

        /// <summary>
        /// Initialises a new instance of the
        /// <see cref="DeviceStreamSymbolSite"/> type.
        /// </summary>
        /// <param name="activeSession">
        /// The device driver construction arguments.
        /// </param>
        private DeviceStreamSymbolSite(
            DeviceDriverConstructionArgs activeSession)
            : base(
                activeSession,
                captionCount)
        {
            // The base constructor has already received the arguments when this assert runs.
            PriroraAssert.Assert(activeSession != null);

            // FinishInit runs last, after the base has been built with the static ranges.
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

        internal sealed class EmulatorManagerSymbolSite : ConnectionLayoutSymbolSite<DeviceStreamSymbolSite>
        {
            internal EmulatorManagerSymbolSite(CompensatedSixteenInClassification activeSession)
                : base(activeSession)
            {
            }

            /// <summary>
            /// Because the constructor is private, this nested factory is the only code shown that
            /// creates the driver.
            /// </summary>
            protected override DeviceDriverBase ChangeMemory(DeviceDriverConstructionArgs activeSession)
            {
                return new DeviceStreamSymbolSite(activeSession);
            }

            public override string ConvertDanteDeviceIdToDriverDeviceId(DeviceId danteDeviceId)
            {
                // Device ID conversion is delegated to the shared static helper on
                // DriveInvokerSymbolSite.
                return DriveInvokerSymbolSite.SaveResourceAndSaveStream(danteDeviceId);
            }
        }

        #endregion
    }
}
