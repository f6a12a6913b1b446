/*
 * A GPI output channel device I/O, built like the input channel but with the Output style, that
 * also takes part in local ownership. It builds a LocalOwnershipEnforcer when constructed, exposes
 * that enforcer's context through IOwnable, reports GpiOwnership as its ownership domain, and
 * disposes the enforcer before the base class on disposal.
 */
#region

using PRIRORA.WelveZo.Ownership;
using PRIRORA.MadiBridge;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.Severity;

#endregion

namespace MadiBridge.Driver
{
    internal sealed class DatabaseOptionsDatabaseEditor : DanteDeviceIO<GpiOutputParameterId>, IOwnable
    {
        #region Readonly & Static Fields

        private readonly LocalOwnershipEnforcer<GpiOutputParameterId> ownershipEnforcer;

        #endregion

        #region Overrides

        public override SeverityTraceSource Trace => trace;
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("MadiBridge.Driver.GpiOutput");

        #endregion

        #region Ctor

        public DatabaseOptionsDatabaseEditor(PRIRORA.SolraLor.Domains.Slot slot, int index)
            : base(
                new GpiChannelDomainsBuilder(slot, index, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Output))
        {
            // Assigned once here; this enforcer is the only source of the ownership context
            // returned through IOwnable below.
            ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
        }

        #endregion

        #region IOwnable Members

        public override DomainId? OwnershipDomainId => DomainId.GpiOwnership;
        IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;

        #endregion

        #region Private Methods

        protected override void Dispose(bool disposing)
        {
            // The finally makes base disposal run even if disposing the enforcer throws; the
            // enforcer is released only when disposing is true.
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

        #endregion
    }
}
