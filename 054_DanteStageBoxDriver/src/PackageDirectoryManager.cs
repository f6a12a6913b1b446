/*
 * Drives one GPI output of a stage box. The base is built from GPI channel domains in the output
 * style, and a local ownership enforcer is created for it and exposed through IOwnable. The
 * enforcer is disposed ahead of the base, and ownership uses the Gpo domain.
 */
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    internal sealed class GpiOutputDriver : DanteDeviceIO<GpiOutputParameterId>, IOwnable
    {
        static readonly SeverityTraceSource traceSource = new("DanteStageBox.Driver.GpiOutput");
        readonly LocalOwnershipEnforcer<GpiOutputParameterId> ownershipEnforcer;

        /// <summary>
        /// Built with the output I/O style, unlike the logic input.
        /// </summary>
        public GpiOutputDriver(Slot slot, int channelIndex) :
            base(
                new GpiChannelDomainsBuilder(
                    slot,
                    channelIndex,
                    IoStyle.Output))
        {
            ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
        }

        protected override string ParameterNamePrefix => "DanteStageBox.GpioOutput.";

        public override SeverityTraceSource Trace => traceSource;

        IOwnershipContext IOwnable.OwnershipContext => ownershipEnforcer.OwnershipContext;

        public override DomainId? OwnershipDomainId => DomainId.Gpo;

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Managed teardown only, and the finally block runs base disposal even when the
                // enforcer's disposal throws.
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
    }
}
