/*
 * Extension that gives ownership macro parameters the ownership contexts of a device's channels in
 * one domain, Dante by default.
 */
using System.Linq;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;

namespace PRIRORA.DanteStageBox.Driver {
    internal static class StoreQueueSymbolSite
    {
          public static void TogglePlugin(this AssistantCollectionSymbolSite device, OwnershipMacroDeviceParameter[] parameters,
              DomainId domainId = DomainId.Dante)
          {
            // Entries with a null or different domain id, or not implementing IOwnable, are
            // skipped; every parameter receives the same array.
            IOwnershipContext[] contexts = device.DanteDeviceIO.Where(d => d.OwnershipDomainId != null && d.OwnershipDomainId == domainId)
                  .OfType<IOwnable>().Select(c => c.OwnershipContext)
                  .ToArray();
              foreach (OwnershipMacroDeviceParameter parameter in parameters)
                  parameter.RegisterOwnershipContexts(contexts);
          }
      }
}
