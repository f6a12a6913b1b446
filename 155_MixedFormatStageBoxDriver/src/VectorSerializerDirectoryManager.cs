/*
 * Defines a Dante device IO for a GPIO output channel that can be owned. It builds its domains the
 * same way as ActivitySiteDirectoryManager and creates a local ownership enforcer in its
 * constructor. It exposes the enforcer's context through IOwnable, reports the MixedFormatStageBox
 * ownership domain, and disposes the enforcer before the base.
 */
using PRIRORA.WelveZo.Ownership;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    sealed internal class VectorSerializerDirectoryManager : DanteDeviceIO<GpioOutputParameterId>, IOwnable
    {
        readonly LocalOwnershipEnforcer<GpioOutputParameterId> ownershipEnforcer;

        #region Construction

        public VectorSerializerDirectoryManager(Slot slot, int number)
            : base(new GpiChannelDomainsBuilder(slot, number, RoutingAssignerArgs.IoStyle.GpioOutput))
        {
            // This runs after the base constructor, so the field is still null while the base
            // constructor executes.
            ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
        }

        #endregion

        #region Private Fields

        static readonly SeverityTraceSource trace = new SeverityTraceSource("MixedFormatStageBox.Driver.GpioOutputDriver");

        #endregion

        #region Public Properties

        public override SeverityTraceSource Trace { get { return trace; } }

        public override DomainId? OwnershipDomainId { get { return DomainId.MixedFormatStageBox; } }

        #endregion

        #region IOwnable

        /// <summary>
        /// This is an explicit implementation, reachable only through an IOwnable reference.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext
        {
            get { return ownershipEnforcer.OwnershipContext; }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// The enforcer is disposed only when disposing is true. The finally block makes
        /// base.Dispose run even if disposing the enforcer throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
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
