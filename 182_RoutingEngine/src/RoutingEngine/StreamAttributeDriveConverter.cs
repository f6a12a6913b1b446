/*
 * Defines the terminal MAKERange command, which makes one route per integer index in an inclusive
 * range by putting each index in place of the ".X" placeholder in source and destination patterns.
 * The handler reads the arguments synchronously, then does all per-index work on one background
 * task. That work builds the index's strings, turns them into an addressed specifier by direct
 * address parsing or name resolution through QuoteActivity, calls MakeRoutes and prints the
 * results. Indices run in ascending order, and a resolution failure ends the task, leaving routes
 * made for earlier indices in place.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    sealed class StreamAttributeDriveConverter
    {
        /// <summary>
        /// Argument names shared by CmdRoutedPending's definition and the lookups in
        /// MakeCmdInvoked; the two must match.
        /// </summary>
        const string ArgElementSrc = "source";
        const string ArgElementDst = "destination";
        const string ArgIndexMin = "min index";
        const string ArgIndexMax = "max index";
        const string ArgClient = "client";

        const string SwitchReplace = "replace";
        const string SwitchAllowRestricted = "allow restricted";

        readonly Router router;

        public StreamAttributeDriveConverter(Router clientRouter)
        {
            router = clientRouter;
        }

        /// <summary>
        /// Builds a new MAKERange definition on each read: source, destination, min index and max
        /// index are mandatory, followed by the optional client value and the two flags.
        /// </summary>
        public Cmd CmdRoutedPending {
            get {
                return new Cmd(
                    "MAKERange",
                    "Make routes between contiguous sources and destinations.",
                    MakeCmdInvoked,
                    new MandatoryArgument(
                            ArgElementSrc,
                            "Domain name or address of the sources ('host.subhost.slot.name[.component]'), where \"X\" specifies the range element."),
                    new MandatoryArgument(
                            ArgElementDst,
                            "Domain name or address of the destination ('host.subhost.slot.name[.component]'), where \"X\" specifies the range element."),
                    new MandatoryArgument(
                        ArgIndexMin,
                        "Minimum value for X."),
                    new MandatoryArgument(
                        ArgIndexMax,
                        "Maximum value for X."),
                    new SwitchValueArgument(
                        'c',
                        ArgClient,
                        "Domain name or host ID of the client of the route (local host if not specified)"),
                    new SwitchArgument(
                        'r',
                        SwitchReplace,
                        "Whether to replace existing routes automatically if necessary."),
                    new SwitchArgument(
                        'a',
                        SwitchAllowRestricted,
                        "Whether to allow routes to restricted destinations.")
                    );
            }
        }

        void MakeCmdInvoked(UserArgumentValues uargs)
        {
            string src;
            string dst;
            string clientName;
            bool replace;
            bool allowRestricted;
            int minIndex;
            int maxIndex;

            try {
                // Parse out key args.
                if (!uargs.GetValueForArgument(ArgElementSrc, out src)) {
                    PriroraAssert.Assert(false, "Source I/O argument not supplied");
                }
                // A missing ".X" is only reported and execution continues; Replace then finds
                // nothing, so every index uses the same unchanged strings.
                if (!src.Contains(".X")) {
                    Console.WriteLine("Source range element not found");
                }

                if (!uargs.GetValueForArgument(ArgElementDst, out dst)) {
                    PriroraAssert.Assert(false, "Destination I/O argument not supplied");
                }
                if (!dst.Contains(".X")) {
                    Console.WriteLine("Destination range element not found");
                }

                // The bounds are read as 32-bit integers; if min exceeds max the loop runs zero
                // times and nothing is printed.
                if (!uargs.GetInt32ValueForArgument(ArgIndexMin, out minIndex)) {
                    PriroraAssert.Assert(false, "Min index argument not supplied");
                }
                if (!uargs.GetInt32ValueForArgument(ArgIndexMax, out maxIndex)) {
                    PriroraAssert.Assert(false, "Max index argument not supplied");
                }
                if (!uargs.GetValueForArgument(ArgClient, out clientName)) {
                    // Without -c the client defaults to the local host's name.
                    clientName = NetManager.Instance.LocalName;
                }

                // Get switches.
                replace = uargs.ArgumentIsPresent(SwitchReplace);
                allowRestricted = uargs.ArgumentIsPresent(SwitchAllowRestricted);

                // Call on MakeRoutes in a *new task* to ensure that despite any
                // blocking, the call to MAKE will return immediately.
                Task.Run(() => {
                    try {
                        ThreadManager.AddAndSetDebugName(
                            "Make Routes from Terminal");

                        // Both bounds are inclusive: min 1 and max 3 give indices 1, 2 and 3, each
                        // finished before the next starts.
                        for (int i = minIndex; i <= maxIndex; i++) {
                            AddressedRoutesSpecifier routesSpecifier;
                            Address srcAddress;

                            string srcThisIdx;
                            string dstThisIdx;

                            // Replace substitutes every ".X" occurrence, including one at the
                            // start of a longer segment: with i = 4, "h.s.slot.X" becomes
                            // "h.s.slot.4", and "h.Xa" becomes "h.4a".
                            srcThisIdx = src.Replace(".X", string.Format(".{0}", i));
                            dstThisIdx = dst.Replace(".X", string.Format(".{0}", i));

                            // As in MAKE, an address source requires an address destination, and
                            // this branch passes only the two addresses on.
                            if (Address.TryParse(srcThisIdx, out srcAddress)) {
                                Address dstAddress;
                                if (!Address.TryParse(dstThisIdx, out dstAddress)) {
                                    Console.WriteLine(" Failed to resolve {0} and {1} for {2}.", srcThisIdx, dstThisIdx,
                                        clientName);
                                    // This return leaves the whole task, so higher indices are not
                                    // attempted.
                                    return;
                                }
                                routesSpecifier = new AddressedRoutesSpecifier(srcAddress, dstAddress);
                            }
                            else {
                                NamedRoutesSpecifier namedRoutesSpecifier;

                                namedRoutesSpecifier = new NamedRoutesSpecifier(new DomainName(srcThisIdx),
                                    new DomainName(dstThisIdx))
                                {
                                    ClientName = new DomainName(clientName),
                                    Layer = Layers.Application,
                                    ReplaceMode = (replace
                                        ? ReplaceMode.DropRoutesIfNecessary
                                        : ReplaceMode.NoDropping)
                                };

                                // Each index's names are resolved separately; a non-Ok result also
                                // ends the task at this index.
                                Result result = ConnectionTypeDriveConverter.QuoteActivity(
                                    router,
                                    namedRoutesSpecifier,
                                    allowRestricted,
                                    out routesSpecifier);

                                if (result != Result.Ok) {
                                    Console.WriteLine(
                                        " Failed to resolve {0} and {1} for {2}; returned: {3}",
                                        srcThisIdx, dstThisIdx, clientName, result);
                                    return;
                                }
                            }

                            // MakeRoutes runs synchronously inside the task, so each index's
                            // results print before the next index is resolved.
                            Result[] results = router.RoutingServer.MakeRoutes(routesSpecifier);
                            StringBuilder resultNames = new StringBuilder();
                            foreach (var r in results) {
                                // The separator is added only once the builder holds text, giving
                                // "A, B" rather than ", A, B".
                                resultNames.Append(resultNames.Length > 0 ? ", " : "").Append(r);
                            }

                            Console.WriteLine(
                                " Make route between {0} and {1}; returned: {2}",
                                srcThisIdx, dstThisIdx, resultNames);
                        }
                    }
                    catch (Exception ex) {
                        // An exception at any index stops the remaining ones and prints the full
                        // exception; the outer catch never sees it because the task runs after the
                        // handler returns.
                        Console.WriteLine(" Make Routes from Terminal: {0}", ex);
                    }
                    finally {
                        ThreadManager.ClearDebugName();
                    }
                });
            }
            catch (Exception ex) {
                Console.WriteLine(" Encountered an error making route: {0}", ex.Message);
            }
        }
    }
}
