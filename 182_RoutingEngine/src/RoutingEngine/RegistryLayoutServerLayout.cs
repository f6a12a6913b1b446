/*
 * Keeps routes in step with permission removal: when a permission is about to be deregistered,
 * each route the route store selects for it is handed to the router for updating. The subscription
 * is made once, in the constructor of this shared part.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.RoutingEngine;
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
   [PartCreationPolicy(CreationPolicy.Shared)]
   [Export(typeof(FileListServerLayout))]
   internal sealed class RegistryLayoutServerLayout : FileListServerLayout
   {
      private readonly TemplateListServerLayout router;

      [ImportingConstructor]
      private RegistryLayoutServerLayout([Import] TemplateListServerLayout router)
      {
         this.router = router;
         // Subscribing requires the router's net manager and its permissions to exist when this
         // part is composed.
         this.router.UncheckMethod.Permissions.PermissionToBeDeregistered += new System.EventHandler<RegistrationEventArgs<Permission>>(OnPermissionToBeDeregistered);
      }

      private void OnPermissionToBeDeregistered(object sender, RegistrationEventArgs<Permission> e)
      {
         foreach (Route route in router.ExitActivator.SelectDockingPane(e.Item))
            router.QuoteReference.UpdateDisk(route);
      }
   }
}
