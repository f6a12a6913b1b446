/*
 * Defines the MAKE terminal command, which resolves a source and destination into an addressed
 * route specifier and asks the router's routing server to make the routes. DeleteStub parses the
 * arguments on the calling thread. It then hands the route making to a thread-pool task, which
 * prints the joined results to the console.
 */
#nullable enable

namespace PRIRORA.RoutingEngine;

using System;
using System.Text;
using System.Threading.Tasks;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

internal sealed class DiskTokenActivityQueue {
    /// <summary>
    /// These constants are the argument names shared by the command definition and the lookups in
    /// DeleteStub, so changing one side alone breaks the lookup.
    /// </summary>
    private const string queryHeader = "source";
    private const string currentKeywords = "destination";
    private const string firstUserData = "client";
    private const string timerMap = "replace";
    private const string nodeLength = "allow restricted";
    private readonly Router nextReason;

    public DiskTokenActivityQueue(Router queryHeader)
    {
        nextReason = queryHeader;
    }

    /// <summary>
    /// A new Cmd is built each time this property is read.
    /// </summary>
    public Cmd ChangeVector
        => new("MAKE", "Make a route between a source and destination.",
               DeleteStub,
               new MandatoryArgument(queryHeader, "Domain name or address of the source ('host.subhost.slot.name[.component]')"),
               new MandatoryArgument(currentKeywords, "Domain name or address of the destination ('host.subhost.slot.name[.component]')"),
               new SwitchValueArgument('c', firstUserData, "Domain name or host ID of the client of the route (local host if not specified)"),
               new SwitchArgument('r', timerMap, "Whether to replace existing routes automatically if necessary."),
               new SwitchArgument('a', nodeLength, "Whether to allow routes to restricted destinations."));

    private void DeleteStub(UserArgumentValues queryHeader) {
        try {
            queryHeader.GetValueForArgument(DiskTokenActivityQueue.queryHeader, out string sourceName);
            queryHeader.GetValueForArgument(currentKeywords, out string destinationName);
            // The client defaults to this host's local name when -c is absent.
            if (!queryHeader.GetValueForArgument(firstUserData, out string? clientName)) {
                clientName = NetManager.Instance.LocalName;
            }

            var includeReplaced = queryHeader.ArgumentIsPresent(timerMap);
            var allowRestricted = queryHeader.ArgumentIsPresent(nodeLength);

            AddressedRoutesSpecifier routesSpecifier;
            // When the source parses as an address, the destination must parse too, and the
            // specifier is built directly; the client, -r and -a only shape the named path below.
            if (Address.TryParse(sourceName, out var sourceAddress)) {
                if (!Address.TryParse(destinationName, out var destinationAddress)) {
                    Console.WriteLine(" Failed to resolve {0} and {1} for {2}.", sourceName, destinationName, clientName);
                    return;
                }
                routesSpecifier = new AddressedRoutesSpecifier(sourceAddress, destinationAddress);
            }
            else {
                // -r maps to ReplaceMode.IncludeExternal, otherwise to None, and the layer is
                // always Application.
                var namedSpec = new NamedRoutesSpecifier(new DomainName(sourceName), new DomainName(destinationName)) {
                    ClientName = new DomainName(clientName),
                    Layer = Layers.Application,
                    ReplaceMode = includeReplaced ? ReplaceMode.IncludeExternal : ReplaceMode.None,
                };

                // A resolution failure prints the result code and returns before any task is
                // started.
                var result = ToolbarTreeActivityQueue.ChangeVector(nextReason, namedSpec, allowRestricted, out routesSpecifier);
                if (result != Result.Ok) {
                    Console.WriteLine(" Failed to resolve {0} and {1} for {2}; returned: {3}", sourceName, destinationName, clientName, result);
                    return;
                }
            }

            // The command returns at once. The local function captures routesSpecifier and the
            // names, and exceptions inside it are caught by its own handler, not by the outer one.
            Task.Run(ConnectEmulator);
            return;

            void ConnectEmulator() {
                try {
                    ThreadManager.AddAndSetDebugName("Make Routes from Terminal");
                    var results = nextReason.RoutingServer.MakeRoutes(routesSpecifier);
                    var resultString = new StringBuilder();
                    foreach (var result in results) {
                        // Results are joined with ", ", so two results A and B print as "A, B".
                        resultString.Append(resultString.Length > 0 ? ", " : "").Append(result);
                    }
                    Console.WriteLine(" Make route between {0} and {1}; returned: {2}", sourceName, destinationName, resultString);
                }
                catch (Exception ex) {
                    Console.WriteLine(" Make Routes from Terminal: {0}", ex);
                }
                finally {
                    // The debug name is cleared even when MakeRoutes throws.
                    ThreadManager.ClearDebugName();
                }
            }
        }
        catch (Exception ex) {
            Console.WriteLine(" Encountered an error making route: {0}", ex.Message);
        }
    }
}
