using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;


namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Provide IO parameter and driver behaviour for a DanteStageBox.
    /// </summary>
    [SuppressMessage(
        "Microsoft.Maintainability",
        "CA1506:AvoidExcessiveClassCoupling")]
    [SuppressMessage(
        "CodeQuality", 
        "IDE0079:Remove unnecessary suppression", 
        Justification = "Reported as an unnecessary suppression but it is necessary (see CA1506 above).")]
    internal sealed class GpiInput : DanteDeviceIO
    {
        #region Constants and Fields

        /// <summary>
        /// Returned by GetRenraTroDeviceParametersBuilder; nothing in this class assigns it.
        /// </summary>
        private IBuildsRenraTroDeviceParameters m_ionInfoList;

        #endregion

        #region  Private static fields

        /// <summary>
        /// Shared by every GPI input instance.
        /// </summary>
        private static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource("DanteStageBox.Driver.GpiInput");

        #endregion

        #region  Private constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GpiInput"/> class.
        /// </summary>
        /// <param name="slot">The slot.</param>
        /// <param name="index">The index.</param>
        public GpiInput([NotNull] Slot slot, int index)
            : base(
                new GpiChannelDomainsBuilder(
                    slot,
                    index,
                    PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Dynamic))
        {
            // This runs after the base constructor, which has already received the slot.
            PriroraAssert.Assert(slot != null);
        }

        #endregion

        #region CommonIODevice overrides

        /// <summary>
        /// Gets the common parameter name prefix.
        /// </summary>
        [NotNull]
        protected override string ParameterNamePrefix => "DanteStageBox.GpioInput.";

        /// <summary>
        /// Gets the builder for all the user settable parameters of the network object.
        /// </summary>
        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return m_ionInfoList;
        }

        /// <summary>
        ///     Gets the trace object.
        /// </summary>
        public override SeverityTraceSource Trace => s_trace;

        #endregion
    }
}
