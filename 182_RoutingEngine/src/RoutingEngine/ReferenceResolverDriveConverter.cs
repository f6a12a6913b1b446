/*
 * Defines the terminal MAKE command, which creates a route between one source and one destination
 * for a client host. The handler reads the arguments and builds an addressed route specifier,
 * either by parsing both ends as addresses or by resolving them as domain names through
 * ConnectionTypeDriveConverter.QuoteActivity. It then hands the specifier to the router's routing
 * server on a background task. A resolution failure is reported on the console and stops the
 * command before any route is requested.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

[assembly: CommandDefinitionClass(typeof(RoutingEngine.ReferenceResolverDriveConverter))]
[assembly: CommandDefinitionClass(typeof(RoutingEngine.StreamAttributeDriveConverter))]



namespace PRIRORA.RoutingEngine
{
    sealed class ReferenceResolverDriveConverter
    {
        /// <summary>
        /// Argument names shared by the definition in Cmd and the lookups in MakeCmdInvoked; both
        /// sides must use identical strings.
        /// </summary>
        const string ArgSrc = "source";
        const string ArgDst = "destination";
        const string ArgClient = "client";
        const string SwitchReplace = "replace";
        const string SwitchAllowRestricted = "allow restricted";

        readonly Router router;

        public ReferenceResolverDriveConverter(Router clientRouter)
        {
            router = clientRouter;
        }

        /// <summary>
        /// Builds a fresh definition on every read, with MakeCmdInvoked as handler: source and
        /// destination are mandatory, client takes a value, replace and allow restricted are plain
        /// flags.
        /// </summary>
        public Cmd Cmd
        {
            get {
                return new Cmd(
                    "MAKE",
                    "Make a route between a source and destination.",
                    MakeCmdInvoked,
                    new MandatoryArgument(
                            ArgSrc,
                            "Domain name or address of the source ('host.subhost.slot.name[.component]')"),
                    new MandatoryArgument(
                            ArgDst,
                            "Domain name or address of the destination ('host.subhost.slot.name[.component]')"),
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

            try {
                uargs.GetValueForArgument(ArgSrc, out src);
                uargs.GetValueForArgument(ArgDst, out dst);
                if (
                    !uargs.GetValueForArgument(ArgClient, out clientName)) {
                    // Without -c the client defaults to the local host's name.
                    clientName = NetManager.Instance.LocalName;
                }
                replace = uargs.ArgumentIsPresent(SwitchReplace);
                allowRestricted = uargs.ArgumentIsPresent(SwitchAllowRestricted);

                AddressedRoutesSpecifier routesSpecifier;
                Address srcAddress;

                // If the source parses as an address the destination must parse too, with no name
                // fallback, so an address paired with a domain name fails here; in this branch
                // only the two addresses reach the specifier.
                if (Address.TryParse(src, out srcAddress)) {
                    Address dstAddress;
                    if (!Address.TryParse(dst, out dstAddress)) {
                        Console.WriteLine(" Failed to resolve {0} and {1} for {2}.", src, dst,
                            clientName);
                        return;
                    }
                    routesSpecifier = new AddressedRoutesSpecifier(srcAddress, dstAddress);
                }
                else {
                    NamedRoutesSpecifier namedRoutesSpecifier;

                    // Otherwise both strings are treated as domain names at the application layer;
                    // -r turns the replace mode from NoDropping into DropRoutesIfNecessary.
                    namedRoutesSpecifier = new NamedRoutesSpecifier(new DomainName(src), new DomainName(dst))
                    {
                        ClientName = new DomainName(clientName),
                        Layer = Layers.Application,
                        ReplaceMode = (replace
                            ? ReplaceMode.DropRoutesIfNecessary
                            : ReplaceMode.NoDropping)
                    };

                    // QuoteActivity resolves the named specifier into the addressed one used
                    // below, honouring allowRestricted; routesSpecifier is only used after an Ok
                    // result.
                    Result result = ConnectionTypeDriveConverter.QuoteActivity(
                        router,
                        namedRoutesSpecifier,
                        allowRestricted,
                        out routesSpecifier);

                    if (result != Result.Ok) {
                        Console.WriteLine(
                            " Failed to resolve {0} and {1} for {2}; returned: {3}",
                            src, dst, clientName, result);
                        return;
                    }
                }

                // Call on MakeRoutes in a *new task* to ensure that despite any
                // blocking, the call to MAKE will return immediately.
                Task.Run(() => {
                    // The task runs after the handler has returned, so this catch is the only
                    // place its exceptions surface; finally clears the debug name whether
                    // MakeRoutes succeeds or throws.
                    try {
                        ThreadManager.AddAndSetDebugName(
                            "Make Routes from Terminal");
                        Result[] results = router.RoutingServer.MakeRoutes(routesSpecifier);
                        StringBuilder resultNames = new StringBuilder();
                        // The result codes are appended separated by commas.
                        foreach (var r in results) {
                            if (resultNames.Length > 0) {
                                resultNames.Append(", ");
                            }
                            // Two result codes A and B print as "A, B".
                            resultNames.Append(r);
                        }
                        Console.WriteLine(
                            " Make route between {0} and {1}; returned: {2}",
                            src, dst, resultNames);
                    }
                    catch (Exception ex) {
                        Console.WriteLine(" Make Routes from Terminal: {0}", ex);
                    }
                    finally {
                        ThreadManager.ClearDebugName();
                    }
                });
            }
            catch (Exception ex) {
                // Covers argument reading and resolution only, and shows just the message, whereas
                // the task's handler prints the whole exception.
                Console.WriteLine(" Encountered an error making route: {0}", ex.Message);
            }
        }
    }
}
