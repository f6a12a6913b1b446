/*
 * Exported as a shared IMadiPortProcessor, this hands each port in turn to every imported port
 * control, so all controls finish one port before the next port starts.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.UtilsLib.Platform.Composition;

namespace BulkIO.GenericControl
{
  [Export(typeof(IMadiPortProcessor))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal class MadiPortControlsProcessor : InitComponentImporter<IControlsMadiPorts>, IMadiPortProcessor
  {
    void IMadiPortProcessor.ProcessPorts(IEnumerable<MainDspCorePrimaryMadiPortDriver> ports)
    {
      foreach (var port in ports)
      {
        foreach (var control in Components)
          control.ProcessPort(port);
      }
    }
  }
}
