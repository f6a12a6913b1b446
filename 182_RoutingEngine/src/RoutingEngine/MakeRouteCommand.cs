/*
 * Defines the console MAKE command that creates routes. Execute reads the arguments and turns them
 * into an AddressedRoutesSpecifier, either by parsing both endpoints as addresses or by resolving
 * domain names through the router. It then starts MakeRoutes on the thread pool and returns
 * without waiting. MakeRoutes asks the routing server to make the routes and prints the combined
 * per-route results later from that worker thread.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    internal sealed class MakeRouteCommand
    {
        /// <summary>
        /// These names are used both to define the arguments in Command and to read them in
        /// Execute, so the two uses must stay identical.
        /// </summary>
        private const string Source = "source";
        private const string Destination = "destination";
        private const string Client = "client";
        private const string Replace = "replace";
        private readonly Router router;

        public MakeRouteCommand(Router router)
        {
            this.router = router;
        }

        /// <summary>
        /// Each read of this property builds a new Cmd that is bound to this instance's Execute.
        /// </summary>
        public Cmd Command => new Cmd("MAKE", "Make a route between a source and destination.",
            Execute,
            new MandatoryArgument(Source,
                "Domain name or address of the source ('host.subhost.slot.name[.component]')"),
            new MandatoryArgument(Destination,
                "Domain name or address of the destination ('host.subhost.slot.name[.component]')"),
            new SwitchValueArgument('c', Client,
                "Domain name or host ID of the client of the route (local host if not specified)"),
            new SwitchArgument('r', Replace, "Whether to replace existing routes automatically if necessary."));

        private void Execute(UserArgumentValues arguments)
        {
            try
            {
                // The return values are ignored for the two mandatory arguments; only the optional
                // client is checked.
                arguments.GetValueForArgument(Source, out string sourceName);
                arguments.GetValueForArgument(Destination, out string destinationName);
                // When the -c switch is absent, the local host's name becomes the client.
                if (!arguments.GetValueForArgument(Client, out string client))
                    client = NetManager.Instance.LocalName;
                var replace = arguments.ArgumentIsPresent(Replace);
                //if replace == false, then -r is not present, so routes that exist are not replaced
                //Resolve Routes
                AddressedRoutesSpecifier routes;
                // Address input and name input take separate paths: two addresses skip name
                // resolution, so the client has no effect there; the replace switch applies to both.
                if (Address.TryParse(sourceName, out Address source))
                {
                    //If source is an address, then destination should be an address too.
                    if (!Address.TryParse(destinationName, out Address destination))
                    {
                        // Reached when the source parses as an address but the destination does
                        // not; this mixed input is rejected rather than resolved by name.
                        Console.WriteLine(
                            " Failed to resolve {0} and {1} for {2}.",
                            sourceName,
                            destinationName,
                            client);
                        return;
                    }

                    // Address input always uses FailurePolicy.Abort; only the replace mode depends
                    // on the -r switch.
                    routes = new AddressedRoutesSpecifier(source, destination)
                    {
                        Behaviour = new RoutingBehaviour(FailurePolicy.Abort, replace ? ReplaceMode.All : ReplaceMode.None, true)
                    };
                }
                else
                {
                    // Name input always requests the Application layer; the router fills routes
                    // through the out parameter.
                    var specifier = new NamedRoutesSpecifier(new DomainName(sourceName), new DomainName(destinationName))
                    {
                        ClientName = new DomainName(client),
                        Layer = Layers.Application,
                        ReplaceMode = replace ? ReplaceMode.All : ReplaceMode.None
                    };
                    var result = RouterStreamExtensions.ResolveToAddressedRoutesSpecifier(router, specifier, out routes);
                    // Any result other than Ok prints the result and stops, so the routes are
                    // never made.
                    if (result != Result.Ok)
                    {
                        Console.WriteLine(" Failed to resolve {0} and {1} for {2}; returned: {3}",
                            sourceName, destinationName, client,
                            result);
                        return;
                    }
                }

                // The task is not awaited, so Execute returns at once. Exceptions thrown while
                // making routes are handled inside MakeRoutes, not by the catch below.
                Task.Run(() => MakeRoutes(routes, sourceName, destinationName));
            }
            catch (Exception e)
            {
                // Covers argument reading and resolution, and prints only the exception message.
                Console.WriteLine(" Encountered an error making route: {0}", e.Message);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. The debug name set at the start is cleared in finally, so
        /// a failure does not leave the name on the pooled thread.
        /// </summary>
        private void MakeRoutes(AddressedRoutesSpecifier routes, string sourceName, string destinationName)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("Make Routes from Terminal");
                var routeResults = router.RoutingServer.MakeRoutes(routes);
                var displayText = new StringBuilder();
                // Per-route results are appended separated by commas.
                foreach (var result in routeResults)
                    displayText.Append(displayText.Length > 0 ? ", " : "").Append(result);
                // For example, two results A and B print as "returned: A, B"; an empty result
                // sequence prints nothing after "returned:".
                Console.WriteLine(" Make route between {0} and {1}; returned: {2}",
                    sourceName, destinationName,
                    displayText);
            }
            catch (Exception e)
            {
                // Unlike Execute, this prints the whole exception, not just its message.
                Console.WriteLine(" Make Routes from Terminal: {0}", e);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }
    }
}
