/*
 * Reacts to a routing device that closes because of a sample-rate change: it stops that device's
 * keepalive and marks its drivers offline. The keepalive server comes from the client passed to
 * DisposeTemplate. StreamFactoryStubLoader calls DisposeTemplate with the current ConMon client
 * whenever that client changes, so a null client clears it.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.Routing;
using SolteRen.Routing.State;
using SolteRen.Routing;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Hooks up the Dante device of this process as
    /// a consequence of its creation.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(AspectTreeStubLoader))]
    internal sealed class RegistryOptionsStubLoader : RoutingDevicesConfigComponent, AspectTreeStubLoader
    {
        private readonly DeviceDriverLookup deviceDriverLookup;
        /// <summary>
        /// Null until a client with a keepalive server is supplied.
        /// </summary>
        private KeepaliveServer keepaliveServer;

        [ImportingConstructor]
        private RegistryOptionsStubLoader(DeviceDriverLookup lookup)
        {
            this.deviceDriverLookup = lookup;
        }


        protected override void HandleDeviceClosingDueToSampleRateChange (RoutingDevice routingDevice)
        {
            // Without a keepalive server nothing is done, so the drivers also keep their current
            // network status.
            if (this.keepaliveServer == null)
            {
                return;
            }

            string deviceName = routingDevice.Names.ProvisionalName;

            global::PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Warning,
                                0,
                                "Forcing {0} offline and stopping its keepalive (follows closure of device due "
                                            + "to change of sample rate).", deviceName);
            this.keepaliveServer.StopMonitoringDevice(deviceName);

            // Drivers are matched by reference to the closing routing device, not by equality or
            // name, so only drivers hosted on that exact instance go offline.
            foreach (DanteDeviceDriver deviceDriver in deviceDriverLookup.AllDevices.Where(
                                    driver => object.ReferenceEquals(driver.DanteRoutingDeviceHost.RoutingDevice,
                                                                     routingDevice)))
            {
                deviceDriver.DeviceNetworkStatus = PRIRORA.DanteDotNet.Browsing.DeviceNetworkStatus.Offline;
            }
        }

        void AspectTreeStubLoader.DisposeTemplate (Client client)
        {
            this.keepaliveServer = client?.KeepaliveServer;
        }
    }
}
