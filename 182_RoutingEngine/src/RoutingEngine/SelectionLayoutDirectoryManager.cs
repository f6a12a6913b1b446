/*
 * Provides the console command that makes routes between a source and a destination for a client,
 * which defaults to the local host. MakeRoute reads the arguments and builds an
 * AddressedRoutesSpecifier, either directly when both ends parse as addresses or by resolving a
 * named specifier through ToolbarServiceDirectoryManager.SaveReference. The route creation then
 * runs on a background task, which prints its own results, so the command returns before any route
 * is made.
 */
namespace PRIRORA.RoutingEngine;

using System;
using System.Text;
using System.Threading.Tasks;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

internal sealed class SelectionLayoutDirectoryManager
{
   private const string SourceArgument = "source";
   private const string DestinationArgument = "destination";
   private const string ClientArgument = "client";
   private const string ReplaceArgument = "replace";

   private readonly Router router;

   public SelectionLayoutDirectoryManager(Router router) => this.router = router;

   public Cmd BatchBuildServer => new("MAKE",
      "Make a route between a source and destination.", MakeRoute,
      new MandatoryArgument(SourceArgument, "Domain name or address of the source ('host.subhost.slot.name[.component]')"),
      new MandatoryArgument(DestinationArgument, "Domain name or address of the destination ('host.subhost.slot.name[.component]')"),
      new SwitchValueArgument('c', ClientArgument, "Domain name or host ID of the client of the route (local host if not specified)"),
      new SwitchArgument('r', ReplaceArgument, "Whether to replace existing routes automatically if necessary."));

   private void MakeRoute(UserArgumentValues args)
   {
      try
      {
         // Both values are declared as mandatory arguments, so the returned flags are not checked
         // here.
         args.GetValueForArgument(SourceArgument, out var sourceString);
         args.GetValueForArgument(DestinationArgument, out var destinationString);
         if (!args.GetValueForArgument(ClientArgument, out var clientString)) clientString = NetManager.Instance.LocalName;
         var replace = args.ArgumentIsPresent(ReplaceArgument);

         AddressedRoutesSpecifier roles;
         // If the source parses as an address, the destination must also parse as one, because a
         // mixed pair takes neither branch successfully; in this branch the client and replace
         // values appear only in the failure message.
         if (Address.TryParse(sourceString, out var sourceAddress))
         {
            if (!Address.TryParse(destinationString, out Address destinationAddress))
            {
               Console.WriteLine(" Failed to resolve {0} and {1} for {2}.", sourceString, destinationString, clientString);
               return;
            }

            roles = new AddressedRoutesSpecifier(sourceAddress, destinationAddress);
         }
         else
         {
            // Replace mode maps the "-r" switch to Forced and its absence to Disallowed, and the
            // layer is always Presentation.
            var specifier = new NamedRoutesSpecifier(new DomainName(sourceString), new DomainName(destinationString))
            {
               ClientName = new DomainName(clientString),
               Layer = Layers.Presentation,
               ReplaceMode = replace ? ReplaceMode.Forced : ReplaceMode.Disallowed
            };

            // On success, roles receives the addresses resolved from the names; any result other
            // than Ok aborts before the task starts.
            var result = ToolbarServiceDirectoryManager.SaveReference(router, specifier, out roles);
            if (result != Result.Ok)
            {
               Console.WriteLine(" Failed to resolve {0} and {1} for {2}; returned: {3}", sourceString, destinationString, clientString, result);
               return;
            }
         }

         // The outer catch cannot see exceptions thrown inside the task, so the lambda has its own
         // try, catch and finally.
         Task.Run(() => {
                     try
                     {
                        ThreadManager.AddAndSetDebugName("Make Routes from Terminal");

                        var value = router.RoutingServer.MakeRoutes(roles);

                        var resultsList = new StringBuilder();
                        // The separator is added only once the builder is non-empty, so results A
                        // and B print as "A, B" with no leading comma.
                        foreach (var routeResult in value) resultsList.Append(resultsList.Length > 0 ? ", " : "").Append(routeResult);
                        Console.WriteLine(" Make route between {0} and {1}; returned: {2}", sourceString, destinationString, resultsList);
                     }
                     catch (Exception ex) { Console.WriteLine(" Make Routes from Terminal: {0}", ex); }
                     finally { ThreadManager.ClearDebugName(); }
                  });
      }
      catch (Exception ex) { Console.WriteLine(" Encountered an error making route: {0}", ex.Message); }
   }
}
