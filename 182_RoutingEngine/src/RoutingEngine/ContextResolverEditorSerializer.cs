/*
 * Adds a terminal command that makes one route for each index in an inclusive range by putting the
 * index in place of ".X" in a source and a destination pattern. The Cmd property builds the
 * command and sets ConnectDatabase as its handler. The handler reads the arguments, uses the local
 * host name when no client is given, and starts MakeRoutes on a thread-pool task without waiting
 * for it. MakeRoutes turns each expanded pair into an addressed specifier, either by parsing
 * addresses or by resolving domain names. It then asks the router's routing server to make the
 * routes and prints one line per index.
 */
using System;
using System.Text;
using System.Threading.Tasks;


using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;

using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;


namespace PRIRORA.RoutingEngine
{
    internal sealed class ContextResolverEditorSerializer
    {
        private const string CommandName = "MAKERange";
        private const string Description = "Make routes between contiguous sources and destinations.";

        private const string SourceArgName = "source";
        private const string SourceArgDescription = "Domain name or address of the sources ('host.subhost.slot.name[.component]'), where \"X\" specifies the range element.";

        private const string DestinationArgName = "destination";
        private const string DestinationArgDescription = "Domain name or address of the destination ('host.subhost.slot.name[.component]'), where \"X\" specifies the range element.";

        private const string MinIndexArgName = "min index";
        private const string MinIndexArgDescription = "Minimum value for X.";

        private const string MaxIndexArgName = "max index";
        private const string MaxIndexArgDescription = "Maximum value for X.";

        private const string ClientArgName = "client";
        private const string ClientArgDescription = "Domain name or host ID of the client of the route (local host if not specified)";

        private const string ReplaceArgName = "replace";
        private const string ReplaceArgDescription = "Whether to replace existing routes automatically if necessary.";

        /// <summary>
        /// Used twice: for resolving names into addresses, and for RoutingServer.MakeRoutes.
        /// </summary>
        private readonly Router router;


        public ContextResolverEditorSerializer(Router router)
        {
            this.router = router;
        }


        /// <summary>
        /// A new Cmd is built on every read. It has four mandatory arguments, a -c switch that
        /// takes a client value, and a -r flag with no value.
        /// </summary>
        public Cmd Cmd
        {
            get
            {
                return new Cmd(CommandName,
                               Description,
                               ConnectDatabase,
                               new MandatoryArgument(SourceArgName, SourceArgDescription),
                               new MandatoryArgument(DestinationArgName, DestinationArgDescription),
                               new MandatoryArgument(MinIndexArgName, MinIndexArgDescription),
                               new MandatoryArgument(MaxIndexArgName, MaxIndexArgDescription),
                               new SwitchValueArgument('c', ClientArgName, ClientArgDescription),
                               new SwitchArgument('r', ReplaceArgName, ReplaceArgDescription));
            }
        }

