/*
 * Represents one GPI output channel whose domains are built as output-style for a given slot and
 * index, and it reports the Gpi ownership domain. It creates a local ownership enforcer when
 * constructed and exposes that enforcer's context through IOwnable. Dispose releases the enforcer
 * before the base object.
 */
using PRIRORA.WelveZo.Ownership;
using PRIRORA.ZenleLin;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace ZenleLin.Driver
{
    internal sealed class ConfigOptionsEditorSerializer : DanteDeviceIO<GpiOutputParameterId>, IOwnable
    {
        private readonly LocalOwnershipEnforcer<GpiOutputParameterId> ownershipEnforcer;

        public ConfigOptionsEditorSerializer(Slot slot, int index)
            : base(new GpiChannelDomainsBuilder(slot, index, RoutingAssignerArgs.IoStyle.Output))
        {
            // One enforcer is created per channel, and both IOwnable.OwnershipContext and Dispose
            // use it.
            this.ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
        }

        /// <summary>
        /// The static source is shared by every GPI output instance.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ZenleLin.Driver.GpiOutput");

        public override SeverityTraceSource Trace
        {
            get { return trace; }
        }

        public override DomainId? OwnershipDomainId
        {
            get { return DomainId.Gpi; }
        }

        /// <summary>
        /// This is an explicit implementation, so the context can only be reached through an
        /// IOwnable reference.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext
        {
            get { return this.ownershipEnforcer.OwnershipContext; }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    this.ownershipEnforcer.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
