/*
 * Represents one GPI output on a slot as an ownable Dante device IO in the GPO domain. Its
 * constructor builds a local ownership enforcer, whose ownership context is exposed through
 * IOwnable. Disposing the output disposes that enforcer before the base cleanup.
 */
using PRIRORA.WelveZo.Ownership;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MadiBridge;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;

namespace MadiBridge.Driver {
	internal sealed class XmlFileLayoutDirectoryManager : DanteDeviceIO<GpiOutputParameterId>, IOwnable {
		private readonly LocalOwnershipEnforcer<GpiOutputParameterId> ownershipEnforcer;

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("MadiBridge.Driver.GpiOutput");

		public override SeverityTraceSource Trace => trace;

		public override DomainId? OwnershipDomainId => DomainId.Gpo;

		IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;

		public XmlFileLayoutDirectoryManager(Slot slot, int gpiNumber)
			: base((IProvidesChannelDomains)new GpiChannelDomainsBuilder(slot, gpiNumber, IoStyle.SixtyFourToOne)) {
			ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
		}

		protected override void Dispose(bool disposing) {
			// The finally block makes base cleanup run even if disposing the enforcer throws.
			try {
				// When disposing is false, as on a finalizer call, the enforcer is not touched.
				if (disposing) {
					ownershipEnforcer.Dispose();
				}
			}
			finally {
				base.Dispose(disposing);
			}
		}
	}
}
