/*
 * Shared MEF export of IPortsProcessor that, for each port, takes the devices hosted on it and
 * calls every imported IControlsIndexedDevice component once for device index 0 and again for
 * index 1. The loop order is port, then device index, then component.
 */
namespace BulkIO.GenericControl
{
    using PRIRORA.BulkIO;
    using PRIRORA.BulkIO.GenericControl;
    using PRIRORA.IODevice;
    using PRIRORA.UtilsLib.Composition;
    using System.ComponentModel.Composition;
    using System.Collections.Generic;

    [Export(typeof(IPortsProcessor))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class IndexedDeviceProcessor : InitComponentImporter<IControlsIndexedDevice>, IPortsProcessor
    {
        private const int DeviceIndicesPerPort = 2;

        public IndexedDeviceProcessor() {}

        void IPortsProcessor.ProcessPorts ( IEnumerable<MainDspCorePrimaryMadiPortDriver> ports )
        {
            foreach ( var port in ports ) {
                // The cast requires the port's host to be a DevicesHost; any other host type
                // throws InvalidCastException and stops processing of the remaining ports.
                var devices = ( (DevicesHost) port.DevicesHost).HostedDevices;
                for ( var deviceIndex = 0; deviceIndex < DeviceIndicesPerPort; ++deviceIndex ) {
                    foreach ( IControlsIndexedDevice component in Components ) {
                        component.ProcessDeviceIndexOnPort ( port, devices, deviceIndex );
                    }
                }
            }
        }
    }
}
