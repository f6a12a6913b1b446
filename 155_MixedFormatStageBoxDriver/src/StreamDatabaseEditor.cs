/*
 * Represents one ownable output channel. The constructor builds its domains from the slot and
 * number as an output, then creates a local ownership enforcer whose context is exposed through
 * IOwnable. Dispose releases the enforcer before the base disposal runs.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.Severity;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class StreamDatabaseEditor
        : DanteDeviceIO<GpioOutputParameterId>, IOwnable
    {
        public StreamDatabaseEditor(Slot slot, int number)
            : base(new GpiChannelDomainsBuilder(slot, number, IoStyle.Output))
        {
            ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
        }

        public override SeverityTraceSource Trace => trace;
        /// <summary>
        /// Every instance reports the GPI ownership domain, whatever its number.
        /// </summary>
        public override PRIRORA.WelveZo.Ownership.DomainId? OwnershipDomainId => PRIRORA.WelveZo.Ownership.DomainId.GpiDomain;
        IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;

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
                // The finally block makes base disposal run even if disposing the enforcer throws.
                base.Dispose(disposing);
            }
        }

        private readonly LocalOwnershipEnforcer<GpioOutputParameterId> ownershipEnforcer;
        /// <summary>
        /// The trace source is static, so all instances write to one source.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("MixedFormatStageBox.Driver.GpioOutputDriver");
    }
}
