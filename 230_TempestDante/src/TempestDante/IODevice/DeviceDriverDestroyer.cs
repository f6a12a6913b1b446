namespace PRIRORA.TempestDante.IODevice
{
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante.IODevice;

    /// <summary>
    /// Centrally manages freeing up of all device driver resources.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class DeviceDriverDestroyer
    {
        private readonly DeviceDriverDisintegrator disintegrator;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceDriverDestroyer"/> class.
        /// </summary>
        /// <param name="disintegrator"> Disintegrates device drivers before they are destroyed. </param>
        [ImportingConstructor]
        private DeviceDriverDestroyer(DeviceDriverDisintegrator disintegrator)
        {
            this.disintegrator = disintegrator;
        }
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("TempestDante.IODevice.Destruction.DeviceDriverDestroyer");

        /// <summary>
        /// Destroy the factory-produced <paramref name="deviceDriver"/>.
        /// </summary>
        public void TearDownDeviceDriver(DanteDeviceDriver deviceDriver)
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "TearDownDeviceDriver({0}).", deviceDriver);
            // Disintegration runs first, while the driver is still hosted and undisposed, so the
            // services can read its id and name.
            disintegrator.DisintegrateDevice(deviceDriver);
            RemoveFromHost(deviceDriver);
            deviceDriver.Dispose();
        }

        #region Methods

        private void RemoveFromHost(DanteDeviceDriver deviceDriver)
        {
            // DoNotDispose because the driver is disposed explicitly right after, so it is
            // disposed once.
            DevicesHost.Instance.HostedDevices.Remove(deviceDriver, PRIRORA.IODevice.DeviceCollection.RemovalPolicy.DoNotDispose);
        }
        #endregion
    }
}
