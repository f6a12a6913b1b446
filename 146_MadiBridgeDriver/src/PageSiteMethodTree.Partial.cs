/*
 * Represents a GPI input channel; its constructor passes the slot, the index and the Input style
 * to a GpiChannelDomainsBuilder for the base, and it logs to its own shared trace source.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.MadiBridge;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace MadiBridge.Driver
{
    internal sealed class GpiInput : DanteDeviceIO<GpiInputParameterId>
    {
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("MadiBridge.Driver.GpiInput");

        public override SeverityTraceSource Trace => TraceSource;

        public GpiInput(Slot slot, int index) : base(new GpiChannelDomainsBuilder(slot, index, IoStyle.Input))
        {
        }
    }
}
