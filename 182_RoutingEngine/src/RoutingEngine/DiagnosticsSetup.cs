/*
 * Wires routing-engine reactions and console commands into server startup through MEF composition.
 * Three shared bootstrap components subscribe in their constructors to network-manager events: two
 * republish the queue of each route governed by a permission that is adjusted or about to be
 * deregistered, and one drops client tracking for a domain whose network status changes. A fourth
 * bootstrap component registers a ROUTE command level that includes the FILE and MAKE commands
 * defined here. Each of these is a small class that builds a Cmd and runs it against an
 * IRoutingContext. Command handlers catch exceptions and report outcomes on the console instead of
 * throwing.
 */
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Diagnostics;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Composition;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// A shared part gives one instance per container, so the subscription in the constructor is
    /// made once and is active as soon as the part is composed; this class never unsubscribes.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    sealed class PermissionAdjustedRoutePublisher : IServerBootstrapComponent
    {
        readonly IRoutingContext context;

        [ImportingConstructor]
        PermissionAdjustedRoutePublisher([Import] IRoutingContext context)
        {
            this.context = context;

            this.context.NetManager.Permissions.PermissionAdjusted += OnPermissionAdjusted;
        }

        void OnPermissionAdjusted(
            object sender,
            RegistrationEventArgs<Permission> e
            )
        {
            // The routing table is asked for the routes governed by the changed permission, and
            // each one's queue is published again. If no route is governed by it, nothing is
            // published.
            foreach (Route route in context.Routes.GetRoutesGovernedByPermission(e.Item))
                context.RoutingServer.PublishQueue(route);
        }
    }

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    sealed class PermissionDeregistrationRoutePublisher : IServerBootstrapComponent
    {
        readonly IRoutingContext context;

        [ImportingConstructor]
        PermissionDeregistrationRoutePublisher([Import] IRoutingContext context)
        {
            this.context = context;

            // The handler is attached to the to-be-deregistered event, so the lookup below runs
            // with the permission still carried in the event arguments.
            this.context.NetManager.Permissions.PermissionToBeDeregistered += OnPermissionToBeDeregistered;
        }

        void OnPermissionToBeDeregistered(
            object sender,
            RegistrationEventArgs<Permission> e
            )
        {
            foreach (Route route in context.Routes.GetRoutesGovernedByPermission(e.Item))
                context.RoutingServer.PublishQueue(route);
        }
    }

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    sealed class DomainNetworkStatusHandler : IServerBootstrapComponent
    {
        static readonly SeverityTraceSource trace = RoutingTraceSource.Trace;

        readonly DialogTableBuilderType clientTracker;

        /// <summary>
        /// Both parameters are imported even without Import attributes, because MEF treats every
        /// importing-constructor parameter as an import.
        /// </summary>
        [ImportingConstructor]
        DomainNetworkStatusHandler(IRoutingContext context, DialogTableBuilderType clientTracker)
        {
            this.clientTracker = clientTracker;

            context.NetManager.Domains.DomainNetworkStatusChanged += OnDomainNetworkStatusChanged;
        }

        void OnDomainNetworkStatusChanged(
            object sender,
            NetworkStatusEventArgs<Address> e
            )
        {
            trace.TraceEvent(TraceEventType.Start, 0, "Domains_DomainNetworkStatusChanged '{0}'.", e);
            // The try/finally pairs each Start trace with a Stop trace even when a tracker call
            // throws. The exception itself still propagates to whoever raised the event.
            try
            {
                Address address = e.Id;

                // Only host-ID addresses call EnableAspect, passing the host ID. Every address,
                // whatever status the event reports, then goes through DeleteClient.
                if (address.IsHostID)
                    clientTracker.EnableAspect(address.HostID);

                clientTracker.DeleteClient(address);
            }
            finally
            {
                trace.TraceEvent(TraceEventType.Stop, 0, "Domains_DomainNetworkStatusChanged '{0}'.", e);
            }
        }
    }

    sealed class FileRoutesCommand
    {
        readonly IRoutingContext context;

        public FileRoutesCommand(IRoutingContext context)
        {
            this.context = context;
        }

        public Cmd Command
        {
            get
            {
                return
                    new Cmd(
                        "FILE",
                        "Read or write all routes from/to file.",
                        ExecuteFileCommand,
                        new MandatoryArgument("action", "Either 'r' for read or 'w' for write"),
                        new MandatoryArgument("filepath", "Path of xml file to read from or write to.")
                        );
            }
        }

        void ExecuteFileCommand(UserArgumentValues arguments)
        {
            try
            {
                string filePath;
                // If the filepath argument is absent, the command does nothing and prints nothing.
                if (arguments.GetValueForArgument("filepath", out filePath))
                {
                    string action;
                    // The return value is ignored. A missing action leaves null, which falls
                    // through to the default case.
                    arguments.GetValueForArgument("action", out action);

                    // The using statement disposes the builder after the switch on every path,
                    // including the failure messages.
                    using (SelectionSiteBuilderType builder = new SelectionSiteBuilderType(this.context))
                        switch (action)
                        {
                            // Matching is exact and case-sensitive, so "R" or "read" reach the
                            // default case.
                            case "r":
                                if (!builder.IncreaseProcess(filePath))
                                    Console.WriteLine("Failed to load routes from path \"{0}\"", filePath);
                                break;
                            case "w":
                                if (!builder.ClearCommand(filePath))
                                    Console.WriteLine("Failed to write routes to path \"{0}\"", filePath);
                                break;
                            default:
                                Console.WriteLine("Read the manual");
                                break;
                        }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is printed, so the console never shows the stack
                // trace or inner exceptions.
                Console.WriteLine(" Encountered an error: {0}", ex.Message);
            }
        }
    }

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    sealed
    class RouteCommandsRegistrar
    :
        IServerBootstrapComponent
    {
        /// <summary>
        /// All registration happens in this constructor. FindOrAddLevel reuses a ROUTE level if one
        /// exists, and each chained AddCmd adds one command to it. Only the last command also
        /// receives the streamer registry.
        /// </summary>
        [ImportingConstructor]
        RouteCommandsRegistrar(
            [Import]
            CmdLevelProvider cmdLevelProvider,
            [Import]
            Router router,
            [Import]
            SignalTypeStreamerRegistry streamerRegistry
            )        
        {
            cmdLevelProvider
            .CmdLevel
            .FindOrAddLevel("ROUTE", "Make, unmake and interrogate routes")
            .AddCmd(new MakeRoutesCommand(router).Command)
            .AddCmd(new StubEventArgsBuilderType(router).DetachMethod)
            .AddCmd(new PathInvokerBuilderType(router).UncheckDisk)
            .AddCmd(new FileRoutesCommand(router).Command)
            .AddCmd(new PluginScopeBuilderType(router).BuildImage)
            .AddCmd(new NetworkResolverBuilderType(router, streamerRegistry).ViewConnection);
        }
    }

    sealed class MakeRoutesCommand
    {
        /// <summary>
        /// These constants are used both to declare the arguments and to read their values, which
        /// keeps the two names in step.
        /// </summary>
        const String sourceName = "source";
        const String destinationName = "destination";
        const String clientName = "client";
        const String replaceName = "replace";

        readonly IRoutingContext context;

        public MakeRoutesCommand(IRoutingContext context)
        {
            this.context = context;
        }

        public Cmd Command
        {
            get
            {
                return new Cmd(
                    "MAKE",
                    "Make routes between sources and destinations.",
                    ExecuteMakeCommand,
                    new MandatoryArgument(sourceName, "Domain name or address of the source ('host.subhost.slot.name[.component]')"),
                    new MandatoryArgument(destinationName, "Domain name or address of the destination ('host.subhost.slot.name[.component]')"),
                    new SwitchValueArgument('c', clientName, "Domain name or host ID of the client of the route (local host if not specified)"),
                    new SwitchArgument('r', replaceName, "Whether to replace existing routes automatically if necessary.")
                );
            }
        }

        void ExecuteMakeCommand(UserArgumentValues arguments)
        {
            try
            {
                String source;
                arguments.GetValueForArgument(sourceName, out source);
                String destination;
                arguments.GetValueForArgument(destinationName, out destination);
                String client;
                // When the -c switch is absent, the client defaults to the local host's name.
                if (!arguments.GetValueForArgument(clientName, out client))
                    client = context.NetManager.LocalName;
                // Replace is true only when the -r switch is given.
                Boolean replace = arguments.ArgumentIsPresent(replaceName);

                AddressedRoutesSpecifier specifier;
                Address sourceAddress, destinationAddress;

                // If the source parses as an Address, the destination must parse as well. This
                // branch builds the specifier from the two addresses alone, so client and replace
                // play no part in it. For example, a source of "h.s.1.n" with a destination of
                // "foo" prints the failure and returns.
                if (Address.TryParse(source, out sourceAddress))
                {
                    if (!Address.TryParse(destination, out destinationAddress))
                    {
                        Console.WriteLine(" Failed to resolve {0} and {1} for {2}.", source, destination, client);

                        return;
                    }

                    specifier = new AddressedRoutesSpecifier(sourceAddress, destinationAddress);
                }
                else
                {
                    // Otherwise both strings are treated as domain names, even if the destination
                    // alone would parse as an address. The layer is always Layer2.
                    NamedRoutesSpecifier namedSpecifier = new NamedRoutesSpecifier(
                        new DomainName(source),
                        new DomainName(destination))
                    {
                        ClientName = new DomainName(client),
                        Layer = Layers.Layer2,
                        Replace = replace
                    };

                    Result result = context.ResolveToAddressedRoutesSpecifier(namedSpecifier, out specifier);

                    // Any result other than Ok stops the command before MakeRoutes is called, and
                    // that result is printed.
                    if (result != Result.Ok)
                    {
                        Console.WriteLine(
                            " Failed to resolve {0} and {1} for {2}; returned: {3}",
                            source, destination, client,
                            result);

                        return;
                    }
                }

                // There is one result per route attempted. They are separated by commas, so for
                // example Ok and Ok print as "Ok, Ok".
                Result[] results = context.RoutingServer.MakeRoutes(specifier);

                // The separator is added only once the builder already has text, so a single Ok
                // prints without a leading comma.
                StringBuilder outgoing = new StringBuilder();
                foreach (Result r in results)
                    outgoing.Append(outgoing.Length > 0 ? ", " : "").Append(r);

                Console.WriteLine(" Make route between {0} and {1}; returned: {2}", source, destination, outgoing);
            }
            catch (Exception ex)
            {
                // Errors from parsing, resolution or MakeRoutes all end here, and only their
                // message is printed.
                Console.WriteLine(" Encountered an error making route: {0}", ex.Message);
            }
        }
    }
}
