/*
 * Implements a console command that asks the routing server to create routes from a source to a
 * destination. MakeRoute reads the arguments and then builds an addressed specifier in one of two
 * ways. If both source and destination parse as addresses, it builds the specifier directly;
 * otherwise it resolves a named specifier through the routing context. The specifier goes to the
 * routing server's MakeRoutes, and every result returned is printed on one line. A failure to
 * parse or resolve, or any exception, ends the command with a printed message.
 */
using System;
using System.Linq;
using System.Text;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib.Misc;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;
using PRIRORA.Options;
using Argument = PRIRORA.CmdInterp.Argument;
using PRIRORA.Misc;
using PRIRORA.StatusBarLib;

// ReSharper disable once CheckNamespace
namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Command that makes routes between a source and a destination,
    /// optionally on behalf of a client.
    /// </summary>
    internal sealed class MakeRouteCmd
    {
        private const string SourceDescriptionKeyword = "source";
        private const string DestinationDescriptionKeyword = "destination";
        private const string ClientDescriptionKeyword = "client";
        private const string ReplaceKeyword = "replace";

        private readonly IRoutingContext _context;

        /// <summary>
        /// Initialises the command instance with the supplied supporting <see cref="IRoutingContext"/>.
        /// </summary>
        /// <param name="context">
        /// Supporting <see cref="IRoutingContext"/> instance.
        /// </param>
        public MakeRouteCmd(IRoutingContext context)
        {
            _context = context;
        }

        /// <summary>
        /// The effective command to add to the interpreter.
        /// </summary>
        public Cmd Cmd
        {
            get
            {
                // Source and destination are positional and mandatory, while client and replace
                // are optional switches.
                var args = new Argument[]
                {
                    new MandatoryArgument(SourceDescriptionKeyword, "Domain name or address of the source ('host.subhost.slot.name[.component]')"),
                    new MandatoryArgument(DestinationDescriptionKeyword, "Domain name or address of the destination ('host.subhost.slot.name[.component]')"),
                    new SwitchValueArgument('c', ClientDescriptionKeyword, "Domain name or host ID of the client of the route (local host if not specified)"),
                    new SwitchArgument('r', ReplaceKeyword, "Whether to replace existing routes automatically if necessary.")
                };

                // Each access to Cmd builds a fresh argument array and a new command object.
                return new Cmd("MAKE", "Make routes between sources and destinations.",
                    MakeRoute, args);
            }
        }

        private void MakeRoute(UserArgumentValues argValues)
        {
            try
            {

                string sourceDescription;
                // These arguments are declared mandatory, so their values are read without testing
                // the returned flag.
                argValues.GetValueForArgument(SourceDescriptionKeyword, out sourceDescription);

                string destinationDescription;
                argValues.GetValueForArgument(DestinationDescriptionKeyword, out destinationDescription);

                string clientDescription;
                if (!argValues.GetValueForArgument(ClientDescriptionKeyword, out clientDescription))
                {
                    // Without a client switch the local host's name is used, both for named
                    // resolution and in the messages.
                    clientDescription = _context.NetManager.LocalName;
                }

                bool replace = argValues.ArgumentIsPresent(ReplaceKeyword);

                AddressedRoutesSpecifier addrRoutesSpecifier;
                Address sourceAddress;
                // An address-form source takes this path, so the destination must also parse as an
                // address; no name resolution is tried for it, and the client switch is not
                // applied; the replace switch is.
                if (Address.TryParse(sourceDescription, out sourceAddress))
                {
                    Address destinationAddress;
                    // A destination that is not an address fails here, even if it would resolve as
                    // a name.
                    if (!Address.TryParse(destinationDescription, out destinationAddress))
                    {
                        Console.WriteLine(" Failed to resolve {0} and {1} for {2}.", sourceDescription, destinationDescription, clientDescription);
                        return;
                    }

                    addrRoutesSpecifier = new AddressedRoutesSpecifier(sourceAddress, destinationAddress) { Replace = replace };
                }
                else
                {
                    // On this path both descriptions are treated as domain names, and the client
                    // name and the IP layer are passed along for resolution.
                    var specifier = new NamedRoutesSpecifier(new DomainName(sourceDescription), new DomainName(destinationDescription))
                    {
                        ClientName = new DomainName(clientDescription),
                        Layer = Layers.Ip,
                        Replace = replace,
                    };

                    // Any result other than Ok is printed along with the inputs, and nothing is
                    // sent to the routing server.
                    var resolveResult = _context.ResolveToAddressedRoutesSpecifier(specifier, out addrRoutesSpecifier);

                    if (resolveResult != Result.Ok)
                    {
                        Console.WriteLine(" Failed to resolve {0} and {1} for {2}; returned: {3}",
                            sourceDescription, destinationDescription, clientDescription, resolveResult);

                        return;
                    }
                }

                // Both branches reach this point with a populated addressed specifier.
                var results = _context.RoutingServer.MakeRoutes(addrRoutesSpecifier);

                var resultsBuilder = new StringBuilder();

                // The results are appended separated by commas.
                foreach (var result in results)
                {
                    // For results A and B, the builder is empty before A, so no separator is
                    // added; afterwards it holds "A, B".
                    resultsBuilder.Append(resultsBuilder.Length > 0 ? ", " : "").Append(result);
                }

                Console.WriteLine(" Make route between {0} and {1}; returned: {2}",
                    sourceDescription, destinationDescription, resultsBuilder);
            }
            catch (Exception e)
            {
                // Exceptions from resolution or route making are reported by their message only.
                Console.WriteLine(" Encountered an error making route: {0}",
                    e.Message);
            }
        }
    }
}
