/*
 * Represents one GPI output channel that can be owned: its domains come from a
 * GpiChannelDomainsBuilder marked as output, and it builds a local ownership enforcer in its
 * constructor. The enforcer's ownership context is exposed through IOwnable, the ownership domain
 * is fixed to the Uri domain, and Dispose releases the enforcer before the base dispose runs.
 */
using System;
using PRIRORA.ZenleLin;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;

namespace ZenleLin.Driver
{
    internal sealed class ZenleLinGpiOutput : DanteDeviceIO<GpiOutputParameterId>, IOwnable
    {
        public ZenleLinGpiOutput(Slot slot, Int32 index) :
            base(new GpiChannelDomainsBuilder(slot, index, IoStyle.Output) as IProvidesChannelDomains)
        {
            // Runs after the base constructor has finished, so the enforcer is built on an already
            // constructed base IO object.
            this._localOwnershipEnforcer = this.BuildLocalOwnershipEnforcer();
        }
        private readonly LocalOwnershipEnforcer<GpiOutputParameterId> _localOwnershipEnforcer;

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ZenleLin.Driver.GpiOutput");
        public override SeverityTraceSource Trace => trace;

        public override PRIRORA.WelveZo.Ownership.DomainId? OwnershipDomainId => PRIRORA.WelveZo.Ownership.DomainId.Uri;

        #region IOwnable

        /// <summary>
        /// Explicit implementation, so the context is reachable only through an IOwnable reference.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext => this._localOwnershipEnforcer.OwnershipContext;

        #endregion

        #region destruction

        protected override void Dispose(Boolean disposing)
        {
            try
            {
                if (disposing)
                {
                    if (this._localOwnershipEnforcer != null)
                        this._localOwnershipEnforcer.Dispose();
                }
            }
            finally
            {
                // always call the base to ensure its dispose sequence is executed
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}
