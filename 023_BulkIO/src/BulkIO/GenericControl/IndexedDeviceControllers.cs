using System.Collections.Generic;
using System.ComponentModel.Composition;

using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.UtilsLib.Composition;

namespace BulkIO.GenericControl
{
   /// <summary>
   /// Shared MEF part exported as IProcessesMadiInterfaces; it hands each imported indexed-device
   /// controller the devices of every interface.
   /// </summary>
   [PartCreationPolicy(CreationPolicy.Shared)]
   [Export(typeof(IProcessesMadiInterfaces))]
   class IndexedDeviceControllers : PRIRORA.UtilsLib.Composition.InitComponentImporter<PRIRORA.BulkIO.GenericControl.IControlsIndexedDevice>, IProcessesMadiInterfaces
   {
      #region Types and constants

      /// <summary>
      /// Number of zones checked on each MADI interface.
      /// </summary>
      private const int NumZones = 2;

      #endregion //Types and constants
      #region Operations

      /// <summary>
      /// Causes all controllers in this collection to process the devices hosted by each of the specified MADI interfaces, zone by zone.
      /// </summary>
      /// <param name="madiPortDrivers">
      /// MADI interfaces whose hosted devices are processed.
      /// </param>
      void IProcessesMadiInterfaces.ProcessMadiInterfaces(IEnumerable<MainDspCorePrimaryMadiPortDriver> madiPortDrivers)
      {
         foreach (var host in madiPortDrivers)
         {
            var deviceCollection = host.DevicesHost.HostedDevices;
            // Every controller sees zone 0 of an interface before any sees zone 1, and one
            // interface is finished before the next starts.
            for (var zone = 0; zone < NumZones; zone++)
            {
               foreach (var controller in Components)
               {
                  controller.ProcessDeviceIndexOnPort(host, deviceCollection, zone);
               }
            }
         }
      }

      #endregion //Operations
   }
}
