/*
 * Passes each MADI port to every imported port controller, port by port, so each controller
 * handles the ports in the order given. The class is exported as a shared processor of MADI
 * interfaces.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;

using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.UtilsLib.Composition;

namespace BulkIO.GenericControl
{
   [PartCreationPolicy(CreationPolicy.Shared)]
   [Export(typeof(IProcessesMadiInterfaces))]
   class MadiPortControllers : InitComponentImporter<IControlsMadiPorts>, IProcessesMadiInterfaces
   {
      void IProcessesMadiInterfaces.ProcessMadiInterfaces(IEnumerable<MainDspCorePrimaryMadiPortDriver> madiPortDrivers)
      {
         foreach (var port in madiPortDrivers)
         {
            foreach (var controller in Components)
            {
               controller.ProcessPort(port);
            }
         }
      }
   }
}
