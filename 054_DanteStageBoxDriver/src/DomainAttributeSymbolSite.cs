/*
 * Sealed driver for the uncompensated 16-input stage box, derived from
 * AssistantCollectionSymbolSite, so it inherits that base's parameter wiring, snapshot handling
 * and registration order. It gives the base a first channel range of 16 and 0 and an all-zero
 * second range, then calls FinishInit. It provides shared static trace sources for normal and
 * information output. The nested SelectionTreeSymbolSite creates the driver through its private
 * constructor and, unlike the compensated factories, does not override device ID conversion.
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
    /// An uncompensated sixteen in Dante Stage Box device driver.
    /// </summary>
    [DeviceClassification(
        "16 In Dante Stage Box",
        isExternal: false)]
    [StageBoxDeviceContracts]
    [StageBoxSpecification(
        16,
        0,
        4,
        4)]
    internal sealed class DomainAttributeSymbolSite 
        : AssistantCollectionSymbolSite
    {
        /// <summary>
        /// The device model's input count.
        /// </summary>
        public new const ushort generatorCollection = 16;

        #region Private Data

        /// <summary>
        /// A static source, so all instances of this driver share one Trace.
        /// </summary>
        private static readonly SeverityTraceSource parentLock =
            new SeverityTraceSource(
                "DanteStageBox.Driver.Models.UncompensatedSixteenInDeviceDriver");

        /// <summary>
        /// Information-level source returned by InfoTrace.
        /// </summary>
        private static readonly SeverityTraceSource optionsCache =
            new SeverityTraceSource(
                "DanteStageBox.Driver.Models.UncompensatedSixteenInDeviceDriver(info)",
                SourceLevels.Information);

        /// <summary>
        /// The hiding const makes the first range 16 and 0, and the second range is all zeros.
        /// </summary>
        private static readonly DanteChannelRanges captionCount =
            new DanteChannelRanges(
                new RangeSpecifier(generatorCollection, 0U),
                new RangeSpecifier(0U, 0U));

        #endregion

        #region Constructors

        /// <summary>
        /// Initialises a new instance of the
        /// <see cref="DomainAttributeSymbolSite"/> type.
        /// </summary>
        /// <param name="activeSession">
        /// The device driver construction arguments.
        /// </param>
        private DomainAttributeSymbolSite(
            DeviceDriverConstructionArgs activeSession)
            : base(
                activeSession,
                captionCount)
        {
            // The base constructor has already received the arguments when this assert runs.
            PriroraAssert.Assert(activeSession != null);

            // FinishInit is called after the base constructor has taken the channel ranges.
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

        internal sealed class SelectionTreeSymbolSite 
            : ConnectionLayoutSymbolSite<DomainAttributeSymbolSite>
        {
            internal SelectionTreeSymbolSite(
                UncompensatedSixteenInClassification activeSession)
                : base(activeSession)
            {
            }

            /// <summary>
            /// The only creation path shown, since the driver's constructor is private.
            /// </summary>
            protected override DeviceDriverBase ChangeMemory(
                DeviceDriverConstructionArgs activeSession)
            {
                return new DomainAttributeSymbolSite(activeSession);
            }
        }

        #endregion
    }
}
