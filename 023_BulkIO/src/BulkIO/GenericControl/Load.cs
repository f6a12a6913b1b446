/*
 * Two MEF-exported, shared processors walk the primary MADI ports of the main DSP core and hand
 * each port to every loaded controller of their type. MadiPortProcessor calls ProcessPort once per
 * port. IndexedDeviceProcessor calls ProcessDeviceIndexOnPort for device indices 0 and 1 on each
 * port, passing the port's devices-host context, which is read once per port.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;

using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;

using PRIRORA.UtilsLib;

namespace BulkIO.GenericControl
{
    interface IPrimaryPortProcessor
    {
        void ProcessPorts(IEnumerable<MainDspCorePrimaryMadiPortDriver> ports);
    }

    [Export(typeof(IPrimaryPortProcessor)), PartCreationPolicy(CreationPolicy.Shared)]
    class IndexedDeviceProcessor : NodeStreamStubLoader<IControlsIndexedDevice>, IPrimaryPortProcessor
    {
        private const int DeviceIndicesPerPort = 2;

        void IPrimaryPortProcessor.ProcessPorts(IEnumerable<MainDspCorePrimaryMadiPortDriver> ports)
        {
            foreach (var port in ports)
            {
                var context = port.DevicesHost.CheckMenuItem;

                // Order is port, then device index, then controller, so every controller sees
                // index 0 of a port before any controller sees index 1.
                for (var deviceIndex = 0; deviceIndex < DeviceIndicesPerPort; deviceIndex++)
                {
                    foreach (var controller in JoinAndTestStream)
                        controller.ProcessDeviceIndexOnPort(port, context, deviceIndex);
                }
            }
        }
    }

    [Export(typeof(IPrimaryPortProcessor)), PartCreationPolicy(CreationPolicy.Shared)]
    class MadiPortProcessor : NodeStreamStubLoader<IControlsMadiPorts>, IPrimaryPortProcessor
    {
        void IPrimaryPortProcessor.ProcessPorts(IEnumerable<MainDspCorePrimaryMadiPortDriver> ports)
        {
            foreach (var port in ports)
            {
                foreach (var controller in JoinAndTestStream)
                    controller.ProcessPort(port);
            }
        }
    }
}
