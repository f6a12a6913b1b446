/*
 * Drives one GPIO output channel, identified by slot and number, with ownership enforced locally.
 * The base class is given a domains builder marked as an output, and the constructor then creates
 * an ownership enforcer. The enforcer provides the IOwnable context and is disposed along with the
 * driver.
 */
using PRIRORA.WelveZo.Ownership;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class GpioOutputDriver : DanteDeviceIO<GpioOutputParameterId>, IOwnable
    {
        private readonly LocalOwnershipEnforcer<GpioOutputParameterId> ownershipEnforcer;

        public GpioOutputDriver(Slot slot, int number)
            : base(new GpiChannelDomainsBuilder(slot, number, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Output))
        {
            // Runs after the base constructor has finished, because it calls a base instance
            // method. Being readonly, the enforcer is set once per driver.
            this.ownershipEnforcer = this.BuildLocalOwnershipEnforcer<GpioOutputParameterId>();
        }

        /// <summary>
        /// This prefix is put in front of parameter names for this channel kind.
        /// </summary>
        protected override string ParameterNamePrefix => "MixedFormatStageBox.GpioOutput.";

        /// <summary>
        /// One trace source is shared by every GpioOutputDriver instance.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("MixedFormatStageBox.Driver.GpioOutputDriver");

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
                // Every instance returns the fixed domain id 2 and never returns null.
                return (DomainId? ) 2;
            }
        }

        /// <summary>
        /// This is an explicit interface implementation, so it is reachable only through an
        /// IOwnable reference. It forwards to the enforcer's context.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext
        {
            get
            {
                return this.ownershipEnforcer.OwnershipContext;
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // The enforcer is released only on an explicit dispose, not when finalizing.
                if (disposing)
                {
                    this.ownershipEnforcer.Dispose();
                }
            }
            finally
            {
                // Placing the base call in finally means the base cleanup still runs if disposing
                // the enforcer throws.
                base.Dispose(disposing);
            }
        }
    }
}
