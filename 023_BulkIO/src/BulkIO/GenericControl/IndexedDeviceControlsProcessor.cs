/*
 * Exported as a shared IMadiPortProcessor, this runs every imported indexed-device control over
 * each port's hosted devices, port by port, in two passes per port.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib.Platform.Composition;

namespace BulkIO.GenericControl
{
  [Export(typeof(IMadiPortProcessor))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal class IndexedDeviceControlsProcessor : InitComponentImporter<IControlsIndexedDevice>, IMadiPortProcessor
  {
    private const int PassCount = 2;

    void IMadiPortProcessor.ProcessPorts(IEnumerable<MainDspCorePrimaryMadiPortDriver> ports)
    {
      foreach (var port in ports)
      {
        var devices = ((DevicesHost)port.DevicesHost).HostedDevices;

        // Every control sees pass 0 before any control sees pass 1 on the same port.
        for (var i = 0; i < PassCount; i++)
        {
          foreach (var control in Components)
            control.ProcessDeviceIndexOnPort(port, devices, i);
        }
      }
    }
  }
}
