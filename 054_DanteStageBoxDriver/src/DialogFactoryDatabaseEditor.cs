namespace PRIRORA.DanteStageBox.Driver
{
    using PRIRORA.DanteStageBox;
    using PRIRORA.DanteStageBox.Driver.Construction;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;

    /// <summary>
    /// The GPI input.
    /// </summary>
    internal sealed class DialogFactoryDatabaseEditor : DanteDeviceIO<GpiInputParameterId>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DialogFactoryDatabaseEditor"/> class. 
        /// Builds GpiInput from the specified arguments.
        /// </summary>
        /// <param name="slot">
        /// The slot.
        /// </param>
        /// <param name="channelNumber">
        /// The channel number.
        /// </param>
        public DialogFactoryDatabaseEditor(Slot slot, int channelNumber)
            : base(new GpiChannelDomainsBuilder(slot, channelNumber, IoStyle.FixedInput))
        {
        }

        /// <summary>
        /// The trace.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("DanteStageBox.Driver.GpiInput");

        /// <summary>
        /// Gets trace.
        /// </summary>
        public override SeverityTraceSource Trace => trace;
    }
}
