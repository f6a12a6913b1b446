namespace MadiBridge.Driver
{
    using System.ComponentModel.Composition;

    using PRIRORA.MadiBridge;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    
    using PRIRORA.TempestDante.IODevice.Ownership;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.WelveZo.Ownership;
    using PRIRORA.Severity;
    using PRIRORA.IODevice.Control;

    /// <summary>
    /// Use this class to implement your GPI Output class.
    /// </summary>
    internal sealed class ReferenceConditionInfo : DanteDeviceIO<GpiOutputParameterId>, IOwnable
    {
        private static readonly SeverityTraceSource outputDisposed = new SeverityTraceSource("MadiBridge.Driver.GpiOutput");
        public override SeverityTraceSource Trace { get { return outputDisposed; } }

        private readonly LocalOwnershipEnforcer<GpiOutputParameterId> logLength;

        public ReferenceConditionInfo(Slot activeManager, int wrapperSet, ParameterRangeBuilder outputDisposed)
         : base(new GpiChannelDomainsBuilder(activeManager, wrapperSet, IoStyle.TX), outputDisposed)
        {
            this.logLength = this.BuildLocalOwnershipEnforcer();
        }

        public override DomainId? OwnershipDomainId
        {
            get { return DomainId.GPO; }
        }

        IOwnershipContext IOwnable.OwnershipContext
        {
            get { return this.logLength.OwnershipContext; }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    this.logLength.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
