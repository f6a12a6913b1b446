/*
 * Driver for a single GPI output. Its domains are built from the slot and number with the Feedback
 * I/O style. The constructor builds a local ownership enforcer typed on the GPI output parameter
 * ids and exposes its context through IOwnable. The ownership domain is BroadcastControl rather
 * than the StageBoxControl used by transmitted audio channels. Dispose releases the enforcer
 * before disposing the base device I/O.
 */
using PRIRORA.SolteRen.Browsing;
using PRIRORA.DanteStageBox.Driver.Construction;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice.Construction;
using PRIRORA.IODevice.Control;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;

namespace PRIRORA.DanteStageBox.Driver
{
    internal sealed class GpiOutputDriver : DanteDeviceIO<GpiOutputParameterId>, IOwnable
    {
        private readonly LocalOwnershipEnforcer<GpiOutputParameterId> ownershipEnforcer;

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("DanteStageBox.Driver.GpiOutput");

        public GpiOutputDriver(Slot slot,
            int number,
            ParameterRangeBuilder parameterRangeBuilder)
            : base(new GpiChannelDomainsBuilder(slot, number, NetworkTypes.RoutingAssignerArgs.IoStyle.Feedback), parameterRangeBuilder)
        {
            // The enforcer is built after the base constructor has set up the domains and
            // parameters of this output.
            ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
        }
        #region Overrides of Hardware
        
        public override SeverityTraceSource Trace => trace;

        #endregion

        #region Implementation of IOwnable

        /// <summary>
        /// Reports BroadcastControl as this output's ownership domain.
        /// </summary>
        public override DomainId? OwnershipDomainId => DomainId.BroadcastControl;

        IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;

        protected override void Dispose(bool disposing)
        {
            // The try/finally ensures base.Dispose still runs if disposing the enforcer throws.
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

        #endregion
    }
}
