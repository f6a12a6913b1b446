/*
 * Tears down a device driver in a fixed order. It logs the request, hands the driver to the shared
 * LineEventArgsConditionSet to detach it from ConMon, metering and channel subscriptions, removes
 * it from the global hosted-devices collection, and disposes it. Disposal comes last, after every
 * step that still reads the driver.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.WelveZo.Device;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice
{
    [Export,
     PartCreationPolicy (CreationPolicy.Shared)]
    sealed class ComponentHelperConditionSet
    {
        private readonly LineEventArgsConditionSet disintegrator;

        [ImportingConstructor]
        ComponentHelperConditionSet ( LineEventArgsConditionSet disintegrator)
        {
            this.disintegrator = disintegrator;
        }

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource (name: "TempestDante.IODevice.Destruction.DeviceDriverDestroyer");

        public void DeleteStore (DanteDeviceDriver deviceDriver)
        {
            traceSource.TraceEvent (eventType: TraceEventType.Information, id: 0, format: "TearDownDeviceDriver({0}).", args: deviceDriver);

            // The detach step runs before the host removal, so the driver is still registered
            // while its ConMon, metering and subscription links are cleared.
            disintegrator.DeleteStore (deviceDriver);

            RemoveFromHostedDevices (deviceDriver);
            deviceDriver.Dispose();
        }

        private void RemoveFromHostedDevices (DanteDeviceDriver deviceDriver)
        {
            DevicesHost.Instance.HostedDevices.Remove (item: deviceDriver, removalPolicy: DeviceCollection.RemovalPolicy.AllowAbandon);
        }
    }
}
