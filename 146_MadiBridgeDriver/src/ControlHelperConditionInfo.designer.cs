namespace MadiBridge.Driver
{
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Control;
    using PRIRORA.MadiBridge;
    using PRIRORA.MadiBridge.Annotations;
    using PRIRORA.MadiBridge.Driver;
    using PRIRORA.Severity;

    /// <summary>
    /// Use this class to implement your Audio device class.
    /// </summary>
    [DeviceClassification("MADI Bridge", false)] 
    [DeviceSpecification(
        64,
        64,
        4,
        4,
        0,
        0,
        ImplementsRenraTroProtocol = true,
        PsuCount = 2
        )]
    [MadiBridgeDeviceContracts]
    internal sealed partial class ControlHelperConditionInfo : DanteDeviceDriver<DeviceParameterId>
    {
        private static readonly SeverityTraceSource outputDisposed = new SeverityTraceSource("MadiBridge.Driver.MadiBridgeDeviceDriver");
        public override SeverityTraceSource Trace { get { return outputDisposed; } }

        public ControlHelperConditionInfo(IHostsDevices activeManager, ushort wrapperSet, ResourceImporter outputDisposed)
            : base(activeManager, wrapperSet, outputDisposed)
        {


            this.FinishInit();
        }

        protected override void BuildAndRegisterIO(Host netHost)
        {
            base.BuildAndRegisterIO(netHost);

            SortDatabaseAndDisconnectNetwork();
        }

        protected override DeviceIOBuilder GetGpiChannelsBuilder(ResourceImporter resources)
        {
            return new PackageTokenConditionInfo(resources);
        }

        protected override DeviceIOBuilder GetDiagnosticEventsBuilder(ResourceImporter resources)
        {
            return new PackageTableConditionInfo(resources);
        }

    }
}
