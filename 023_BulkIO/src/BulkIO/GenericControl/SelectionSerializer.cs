/*
 * Shared MEF export of ActivityResolver that works through each port in turn. For every port it
 * offers device indices 0 and 1, together with the port's hosted devices, to every
 * IControlsIndexedDevice item in ReduceSelection.
 */
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib;

namespace BulkIO.GenericControl
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (ActivityResolver))]
    internal class SelectionSerializer : FileCollectionServerLayout<IControlsIndexedDevice>, ActivityResolver
    {
	    /// <summary>
	    /// Each port is treated as having two device indices, so the loop passes i = 0 and then i =
	    /// 1.
	    /// </summary>
	    private const int NumDeviceIndicesPerPort = 2;

	    void ActivityResolver.OrderNode(IEnumerable<MainDspCorePrimaryMadiPortDriver> ports)
        {
            foreach (MainDspCorePrimaryMadiPortDriver port in ports)
            {
	            // HostedDevices is read once per port and passed unchanged for both indices.
	            var devices = port.DevicesHost.HostedDevices;
                for (int i = 0; i < NumDeviceIndicesPerPort; i++)
                    foreach (var device in ReduceSelection)
                        device.ProcessDeviceIndexOnPort(port, devices, i);
            }
        }
    }
}
