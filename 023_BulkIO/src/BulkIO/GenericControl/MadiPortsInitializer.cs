/*
 * Passes every given port in turn to each imported IControlsMadiPorts component.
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
  internal class MadiPortsInitializer : InitComponentImporter<IControlsMadiPorts>, IPortsInitializer
  {
    void IPortsInitializer.InitializePorts(IEnumerable<MainDspCorePrimaryMadiPortDriver> ports)
    {
      // Ports form the outer loop, so every component handles one port before any component sees
      // the next.
      foreach (var each in ports)
      {
        // Pass the port to each IControlsMadiPorts instance.
        foreach (var component in Components)
        {
          component.ProcessPort(each);
        }
      }
    }
  }
}
