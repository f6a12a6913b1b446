/*
 * GPIO output IODevice for one slot position, built on the Dante device IO base with GPI channel
 * domains marked as Dante output channels. It places itself in the bools-and-ints ownership
 * domain. It owns a local ownership enforcer created at construction, exposes that enforcer's
 * context through IOwnable and disposes it along with the device.
 */
using DanteDotNet.Diagnostics;

using PRIRORA.WelveZo.Ownership;

using PRIRORA.IODevice.Control;

using NetworkTypes.RoutingAssignerArgs;

using PRIRORA.Severity;

using SolraLor;
using SolraLor.Domains;
using PRIRORA.TempestDante;
using TempestDante.IODevice;
using TempestDante.IODevice.Construction;
using TempestDante.IODevice.Ownership;

namespace PRIRORA.DanteStageBox.Driver
{
    /// <summary>
    /// Stagebox GPIO output IODevice driver.
    /// </summary>
    internal sealed class SolutionTable : DanteDeviceIO<GpiOutputParameterId>, IOwnable
    {
        #region Private fields

        private readonly LocalOwnershipEnforcer<GpiOutputParameterId> ownershipEnforcer;
        #endregion

        public SolutionTable(Slot slot, int index, ParameterRangeBuilder rangeBuilder)
            : base(
                new GpiChannelDomainsBuilder(
                    slot,
                    index,
                    IoStyle.DanteOutputChannel),
                rangeBuilder)
        {
            // Created from this instance once the base constructor has run, and kept until
            // Dispose.
            ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
        }

        #region IODevice.IODevice overrides

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("DanteStageBox.Driver.GpiOutput");

        public override SeverityTraceSource Trace
        {
            get
            {
                return trace;
            }
        }

        public override DomainId? OwnershipDomainId
        {
            get
            {
                return DomainId.BoolsAndIntsDomainId;
            }
        }

        /// <summary>
        /// Explicit, so the context is only reachable through an IOwnable reference.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext
        {
            get
            {
                return ownershipEnforcer.OwnershipContext;
            }
        }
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
                // Runs in finally, so the base is disposed even when the enforcer's Dispose
                // throws.
                base.Dispose(disposing);
            }
        }
        #endregion // IODevice.IODevice overrides

    }
}
