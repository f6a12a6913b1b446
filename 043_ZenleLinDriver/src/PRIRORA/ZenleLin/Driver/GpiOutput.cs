/*
 * Represents one GPI output channel that can be owned, built in the transmit IO style. A local
 * ownership enforcer created in the constructor supplies the ownership context exposed through
 * IOwnable. The channel reports GpiOut as its ownership domain, and disposal releases the enforcer
 * before the base is disposed.
 */
using PRIRORA.WelveZo.Ownership;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;

namespace PRIRORA.ZenleLin.Driver;

internal sealed class GpiOutput : DanteDeviceIO<GpiOutputParameterId>, IOwnable
{
	private readonly LocalOwnershipEnforcer<GpiOutputParameterId> ownershipEnforcer;

	public GpiOutput(Slot slot, int index)
		: base(new PRIRORA.TempestDante.IODevice.Construction.GpiChannelDomainsBuilder(slot, index, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.TxStyle))
	{
		// This runs after the base constructor, so the enforcer is built for an instance whose
		// base IO setup has already run.
		ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
	}

	private static readonly SeverityTraceSource trace = new SeverityTraceSource("ZenleLin.Driver.GpiOutput");

	public override SeverityTraceSource Trace => trace;

	/// <summary>
	/// Always reports GpiOut, for every output channel.
	/// </summary>
	public override DomainId? OwnershipDomainId => DomainId.GpiOut;

	IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;

	/// <summary>
	/// The enforcer is disposed only on explicit disposal. The finally block makes sure
	/// base.Dispose still runs if the enforcer's Dispose throws.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		try
		{
			if (disposing)
			{
				ownershipEnforcer.Dispose();
			}
		}
		finally
		{
			base.Dispose(disposing);
		}
	}
}
