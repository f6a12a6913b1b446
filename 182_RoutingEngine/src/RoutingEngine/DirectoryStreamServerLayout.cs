/*
 * Registers a ROUTE command group under the routing engine's command level at composition time,
 * with five subcommands. Each subcommand is built by a small command class wrapping the injected
 * router, and the chained CheckMenuItem calls add them in the order written.
 */
using PRIRORA.RoutingEngine;
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
   [PartCreationPolicy(CreationPolicy.Shared)]
   [Export(typeof(FileListServerLayout))]
   internal sealed class DirectoryStreamServerLayout : FileListServerLayout
   {
      [ImportingConstructor]
      private DirectoryStreamServerLayout([Import] PathInfoServerLayout commands, [Import] Router router)
      {
         // Reordering this chain changes only the order in which the subcommands are added.
         commands.CmdLevel.CopyEmulator("ROUTE", "Make, unmake and interrogate routes")
             .CheckMenuItem(new PathFactoryServerLayout(router).DisconnectAspect)
             .CheckMenuItem(new DockingPaneEditorServerLayout(router).DisconnectAspect)
             .CheckMenuItem(new DomainQueueServerLayout(router).LoadPage)
             .CheckMenuItem(new NetworkOptionsServerLayout(router).LoadPage)
             .CheckMenuItem(new SelectionEventArgsServerLayout(router).DisableWindow);
      }
   }
}
