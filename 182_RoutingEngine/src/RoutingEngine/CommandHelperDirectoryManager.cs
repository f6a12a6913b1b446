/*
 * Registers a terminal command that makes one route per index over a closed range of integers, by
 * substituting each index into a source pattern and a destination pattern. ExecuteMakeRange reads
 * the parsed arguments on the calling thread. It then hands the loop to a background task, so the
 * command returns before any route is made. For each index, the pair of names is parsed as
 * addresses if possible, or otherwise resolved through the router as domain names. The resulting
 * specifier is passed to the router's routing server, and the per-route results are printed.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;
using System.Text;
using System.Threading.Tasks;


namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Class containing the make range routes command as a property
    /// </summary>
    internal sealed class CommandHelperDirectoryManager
    {
        /// <summary>
        /// These names are the keys that the Cmd definition registers and that ExecuteMakeRange
        /// uses to look values up, so each pair must stay identical.
        /// </summary>
        private const string SourceArgument = "source";
        private const string DestinationArgument = "destination";
        private const string MinIndexArgument = "min index";
        private const string MaxIndexArgument = "max index";
        private const string ClientArgument = "client";
        private const string ReplaceArgument = "replace";

        /// <summary>
        /// Used both to resolve domain names into addresses and, through its RoutingServer, to make
        /// the routes.
        /// </summary>
        private readonly Router router;

        public CommandHelperDirectoryManager(Router router)
        {
            this.router = router;
        }

        /// <summary>
        /// Each read builds a new Cmd whose handler is ExecuteMakeRange, bound to this instance's
        /// router.
        /// </summary>
        public Cmd DetachPackage
        {
            get
            {
                return new Cmd("MAKERange",
                    "Make routes between contiguous sources and destinations.",
                    ExecuteMakeRange,
                    new MandatoryArgument(SourceArgument, "Domain name or address of the sources ('host.subhost.slot.name[.component]'), where \"X\" specifies the range element."),
                    new MandatoryArgument(DestinationArgument, "Domain name or address of the destination ('host.subhost.slot.name[.component]'), where \"X\" specifies the range element."),
                    new MandatoryArgument(MinIndexArgument, "Minimum value for X."),
                    new MandatoryArgument(MaxIndexArgument, "Maximum value for X."),
                    new SwitchValueArgument('c', ClientArgument, "Domain name or host ID of the client of the route (local host if not specified)"),
                    new SwitchArgument('r', ReplaceArgument, "Whether to replace existing routes automatically if necessary."));
            }
        }

        private void ExecuteMakeRange(UserArgumentValues arguments)
        {
            try
            {
                // A missing mandatory value is handled by the assertion; the pattern is only read
                // after this check.
                if (!arguments.GetValueForArgument(SourceArgument, out var sourcePattern))
                {
                    PriroraAssert.Assert(false, "Source I/O argument not supplied");
                }

                // A pattern without ".X" is reported but not rejected, so the same unchanged name
                // is then used for every index.
                if (!sourcePattern.Contains(".X"))
                {
                    Console.WriteLine("Source range element not found");
                }

                if (!arguments.GetValueForArgument(DestinationArgument, out var destinationPattern))
                {
                    PriroraAssert.Assert(false, "Destination I/O argument not supplied");
                }

                if (!destinationPattern.Contains(".X"))
                {
                    Console.WriteLine("Destination range element not found");
                }

                if (!arguments.GetInt32ValueForArgument(MinIndexArgument, out var minIndex))
                {
                    PriroraAssert.Assert(false, "Min index argument not supplied");
                }

                if (!arguments.GetInt32ValueForArgument(MaxIndexArgument, out var maxIndex))
                {
                    PriroraAssert.Assert(false, "Max index argument not supplied");
                }

                // Without the client switch, the local host's name from NetManager is used.
                if (!arguments.GetValueForArgument(ClientArgument, out var clientName))
                {
                    clientName = NetManager.Instance.LocalName;
                }

                // The switch is read here so that the background task captures a plain bool rather
                // than the argument object.
                bool replace = arguments.ArgumentIsPresent(ReplaceArgument);
                // The task is not awaited, so the outer catch sees only failures in argument
                // handling and task start; failures inside the loop reach the inner catch.
                Task.Run(() =>
                    {
                        try
                        {
                            ThreadManager.AddAndSetDebugName("Make Routes from Terminal");
                            // Both bounds are inclusive; if minIndex is greater than maxIndex, the
                            // loop body never runs and nothing is printed.
                            for (int i = minIndex; i <= maxIndex; i++)
                            {
                                AddressedRoutesSpecifier specifier;
                                // Every ".X" is replaced, so with i = 3, "host.sub.X.in" becomes
                                // "host.sub.3.in", and ".Xa" would become ".3a".
                                string sourceName = sourcePattern.Replace(".X", $".{i}");
                                string destinationName = destinationPattern.Replace(".X", $".{i}");

                                // When both names parse as addresses, they are used directly, and
                                // the client name and replace switch are not attached to the
                                // specifier.
                                if (Address.TryParse(sourceName, out var sourceAddress))
                                {
                                    if (!Address.TryParse(destinationName, out var destinationAddress))
                                    {
                                        Console.WriteLine(" Failed to resolve {0} and {1} for {2}.", sourceName,
                                            destinationName, clientName);
                                        // Returning here ends the whole task, so indices after the
                                        // failing one are not attempted.
                                        return;
                                    }

                                    specifier = new AddressedRoutesSpecifier(sourceAddress, destinationAddress);
                                }
                                else
                                {
                                    // The named path carries the client, the Application layer and
                                    // the replace mode: All with the switch, None without it.
                                    var namedSpecifier = new NamedRoutesSpecifier(new DomainName(sourceName),
                                        new DomainName(destinationName))
                                    {
                                        ClientName = new DomainName(clientName),
                                        Layer = Layers.Application,
                                        ReplaceMode = replace ?
                                            ReplaceMode.All :
                                            ReplaceMode.None
                                    };

                                    // Any result other than Ok stops the remaining indices, the
                                    // same as an address parse failure.
                                    Result resolveResult = RouterStreamExtensions.ResolveToAddressedRoutesSpecifier(router, namedSpecifier, out specifier);
                                    if (resolveResult != Result.Ok)
                                    {
                                        Console.WriteLine(
                                            " Failed to resolve {0} and {1} for {2}; returned: {3}", sourceName,
                                            destinationName, clientName, resolveResult);
                                        return;
                                    }
                                }

                                Result[] results = router.RoutingServer.MakeRoutes(specifier);
                                StringBuilder builder = new StringBuilder();
                                // The results are joined, separated by commas.
                                foreach (Result result in results)
                                {
                                    // A separator is prepended only once the builder has content,
                                    // so [Ok, Ok] prints as "Ok, Ok".
                                    builder.Append(builder.Length > 0 ? ", " : "").Append(result);
                                }

                                Console.WriteLine(" Make route between {0} and {1}; returned: {2}", sourceName,
                                    destinationName, builder);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Catching here keeps an exception from ending the task without being
                            // reported on the terminal.
                            Console.WriteLine(" Make Routes from Terminal: {0}", ex);
                        }
                        finally
                        {
                            // Runs on both success and failure, so the debug name set at the start
                            // of the task is always cleared.
                            ThreadManager.ClearDebugName();
                        }
                    }
                );
            }
            catch (Exception ex)
            {
                Console.WriteLine(" Encountered an error making route: {0}", ex.Message);
            }
        }
    }
}
