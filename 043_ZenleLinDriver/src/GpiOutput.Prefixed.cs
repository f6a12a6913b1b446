using PRIRORA.Severity;
using PRIRORA.ZenleLin;
using PRIRORA.ZenleLin.Driver.Construction;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;

namespace PRIRORA.ZenleLin.Driver
{
    internal sealed class GpiOutput : DanteDeviceIO<GpiOutputParameterId>, IOwnable
    {
        private readonly LocalOwnershipEnforcer<GpiOutputParameterId> ownershipEnforcer;

        public GpiOutput(Slot slot, int index)
            : base(new GpiChannelDomainsBuilder(slot, index, IoStyle.Output))
        {
            ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
        }

        protected override string ParameterNamePrefix => "ZenleLin.GpioOutput.";

        private static readonly SeverityTraceSource TraceSource =
            new SeverityTraceSource("ZenleLin.Driver.GpiOutput");

        public override SeverityTraceSource Trace
        {
            get { return TraceSource; }
        }

        public override DomainId? OwnershipDomainId
        {
            get { return DomainId.Gpo; }
        }

        IOwnershipContext IOwnable.OwnershipContext
        {
            get { return ownershipEnforcer.OwnershipContext; }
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
                base.Dispose(disposing);
            }
        }
    }
}
