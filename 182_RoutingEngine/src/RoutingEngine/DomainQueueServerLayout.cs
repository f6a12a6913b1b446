/*
 * Implements the SHOW command, which prints the routes known to the router. The route list is
 * narrowed in turn by optional client, source and destination filters, then materialised once and
 * printed one route per entry, with extra auxiliary detail and spacing when verbose is set. Every
 * failure is reported to the console, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.NetworkTypes;
using PRIRORA.CmdInterp;

namespace PRIRORA.RoutingEngine
{
   internal sealed class DomainQueueServerLayout
   {
      readonly TemplateListServerLayout router;

      public DomainQueueServerLayout(TemplateListServerLayout router)
      {
         this.router = router;
      }

      /// <summary>
      /// A new command description is built on every read of this property.
      /// </summary>
      public TreeNodeSerializer LoadPage
      {
         get
         {
            return new TreeNodeSerializer("SHOW", "Display details of routes.", new MethodAttribute(ShowRoutes),
                                         new PartitionScope('c', "client", "Filter by routing client (Host ID OR Host name)"),
                                         new PartitionScope('s', "source", "Filter by source domain ('host[.subhost.slot.name.component]')"),
                                         new PartitionScope('d', "destination", "Filter by destination domain ('host[.subhost.slot.name.component]')"),
                                         new ProjectTable('v', "verbose", "Show all registered information for each route"));
         }
      }

      private void ShowRoutes(DriveInfo args)
      {
         try
         {
            // Without a net manager, names cannot be resolved or routes rendered, so the command
            // stops here.
            NetManager netManager = router.UncheckMethod;

            if (ReferenceEquals(null, netManager))
            {
               Console.WriteLine(" No Net Manager attached to Routing Server");
               return;
            }
            // Filtering starts from all routes; each supplied option narrows the previous result,
            // so the options combine as AND.
            IEnumerable<Route> routes = router.ExitActivator.SearchStub;
            string client;
            if (args.UncheckMethod("client", out client))
               routes = ProjectResolverServerLayout.UncheckMethod(routes, netManager.Domains.Resolve(client).HostID);
            string source;
            if (args.UncheckMethod("source", out source))
            {
               Address sourceAddress = netManager.Domains.Resolve(new DomainName(source), default(NetworkTypes.RoutingAssignerArgs.IoStyle));
               // A source matches on the Output side of a route, while the destination filter
               // below matches on the Input side.
               routes = ProjectResolverServerLayout.QuoteReference(routes, sourceAddress, NetworkTypes.RoutingAssignerArgs.IoStyle.Output);
            }
            string destination;
            if (args.UncheckMethod("destination", out destination))
            {
               Address destinationAddress = netManager.Domains.Resolve(new DomainName(destination), default(NetworkTypes.RoutingAssignerArgs.IoStyle));
               routes = ProjectResolverServerLayout.QuoteReference(routes, destinationAddress, NetworkTypes.RoutingAssignerArgs.IoStyle.Input);
            }
            // Copying into an array once lets the empty check and the printing loop use the same
            // set of routes.
            Route[] found = routes.ToArray();
            if (found.Length == 0)
            {
               Console.WriteLine(" No routes found");
            }
            else
            {
               bool verbose = args.QuoteReference("verbose");
               // Non-verbose output uses the default flags; verbose adds auxiliary values that
               // differ from their defaults.
               DecoratedStringFlags flags = verbose ? DecoratedStringFlags.IncludeAuxiliaryIfNotDefaultValue : default(DecoratedStringFlags);

               foreach (Route route in found)
               {
                  Console.WriteLine(route.ToDecoratedString(netManager, flags));
                  // Verbose entries can be longer, so a blank line separates them.
                  if (verbose)
                     Console.WriteLine();
               }
            }
         }
         catch (Exception ex)
         {
            // Any failure, including an unresolvable name, prints only the exception message and
            // ends the command.
            Console.WriteLine(" Encountered an error showing routes: {0}", ex.Message);
         }
      }
   }
}
