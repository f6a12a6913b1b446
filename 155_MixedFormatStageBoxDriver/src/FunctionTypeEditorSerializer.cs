/*
 * Builds an ownable GPIO output channel whose base gets domains made with the Indexed I/O style.
 * It reports the Audio ownership domain, and a local ownership enforcer created in the constructor
 * supplies the IOwnable context. Disposal releases the enforcer before the base.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class FunctionTypeEditorSerializer : DanteDeviceIO<GpioOutputParameterId>, IOwnable
    {
        public FunctionTypeEditorSerializer(Slot slot, int number) : base(new GpiChannelDomainsBuilder(slot, number, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Indexed))
        {
            // Runs after the base constructor, so the enforcer is built against a fully
            // constructed base. The readonly field can only be assigned here.
            ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("MixedFormatStageBox.Driver.GpioOutputDriver");

        private readonly LocalOwnershipEnforcer<GpioOutputParameterId> ownershipEnforcer;

        public override SeverityTraceSource Trace { get { return trace; } }

        public override PRIRORA.WelveZo.Ownership.DomainId? OwnershipDomainId { get { return PRIRORA.WelveZo.Ownership.DomainId.Audio; } }

        IOwnershipContext IOwnable.OwnershipContext { get { return ownershipEnforcer.OwnershipContext; } }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                    ownershipEnforcer.Dispose();
            }
            finally
            {
                // Placed in finally so that the base is disposed even when the enforcer's Dispose
                // throws.
                base.Dispose(disposing);
            }
        }
    }
}
