/*
 * One GPI output channel of a device slot. It builds its domains with GpiChannelDomainsBuilder in
 * outport style, places itself in the Control ownership domain, and owns a local ownership
 * enforcer. That enforcer is created once the base construction is done, and its context is
 * exposed only through the explicit IOwnable implementation. The enforcer lives as long as the
 * channel and is disposed before the base.
 */
using PRIRORA.ZenleLin;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;


namespace ZenleLin.Driver
{
  internal sealed class PathSite : DanteDeviceIO<GpiOutputParameterId>, IOwnable
  {
    private static readonly SeverityTraceSource TempestTraceSource = new SeverityTraceSource("ZenleLin.Driver.GpiOutput");
    public override SeverityTraceSource Trace { get { return TempestTraceSource; } }
    public override PRIRORA.WelveZo.Ownership.DomainId? OwnershipDomainId { get { return PRIRORA.WelveZo.Ownership.DomainId.Control; } }

    private readonly LocalOwnershipEnforcer<GpiOutputParameterId> _ownershipEnforcer;

    public PathSite(Slot parent, int ioIndex) : base(new GpiChannelDomainsBuilder(parent, ioIndex, IoStyle.Outport))
    {
      // Built here after the base constructor has run, so the extension works on a fully built
      // channel.
      _ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
    }

    #region IOwnable

    /// <summary>
    /// Explicit implementation, so the context can be reached only through an IOwnable reference.
    /// </summary>
    IOwnershipContext IOwnable.OwnershipContext { get { return _ownershipEnforcer.OwnershipContext; } }

    #endregion // IOwnable

    protected override void Dispose(bool disposing)
    {
      // The finally block makes sure base disposal still runs if disposing the enforcer throws.
      try
      {
        if (disposing)
        {
          _ownershipEnforcer.Dispose();
        }
      }
      finally
      {
        base.Dispose(disposing);
      }
    }
  }
}
