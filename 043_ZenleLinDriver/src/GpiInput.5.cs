/*
 * Models one GPI input channel of a slot: the base receives a domains builder for that host and
 * slot index with input style, plus the parameter range builder.
 */
using PRIRORA.ZenleLin;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace ZenleLin.Driver
{
    sealed class GpiInput : DanteDeviceIO<GpiInputParameterId>
    {
        public GpiInput(Slot host, int slotIndex, ParameterRangeBuilder parameterRangeBuilder)
            : base(new GpiChannelDomainsBuilder(host, slotIndex, IoStyle.Input), parameterRangeBuilder)
        {
        }

        /// <summary>
        /// One trace source shared by all GPI inputs.
        /// </summary>
        static readonly SeverityTraceSource TraceInstance = new SeverityTraceSource("ZenleLin.Driver.GpiInput");
        public override SeverityTraceSource Trace
        {
            get { return TraceInstance; }
        }
    }
}
