/*
 * Provides the MAKE command, which makes routes between a source and a destination. MakeRoute
 * stores the argument text in a MakeRouteJob and builds an AddressedRoutesSpecifier. It uses the
 * two addresses directly when both parse, or else resolves domain names through
 * ReferenceDictionarySymbolSite.ConnectNode. The job then runs on a thread-pool task, so the
 * command returns before the routes are made. The task calls RoutingServer.MakeRoutes and prints
 * its results. Errors from either stage are printed, not thrown.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine {
    internal sealed class QueueStreamSymbolSite {
        /// <summary>
        /// These names are used both in the Cmd definition and in the lookups in MakeRoute, so they
        /// must stay the same in both places.
        /// </summary>
        const string SourceArg = "source";
        const string DestinationArg = "destination";
        const string ClientArg = "client";
        const string ReplaceArg = "replace";

        readonly Router router;
        public QueueStreamSymbolSite(Router router) => this.router = router;

        public Cmd DisposeFunction =>
            new Cmd(
                "MAKE",
                "Make a route between a source and destination.",
                MakeRoute,
                new MandatoryArgument(SourceArg, "Domain name or address of the source ('host.subhost.slot.name[.component]')"),
                new MandatoryArgument(DestinationArg, "Domain name or address of the destination ('host.subhost.slot.name[.component]')"),
                new SwitchValueArgument('c', ClientArg, "Domain name or host ID of the client of the route (local host if not specified)"),
                new SwitchArgument('r', ReplaceArg, "Whether to replace existing routes automatically if necessary.")
                );

        void MakeRoute(UserArgumentValues args) {
            var context = new MakeRouteJob();
            context.Owner = this;
            try {
                args.GetValueForArgument(SourceArg, out context.Source);
                args.GetValueForArgument(DestinationArg, out context.Destination);
                // The client defaults to the local name. In the address branch it appears only in
                // the error message, and the replace switch is not used there.
                if (!args.GetValueForArgument(ClientArg, out var client)) client = NetManager.Instance.LocalName;
                var replace = args.ArgumentIsPresent(ReplaceArg);
                // The address branch is chosen only from the source. If the source parses as an
                // address and the destination does not, the command fails; the destination is not
                // tried as a domain name.
                if (Address.TryParse(context.Source, out var source)) {
                    if (!Address.TryParse(context.Destination, out var dest)) {
                        Console.WriteLine(" Failed to resolve {0} and {1} for {2}.", context.Source, context.Destination, client);
                        return;
                    }

                    context.Specifier = new AddressedRoutesSpecifier(source, dest);
                }
                else {
                    // Name resolution always uses layer L2. The replace switch chooses
                    // ReplaceMode.Replace, and its absence chooses ReplaceMode.None.
                    var specifier = new NamedRoutesSpecifier(new DomainName(context.Source), new DomainName(context.Destination)) {
                        ClientName = new DomainName(client),
                        Layer = Layers.L2,
                        ReplaceMode = replace ? ReplaceMode.Replace : ReplaceMode.None
                    };
                    // The resolved specifier is written straight into the job's field through the
                    // out parameter. Any result other than Result.Ok is printed, and no task is
                    // started.
                    var result = ReferenceDictionarySymbolSite.ConnectNode(router, specifier, out context.Specifier);
                    if (result != Result.Ok) {
                        Console.WriteLine(" Failed to resolve {0} and {1} for {2}; returned: {3}", context.Source, context.Destination, client, result);
                        return;
                    }
                }

                // The task is not awaited, so this catch covers only parsing and resolution.
                // Failures while making routes are caught inside Run.
                Task.Run(context.Run);
            }
            catch (Exception ex) {
                Console.WriteLine(" Encountered an error making route: {0}", ex.Message);
            }
        }

        /// <summary>
        /// The fields are public so the out arguments in MakeRoute can write into them. All of them
        /// are set before Task.Run and are only read afterwards.
        /// </summary>
        private sealed class MakeRouteJob {
            public QueueStreamSymbolSite Owner;
            public AddressedRoutesSpecifier Specifier;
            public string Source;
            public string Destination;

            public void Run() {
                try {
                    // The debug name is set on the pool thread that runs the job and is cleared in
                    // the finally block, so the thread does not keep it for later work.
                    ThreadManager.AddAndSetDebugName("Make Routes from Terminal");
                    var fromTerminal = Owner.router.RoutingServer.MakeRoutes(Specifier);
                    var sb = new StringBuilder();
                    // Every result of MakeRoutes is appended, separated by commas.
                    foreach (var item in fromTerminal) sb.Append(sb.Length > 0 ? ", " : "").Append(item);
                    Console.WriteLine(" Make route between {0} and {1}; returned: {2}", Source, Destination, sb);
                }
                catch (Exception ex) {
                    // The whole exception is printed here, whereas MakeRoute prints only the
                    // message.
                    Console.WriteLine(" Make Routes from Terminal: {0}", ex);
                }
                finally {
                    ThreadManager.ClearDebugName();
                }
            }
        }
    }
}
