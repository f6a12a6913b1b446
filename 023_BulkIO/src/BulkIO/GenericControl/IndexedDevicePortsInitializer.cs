/*
 * Hands MADI ports to indexed-device components. For every given port, each imported
 * IControlsIndexedDevice component gets that port, the devices hosted on it and a function type
 * identifier.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.UtilsLib.Platform.Composition;

namespace BulkIO.GenericControl
{
	[Export(typeof(IPortsInitializer))]
	[PartCreationPolicy(CreationPolicy.Shared)]
  internal class IndexedDevicePortsInitializer : InitComponentImporter<IControlsIndexedDevice>, IPortsInitializer
	{
		/// <summary>
		/// Number of function type identifiers tried per port, so the loop passes 0 and then 1.
		/// </summary>
		private const int FunctionTypeCount = 2;

    void IPortsInitializer.InitializePorts(IEnumerable<MainDspCorePrimaryMadiPortDriver> ports)
    {
      foreach (var port in ports)
      {
        var devices = port.DevicesHost.HostedDevices;

        // Identifiers form the outer loop and components the inner, so two components A and B on
        // one port run as A0, B0, A1, B1.
        for (var functionTypeIdentifier = 0; functionTypeIdentifier < FunctionTypeCount; ++functionTypeIdentifier)
        {
          // Pass each device/port combination to each IControlsIndexedDevice instance.
          foreach (var each in Components)
          {
            each.ProcessDeviceIndexOnPort(port, devices, functionTypeIdentifier);
          }
        }
      }
    }
	}
}
