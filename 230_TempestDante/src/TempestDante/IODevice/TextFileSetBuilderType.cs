/*
 * Tears a Dante device driver down in three steps. It disintegrates the driver from the connection
 * environment through LineEditorBuilderType, removes it from the inherited ViewConnection's hosted
 * devices with the DisposeDevice policy, and then disposes it.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class TextFileSetBuilderType : WindowSiteBuilderType
    {
        private readonly LineEditorBuilderType disintegrator;

        [ImportingConstructor]
        private TextFileSetBuilderType(LineEditorBuilderType deviceDisintegrator)
        {
            disintegrator = deviceDisintegrator;
        }

        private static readonly SeverityTraceSource tracer = new SeverityTraceSource("TempestDante.IODevice.Destruction.DeviceDriverDestroyer", warnOnTracingSwitchNotBeingFound: true);

        public void RegisterReference(DanteDeviceDriver deviceDriver)
        {
            tracer.TraceEvent(TraceEventType.Information, 0, "TearDownDeviceDriver({0}).", deviceDriver);

            // Disintegration runs first, while the driver is still intact, because those steps
            // read its name, Dante id and ConMon host.
            disintegrator.SearchDevice(deviceDriver);

            RemoveFromHostedDevices(deviceDriver);

            deviceDriver.Dispose();
        }

        private void RemoveFromHostedDevices(DanteDeviceDriver deviceDriver)
        {
            ViewConnection.HostedDevices.Remove(deviceDriver, PRIRORA.IODevice.DeviceCollection.RemovalPolicy.DisposeDevice);
        }
    }
}
