/*
 * Keeps routes in step with permission changes: when a permission is adjusted, each route the
 * route store selects for that permission is handed back to the router for updating. The
 * subscription is made once, in the constructor of this shared part.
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
   internal sealed class ControlInvokerServerLayout : FileListServerLayout
   {
      private readonly TemplateListServerLayout router;

      [ImportingConstructor]
      private ControlInvokerServerLayout([Import] TemplateListServerLayout router)
      {
         this.router = router;
         // Subscribing here requires the router's net manager and its permissions to exist when
         // this part is composed.
         this.router.UncheckMethod.Permissions.PermissionAdjusted += new System.EventHandler<RegistrationEventArgs<Permission>>(OnPermissionAdjusted);
      }

      private void OnPermissionAdjusted(object sender, RegistrationEventArgs<Permission> e)
      {
         // Routes are updated one at a time, in the order the store yields them.
         foreach (Route route in router.ExitActivator.SelectDockingPane(e.Item))
            router.QuoteReference.UpdateDisk(route);
      }
   }
}
