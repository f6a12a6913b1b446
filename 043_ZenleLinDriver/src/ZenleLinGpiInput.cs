/*
 * Represents one GPI input channel whose domains come from a GpiChannelDomainsBuilder for the
 * given slot and index, marked as input; unlike the GPI output it has no ownership handling, and
 * its trace source is shared by all inputs.
 */
using System;
using PRIRORA.ZenleLin;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;

namespace ZenleLin.Driver
{
    internal sealed class ZenleLinGpiInput : DanteDeviceIO<GpiInputParameterId>
    {
        public ZenleLinGpiInput(Slot slot, Int32 index) :
            base(new GpiChannelDomainsBuilder(slot, index, IoStyle.Input) as IProvidesChannelDomains)
        { }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ZenleLin.Driver.GpiInput");
        public override SeverityTraceSource Trace => trace;
    }
}
