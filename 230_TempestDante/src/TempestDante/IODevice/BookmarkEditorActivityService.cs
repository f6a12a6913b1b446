/*
 * Destroys a hosted Dante device driver in three ordered steps: the injected
 * AssemblyActivityService tears down its devices and registration, the driver is removed from
 * AttachQueue.HostedDevices without disposal, and only then is it disposed here.
 */
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using System.Diagnostics;

namespace PRIRORA.TempestDante.IODevice
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class BookmarkEditorActivityService : FunctionInvokerActivityService
    {
        private readonly AssemblyActivityService
            deviceDriverDisintegrator;

        [ImportingConstructor]
        private BookmarkEditorActivityService(AssemblyActivityService disintegrator)
        {
            this.deviceDriverDisintegrator = disintegrator;
        }

        private static readonly SeverityTraceSource
            trace =
                new SeverityTraceSource("TempestDante.IODevice.Destruction.DeviceDriverDestroyer");

        public void SelectAspect(DanteDeviceDriver danteDeviceDriver)
        {
            trace.TraceEvent(TraceEventType.Information, 0,
                "TearDownDeviceDriver({0}).",
                danteDeviceDriver);
            deviceDriverDisintegrator.LoadActivity(danteDeviceDriver);
            RemoveFromHost(danteDeviceDriver);
            // Disposing last means the teardown and removal above still work with a live driver.
            danteDeviceDriver.Dispose();
        }

        private void RemoveFromHost(DanteDeviceDriver danteDeviceDriver)
        {
            // DoNotDispose keeps the collection from disposing the driver, since SelectAspect
            // disposes it right after.
            AttachQueue.HostedDevices.Remove(danteDeviceDriver, DeviceCollection.RemovalPolicy.DoNotDispose);
        }
    }
}
