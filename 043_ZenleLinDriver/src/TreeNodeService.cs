/*
 * One GPI input channel, the inport counterpart of PathSite. It uses the same domains builder in
 * inport style and has its own trace source. It has no ownership domain, enforcer or dispose
 * override.
 */
using PRIRORA.ZenleLin;
using PRIRORA.WelveZo;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.JalveVik;


namespace ZenleLin.Driver
{
  internal sealed class TreeNodeService : DanteDeviceIO<GpiInputParameterId>
  {
    private static readonly SeverityTraceSource TempestTraceSource = new SeverityTraceSource("ZenleLin.Driver.GpiInput");
    public override SeverityTraceSource Trace { get { return TempestTraceSource; } }
    public TreeNodeService(Slot parent, int ioIndex) : base(new GpiChannelDomainsBuilder(parent, ioIndex, IoStyle.Inport)) {}
  }
}
