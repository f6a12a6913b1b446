/*
 * Represents one numbered GPIO output channel on a slot as a Dante device IO object whose
 * parameters use GPIO output ids, placed in the GPI ownership domain with local ownership
 * enforcement. The constructor gives the base class a GPI channel domains builder for the slot and
 * number, using the Multiple IO style. It then builds a local ownership enforcer from the finished
 * object. That enforcer supplies the ownership context exposed through IOwnable, and it is
 * disposed before base disposal on the managed path.
 */
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.MixedFormatStageBox;

using PRIRORA.MixedFormatStageBox.Driver;


namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class BookmarkInfoGroupAttribute : DanteDeviceIO<GpioOutputParameterId>, IOwnable
    {
        // This object is used to report errors and dump debug information.
        private static readonly SeverityTraceSource DriverTrace = new SeverityTraceSource(@"MixedFormatStageBox.Driver" +
            @".GpioOutputDriver");
        private readonly LocalOwnershipEnforcer<GpioOutputParameterId> ownershipEnforcer;
        public BookmarkInfoGroupAttribute(Slot slot, int number)
            : base(new GpiChannelDomainsBuilder(slot, number, RoutingAssignerArgs.IoStyle.Multiple))
        {
            // The enforcer is built from this object, so it can only be created after the base
            // constructor has run; this is the only place the readonly field is set.
            ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
        }
        public override SeverityTraceSource Trace
        {
            get
            {
                return DriverTrace;
            }
        }

        public override DomainId? OwnershipDomainId
        {
            get
            {
                return DomainId.Gpi;
            }
        }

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
                // The enforcer is released only on the managed path, while the finally block still
                // runs base disposal if releasing it throws.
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
