namespace PRIRORA.DanteStageBox.Driver
{
    using PRIRORA.DanteStageBox;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Class GpiInput.
    /// </summary>
    internal sealed class OptionsDesignerConditionSet : DanteDeviceIO<GpiInputParameterId>
    {
        /// <summary>
        /// The trace.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification = "Not used for a reason")]
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("DanteStageBox.Driver.GpiInput");

        /// <summary>
        /// Initializes a new instance of the <see cref="OptionsDesignerConditionSet"/> class.
        /// </summary>
        /// <param name="slot">The slot.</param>
        /// <param name="channel">The channel.</param>
        public OptionsDesignerConditionSet(Slot slot, int channel)
            : base(new GpiChannelDomainsBuilder(slot, channel, IoStyle.Logic))
        { 
        }

        /// <summary>
        /// Gets the trace.
        /// </summary>
        /// <value>The trace.</value>
        public override SeverityTraceSource Trace
        {
            // All instances share one static trace source, named for the logic input driver.
            get
            {
                return trace;
            }
        }
    }
}
