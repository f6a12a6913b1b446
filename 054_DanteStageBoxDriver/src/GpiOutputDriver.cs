/*
 * Driver for one GPI output channel. Its domains come from a GPI builder given the slot, the
 * channel index and the output style. Unlike the input driver, it reports the GPI ownership
 * domain. It also builds a local ownership enforcer, typed by the output parameter ids, and
 * exposes that enforcer's context through IOwnable. The enforcer is disposed in Dispose(true)
 * before the base disposal runs.
 */
using DanteStageBox.Driver;
using JetBrains.Annotations;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    internal sealed class GpiOutputDriver : DanteDeviceIO<GpiOutputParameterId>, IOwnable
    {
        #region Fields

        [NotNull]
        private readonly LocalOwnershipEnforcer<GpiOutputParameterId> ownershipEnforcer;

        #endregion

        #region Construction and destruction

        public GpiOutputDriver([NotNull] Slot slot, int channelIndex)
            : base(new GpiChannelDomainsBuilder(slot, channelIndex, IoStyle.Output))
        {
            // Built in the constructor body, so the base has already been constructed from the
            // domain builder when the enforcer is made from this driver.
            ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
        }

        #endregion

        #region Public properties

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("DanteStageBox.Driver.GpiOutput");

        public override SeverityTraceSource Trace => trace;

        #endregion

        #region Public overriden properties

        /// <summary>
        /// Ownership for GPI outputs is tracked under the GPI domain, while input channels report
        /// the Prirora domain.
        /// </summary>
        public override DomainId? OwnershipDomainId
            => DomainId.Gpi;

        #endregion

        #region IOwnable Members

        [NotNull]
        IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;

        #endregion

        #region Protected methods

        /// <summary>
        /// The finally block makes base disposal run even if disposing the enforcer throws; with
        /// disposing false, only the base runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // If disposing equals true, dispose all managed
                // and unmanaged resources.
                if (disposing)
                {
                    ownershipEnforcer.Dispose();
                }
            }
            finally
            {
                // Call base class implementation.
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}
