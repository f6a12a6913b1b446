namespace MadiBridge.Driver
{
    using PRIRORA.MadiBridge;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.Severity;
    using PRIRORA.IODevice.Control;

    /// <summary>
    /// Use this class to implement your GPI Input class.
    /// </summary>
    internal sealed class ClientTreeConditionInfo : DanteDeviceIO<GpiInputParameterId>
    {
        private static readonly SeverityTraceSource outputDisposed = new SeverityTraceSource("MadiBridge.Driver.GpiInput");
        public override SeverityTraceSource Trace { get { return outputDisposed; } }
     
        public ClientTreeConditionInfo(Slot activeManager, int wrapperSet, ParameterRangeBuilder outputDisposed)
            : base(new GpiChannelDomainsBuilder(activeManager, wrapperSet, IoStyle.RX), outputDisposed)
        {
        }
    }
}
