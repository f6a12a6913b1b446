/*
 * Represents one GPI output channel of a slot, built as a receive-style GPI channel and made
 * ownable. A local ownership enforcer created at construction supplies the IOwnable context, and
 * every instance reports the GpioOut ownership domain.
 */
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MadiBridge;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;


namespace MadiBridge.Driver
{
	internal sealed class GpiOutputDeviceIO: DanteDeviceIO<GpiOutputParameterId>, IOwnable
	{
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("MadiBridge.Driver.GpiOutput");
		
		private readonly LocalOwnershipEnforcer<GpiOutputParameterId> ownershipEnforcer;

		public override SeverityTraceSource Trace
		{
			get { return trace; }
		}
    
    public override DomainId? OwnershipDomainId
    {
      get { return DomainId.GpioOut; }
    }

    IOwnershipContext IOwnable.OwnershipContext
    {
      get { return ownershipEnforcer.OwnershipContext; }
    }

    public GpiOutputDeviceIO(Slot slot, int gpiNumber) : 
			base(new GpiChannelDomainsBuilder(slot, gpiNumber, IoStyle.Rx))
		{
			// Runs after the base constructor has completed, so the enforcer is built from a fully
			// constructed base device IO.
			ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
		}
		

    protected override void Dispose(bool disposing)
    {
      // The finally block makes base disposal run even if disposing the enforcer throws. When
      // disposing is false, the enforcer is left untouched.
      try
      {
        if (disposing)
          ownershipEnforcer.Dispose();
      }
      finally
      {
        base.Dispose(disposing);
      }
    }
  }
}