        /// <summary>
        /// The arguments are read and checked on the calling thread, and the route work is then
        /// handed off. This catch covers only the argument handling, because MakeRoutes catches and
        /// prints its own failures.
        /// </summary>
        private void ConnectDatabase(UserArgumentValues argValues)
        {

            try
            {
                string source;
                if (!argValues.GetValueForArgument(SourceArgName, out source))
                {
                    PriroraAssert.Assert(false, "Source I/O argument not supplied");
                }
                // This check only prints a warning and the command goes on. Without ".X" in the
                // pattern, every index expands to the same unchanged text.
                if (!source.Contains(".X"))
                {
                    Console.WriteLine("Source range element not found");
                }

                string destination;
                if (!argValues.GetValueForArgument(DestinationArgName, out destination))
                {
                    PriroraAssert.Assert(false, "Destination I/O argument not supplied");
                }

                if (!destination.Contains(".X"))
                {
                    Console.WriteLine("Destination range element not found");
                }

                int minIndex;
                // Both bounds are read as Int32 and the loop includes both, so min 1 and max 4
                // make four attempts, and a min above the max makes none.
                if (!argValues.GetInt32ValueForArgument(MinIndexArgName, out minIndex))
                {
                    PriroraAssert.Assert(false, "Min index argument not supplied");
                }

                int maxIndex;
                if (!argValues.GetInt32ValueForArgument(MaxIndexArgName, out maxIndex))
                {
                    PriroraAssert.Assert(false, "Max index argument not supplied");
                }

                string clientID;
                // When -c is left out, the client is the local host's name.
                if (!argValues.GetValueForArgument(ClientArgName, out clientID))
                {
                    clientID = NetManager.Instance.LocalName;
                }

                // True when -r is present. It becomes ReplaceMode.ReplaceAll only on the
                // domain-name path below.
                bool replace = argValues.ArgumentIsPresent(ReplaceArgName);
                // The lambda captures the local values, so the task still has them after this
                // handler returns.
                Task.Run(() => MakeRoutes(source, destination, minIndex, maxIndex, replace, clientID));
            }
            catch (Exception ex)
            {
                Console.WriteLine(" Encountered an error making route: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Runs on the pool thread. The thread gets a debug name for the whole run, and the finally
        /// block clears that name even after an exception has been printed.
        /// </summary>
        private void MakeRoutes(string source, string destination, int minIndex, int maxIndex, bool replace, string clientID)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("Make Routes from Terminal");

                for (int i = minIndex; i <= maxIndex; i++)
                {
                    AddressedRoutesSpecifier routeSpecifier;

                    // Each ".X" in the text is replaced. For example, "h.s.2.in.X" with i = 7
                    // becomes "h.s.2.in.7", and the destination gets the same index.
                    string sourceIndex = source.Replace(".X", string.Format(".{0}", i));
                    string destinationIndex = destination.Replace(".X", string.Format(".{0}", i));
                    Address addressedSource;
                    // When the source parses as an address, the destination must parse as one too.
                    // A failure on either path returns from the method, so no later index in the
                    // range is tried.
                    if (Address.TryParse(sourceIndex, out addressedSource))
                    {
                        Address addressedDestination2;
                        if (!Address.TryParse(destinationIndex, out addressedDestination2))
                        {
                            Console.WriteLine(" Failed to resolve {0} and {1} for {2}.", sourceIndex, destinationIndex, clientID);
                            return;
                        }
                        routeSpecifier = new AddressedRoutesSpecifier(addressedSource, addressedDestination2);
                    }
                    else
                    {
                        AddressedRoutesSpecifier addressedSpec;
                        // On the named path, the client name, the Internal layer and the replace
                        // mode travel in this specifier. The resolver call hands back the
                        // addressed form through its out parameter.
                        NamedRoutesSpecifier rs = new NamedRoutesSpecifier(new DomainName(sourceIndex), new DomainName(destinationIndex))
                        {
                            ClientName = new DomainName(clientID),
                            Layer = Layers.Internal,
                            ReplaceMode = replace ? ReplaceMode.ReplaceAll : ReplaceMode.NoReplace
                        };
                        Result result = MethodTypeEditorSerializer.DisconnectPage(router, rs, out addressedSpec);
                        if (result != Result.Ok)
                        {
                            Console.WriteLine(" Failed to resolve {0} and {1} for {2}; returned: {3}", sourceIndex, destinationIndex, clientID, result);
                            return;
                        }
                        routeSpecifier = addressedSpec;
                    }
                       

                    // One result per route made; they are separated by commas for the printed
                    // line.
                    Result[] results = router.RoutingServer.MakeRoutes(routeSpecifier);
                    var resultString = new StringBuilder();
                    foreach(var r in results)
                    {
                        // An empty results array leaves nothing after "returned:" in the printed
                        // line.
                        resultString.Append(resultString.Length > 0 ? ", " : "").Append(r);
                    }

                    Console.WriteLine(" Make route between {0} and {1}; returned: {2}", sourceIndex, destinationIndex, resultString);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(" Make Routes from Terminal: {0}", ex);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }
    }
}
