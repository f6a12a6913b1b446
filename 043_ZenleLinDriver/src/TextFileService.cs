/*
 * Represents a readable GPI input channel whose domains come from a GpiChannelDomainsBuilder for
 * the given slot and channel modulo. Unlike the output channel, it has no ownership enforcer and
 * adds only a static trace source.
 */
using System.Diagnostics;

using PRIRORA.ZenleLin;
using PRIRORA.ZenleLin.Driver;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace ZenleLin.Driver
{
    internal sealed class TextFileService : DanteDeviceIO<GpiInputParameterId>
    {
        public TextFileService(Slot slot, int channelModulo) : base(new GpiChannelDomainsBuilder(slot, channelModulo, IoStyle.Read)) { }

        private static readonly SeverityTraceSource _trace = new SeverityTraceSource("ZenleLin.Driver.GpiInput");
        public override SeverityTraceSource Trace { get { return _trace; } }
    }
}
