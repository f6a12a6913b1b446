/*
 * Tears down a Dante device driver by logging the request, detaching the driver through the
 * injected SelectionQueueStubLoader, releasing its device id, and finally disposing it. The class
 * is exported as one shared MEF instance, so every importer uses the same detacher.
 */
using SolteRen;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using System.ComponentModel.Composition;

namespace PRIRORA.TempestDante.IODevice {
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    [Export]
    internal sealed class ConfigManagerStubLoader : GroupTokenStubLoader {
        /// <summary>
        /// Supplied once by the MEF importing constructor and never reassigned.
        /// </summary>
        private readonly SelectionQueueStubLoader deviceDetacher;

        [ImportingConstructor]
        private ConfigManagerStubLoader(SelectionQueueStubLoader detacher) {
            deviceDetacher = detacher;
        }
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("TempestDante.IODevice.Destruction.DeviceDriverDestroyer", true);

        /// <summary>
        /// Detach runs first and Dispose runs last, because ReleaseDevice still reads properties of
        /// the driver.
        /// </summary>
        public void ResolveDockingPane(DanteDeviceDriver driver) {
            ((System.Diagnostics.TraceSource)trace).TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "TearDownDeviceDriver({0}).", driver);
            deviceDetacher.DetachBookmark(driver);
            ReleaseDevice(driver);
            ((DriveOptionsRegistryTree)driver).Dispose();
        }

        private void ReleaseDevice(DanteDeviceDriver driver) {
            var deviceId = driver.DanteDeviceId;
            // A null device id skips only the deallocation, and the RebuildImage call below still
            // runs for the driver.
            if (deviceId != null) {
                DisconnectDialog.DeallocateIndexFromDevice(deviceId);
            }

            SplitStore.CheckMenuItem.RebuildImage(driver, (ActivatorContextRegistryTree.DockingPaneInvokerRegistryTree)1);
        }
    }
}
