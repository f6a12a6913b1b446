/*
 * Sealed driver for the uncompensated 8-input, 8-output stage box, derived from
 * AssistantCollectionSymbolSite, so it inherits the parameter wiring and snapshot handling of that
 * base. It hides both the input and output count constants with 8 and builds channel ranges of 8
 * and 0 for the first range and 8 and 0 for the second. It calls FinishInit after base
 * construction. The nested ActivityStreamSymbolSite is a ConnectionLayoutSymbolSite that creates
 * the driver through its private constructor.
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
    /// An uncompensated eight in eight out Dante Stage Box device driver.
    /// </summary>
    [StageBoxDeviceContracts]
    [DeviceClassification(
        "8 I/O Dante Stage Box",
        isExternal: false)]
    [StageBoxSpecification(
        8,
        8,
        4,
        4)]
    internal sealed class MethodStackSymbolSite 
        : AssistantCollectionSymbolSite
    {
        /// <summary>
        /// The device model's input count.
        /// </summary>
        public new const ushort generatorCollection = 8;

        /// <summary>
        /// The device model's output count.
        /// </summary>
        public new const ushort activeMessage = 8;

        #region Private Data

        /// <summary>
        /// A static source, so every instance returns the same Trace.
        /// </summary>
        private static readonly SeverityTraceSource parentLock =
            new SeverityTraceSource(
                "DanteStageBox.Driver.Models.UncompensatedEightInOutDeviceDriver");

        /// <summary>
        /// Information-level source returned by InfoTrace.
        /// </summary>
        private static readonly SeverityTraceSource optionsCache =
            new SeverityTraceSource(
                "DanteStageBox.Driver.Models.UncompensatedEightInOutDeviceDriver(info)",
                SourceLevels.Information);

        /// <summary>
        /// The first range takes the input count and the second takes the output count, each with 0
        /// as its second value.
        /// </summary>
        private static readonly DanteChannelRanges captionCount =
            new DanteChannelRanges(
                new RangeSpecifier(generatorCollection, 0U),
                new RangeSpecifier(activeMessage, 0U));

        #endregion

        #region Constructors

        /// <summary>
        /// Initialises a new instance of the
        /// <see cref="MethodStackSymbolSite"/> type.
        /// </summary>
        /// <param name="activeSession">
        /// The device driver construction arguments.
        /// </param>
        private MethodStackSymbolSite(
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

        internal sealed class ActivityStreamSymbolSite : ConnectionLayoutSymbolSite<MethodStackSymbolSite>
        {
            /// <summary>
            /// The constructor is public here, while the other stage box factories declare theirs
            /// internal.
            /// </summary>
            public ActivityStreamSymbolSite(UncompensatedEightInOutClassification activeSession)
                : base(activeSession)
            {
            }

            /// <summary>
            /// Since the driver's constructor is private, this is the creation path shown.
            /// </summary>
            protected override DeviceDriverBase ChangeMemory(DeviceDriverConstructionArgs activeSession)
            {
                return new MethodStackSymbolSite(activeSession);
            }
        }

        #endregion
    }
}
