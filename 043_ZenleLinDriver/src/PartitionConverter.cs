/*
 * Represents a writable GPI output channel whose domains come from a GpiChannelDomainsBuilder for
 * the given slot and channel modulo. It holds a local ownership enforcer created in the
 * constructor. The explicit IOwnable implementation exposes that enforcer's ownership context, the
 * ownership domain is User01, and the enforcer is disposed before the base class.
 */
using System.Diagnostics;

using PRIRORA.ZenleLin;
using PRIRORA.ZenleLin.Driver;
using PRIRORA.ZenleLin.Driver.Construction;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;

namespace ZenleLin.Driver
{
    internal sealed class PartitionConverter : DanteDeviceIO<GpiOutputParameterId>, IOwnable
    {
        private readonly LocalOwnershipEnforcer<GpiOutputParameterId> _ownershipEnforcer;

        public PartitionConverter(Slot slot, int channelModulo) : base(new GpiChannelDomainsBuilder(slot, channelModulo, IoStyle.Write))
        {
            // Built from this instance, so it can only be created after the base constructor has
            // run.
            _ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
        }

        private static readonly SeverityTraceSource _trace = new SeverityTraceSource("ZenleLin.Driver.GpiOutput");
        public override SeverityTraceSource Trace { get { return _trace; } }

        public override DomainId? OwnershipDomainId { get { return DomainId.User01; } }

        IOwnershipContext IOwnable.OwnershipContext { get { return _ownershipEnforcer.OwnershipContext; } }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // The enforcer is released only on explicit disposal, and finally guarantees base
                // disposal still happens.
                if (disposing)
                    _ownershipEnforcer.Dispose();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
