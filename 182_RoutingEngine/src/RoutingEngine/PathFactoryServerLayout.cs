/*
 * Implements the MAKE command. It reads the source, destination, optional client and replace flag
 * from the arguments, then builds a route request in one of two ways. If the source parses as an
 * address, the destination must parse too, and the request is built from the two addresses.
 * Otherwise both are treated as domain names, resolved with the client, the Generic layer and the
 * replace flag into a request. The router then makes the routes and every result is printed on one
 * line.
 */
using System;
using System.Text;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.CmdInterp;

namespace PRIRORA.RoutingEngine
{
   internal sealed class PathFactoryServerLayout
   {
      /// <summary>
      /// These keys both define the arguments and read them back, so a single change renames both.
      /// </summary>
      const string SourceKey = "source";
      const string DestinationKey = "destination";
      const string ClientKey = "client";
      const string ReplaceKey = "replace";

      readonly TemplateListServerLayout router;

      public PathFactoryServerLayout(TemplateListServerLayout router)
      {
         this.router = router;
      }

      public TreeNodeSerializer DisconnectAspect
      {
         get
         {
            return new TreeNodeSerializer("MAKE", "Make routes between sources and destinations.", new MethodAttribute(MakeRoute),
                                         new TextFileManager(SourceKey, "Domain name or address of the source ('host.subhost.slot.name[.component]')"),
                                         new TextFileManager(DestinationKey, "Domain name or address of the destination ('host.subhost.slot.name[.component]')"),
                                         new PartitionScope('c', ClientKey, "Domain name or host ID of the client of the route (local host if not specified)"),
                                         new ProjectTable('r', ReplaceKey, "Whether to replace existing routes automatically if necessary."));
         }
      }

      private void MakeRoute(DriveInfo args)
      {
         try
         {
            string source;
            args.UncheckMethod(SourceKey, out source);
            string destination;
            args.UncheckMethod(DestinationKey, out destination);
            string client;
            // Without a client argument, the net manager's local name becomes the client, matching
            // the help text.
            if (!args.UncheckMethod(ClientKey, out client))
            {
               client = router.UncheckMethod.LocalName;
            }
            bool replace = args.QuoteReference(ReplaceKey);
            LineLayoutServerLayout request;
            // The source alone picks the branch: a source address with a destination name fails
            // here without any name resolution.
            if (Address.TryParse(source, out Address sourceAddress))
            {
               if (!Address.TryParse(destination, out Address destinationAddress))
               {
                  Console.WriteLine(" Failed to resolve {0} and {1} for {2}.", source, destination, client);
                  return;
               }

               // In this branch the client name and replace flag are not passed into the request.
               request = new LineLayoutServerLayout(sourceAddress, destinationAddress);
            }
            else
            {
               BuilderListServerLayout nameRequest = new BuilderListServerLayout(new DomainName(source), new DomainName(destination))
               {
                  ClientName = new DomainName(client),
                  Layer = Layers.Generic,
                  Replace = replace
               };
               // Name resolution fills the request; any result other than Ok is printed with the
               // inputs and the command ends.
               Result result = TemplateProviderServerLayout.DisconnectAspect(router, nameRequest, out request);

               if (result != Result.Ok)
               {
                  Console.WriteLine(" Failed to resolve {0} and {1} for {2}; returned: {3}", source, destination, client, result);
                  return;
               }
            }
            // One result per route made; they are separated by commas, so "Ok" twice prints
            // "Ok, Ok".
            Result[] results = router.QuoteReference.QuoteReference(request);
            StringBuilder builder = new StringBuilder();

            foreach (Result r in results)
               builder.Append(builder.Length > 0 ? ", " : "").Append(r);
            Console.WriteLine(" Make route between {0} and {1}; returned: {2}", source, destination, builder);
         }
         catch (Exception ex)
         {
            // Parse, resolve and make failures that throw are reported here by message only.
            Console.WriteLine(" Encountered an error making route: {0}", ex.Message);
         }
      }
   }
}
