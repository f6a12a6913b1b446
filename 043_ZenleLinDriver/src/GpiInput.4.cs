/*
 * Represents one GPI input channel of a slot as a Dante device I/O whose parameters are keyed by
 * GpiInputParameterId. The constructor hands the slot and index to a GPI channel domains builder
 * marked as input, and Trace returns one static source shared by every input.
 */
namespace ZenleLin.Driver
{
    using PRIRORA.ZenleLin;
    using PRIRORA.IODevice.Control;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;

    internal sealed class GpiInput : DanteDeviceIO<GpiInputParameterId>
    {
        public GpiInput(Slot slot, int index, ParameterRangeBuilder parameterRangeBuilder)
            : base(new GpiChannelDomainsBuilder(slot, index, IoStyle.Input), parameterRangeBuilder)
        {
        }

        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("ZenleLin.Driver.GpiInput");

        public override SeverityTraceSource Trace
        {
            get
            {
                return TraceSource;
            }
        }
    }
}
