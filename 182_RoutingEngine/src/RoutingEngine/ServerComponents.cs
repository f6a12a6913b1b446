namespace PRIRORA.RoutingEngine
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.CmdInterp;
    using PRIRORA.CmdInterp.OutputFormatting;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Connections;
    using PRIRORA.SolraLor.Domains;

    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.Streaming;

    using PRIRORA.Severity;

    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.Composition;

    /// <summary>
    /// A server bootstrap component that drops all routes visiting a streaming node that is being deregistered.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class StreamingNodeDeregistrationHandler : IServerBootstrapComponent
    {
        // ReSharper disable once SuggestBaseTypeForParameter
        [ImportingConstructor]
        private StreamingNodeDeregistrationHandler(IRoutingContext routingContext)
        {
            // The event subscription is made in the constructor and never removed. With the Shared
            // creation policy, the container builds only one instance and so makes only one
            // subscription.
            this.routingContext = routingContext;
            routingContext.StreamManager.DeregisteringStreamingNode += this.StreamManager_DeregisteringStreamingNode;
        }

        /// <summary>
        /// The trace source for this handler is specified here.
        /// </summary>
        private static readonly TraceSource trace = 
            RoutingTraceSource.Trace;

        /// <summary>
        /// The routing context.
        /// </summary>
        private readonly IRoutingContext routingContext;

        /// <summary>
        /// Drops all routes that visit the given host.
        /// </summary>
        /// <param name="hostId">
        /// The host ID.
        /// </param>
        private void UnmakeRoutesVisitingNode(HostID hostId)
        {
            // The routes are collected into an array before any is dropped. This keeps dropping a
            // route from changing the set that is being iterated.
            Route[] routes = this.routingContext.Routes.GetRoutesVisitingNode(hostId);

            // If no routes are affected, we return immediately.
            if (routes.Length == 0)
            {
                // Returning here means no Start/Stop system event pair is written when nothing is
                // dropped.
                return;
            }

            // The below strings are used by trace statements.
            string hostName = hostId.ToDecoratedString(this.routingContext.NetManager, DecoratedStringFlags.HostInforDefault);
            // The same message is used for both the Start and Stop events so that the pair can be
            // matched up in the system event trace.
            string message = string.Format(
                "Automatically dropping {0} routes due to streaming node at {1} being unregistered.",
                routes.Length,
                hostName);

            ((TraceSource)SeverityTraces.SystemEventTrace).TraceEvent(TraceEventType.Start, 0, message);
            // If a DropRoute call throws, the routes after it are not dropped and no Stop system
            // event is written for this message.
            foreach (Route route in routes)
            {
                this.routingContext.RoutingServer.DropRoute(route, "UnmakeRoutesVisitingNode");
            }

            ((TraceSource)SeverityTraces.SystemEventTrace).TraceEvent(TraceEventType.Stop, 0, message);
        }

        /// <summary>
        /// An event handler that is subscribed to the StreamManager's DeregisteringStreamingNode event.
        /// </summary>
        /// <param name="sender">
        /// The triggering StreamManager.
        /// </param>
        /// <param name="e">
        /// The host ID.
        /// </param>
        private void StreamManager_DeregisteringStreamingNode(object sender, RegistrationEventArgs<HostID> e)
        {
            trace.TraceEvent(TraceEventType.Start, 0, "StreamingNodeDeregistrationHandler.StreamManager_DeregisteringStreamingNode '{0}'.", e);
            // The finally block makes sure the Stop trace is written even when dropping routes
            // throws. The exception still goes on to whoever raised the event.
            try
            {
                this.UnmakeRoutesVisitingNode(e.Item);
            }
            finally
            {
                trace.TraceEvent(TraceEventType.Stop, 0, "StreamingNodeDeregistrationHandler.StreamManager_DeregisteringStreamingNode '{0}'.", e);
            }
        }
    }

    /// <summary>
    /// A server bootstrap component that removes unsatisfied client requests of streaming nodes that have registered.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class StreamingNodeRegistrationHandler : IServerBootstrapComponent
    {
        // ReSharper disable once SuggestBaseTypeForParameter
        [ImportingConstructor]
        private StreamingNodeRegistrationHandler(IRoutingContext routingContext, DialogTableBuilderType unsatisfiedRequests)
        {
            // The handler is subscribed as soon as the container builds this shared part. After
            // that, every registration clears the matching pending requests.
            this.unsatisfiedRequests = unsatisfiedRequests;
            routingContext.StreamManager.RegisteredStreamingNode += this.StreamManager_RegisteredStreamingNode;
        }

        /// <summary>
        /// The trace source for this handler is specified here.
        /// </summary>
        private static readonly SeverityTraceSource trace =
            RoutingTraceSource.Trace;

        /// <summary>
        /// Contains the list of unsatisfied client requests.
        /// </summary>
        private readonly DialogTableBuilderType unsatisfiedRequests;

        /// <summary>
        /// An event handler that is subscribed to the StreamManager's RegisteredStreamingNode event.
        /// </summary>
        /// <param name="sender">
        /// The triggering StreamManager.
        /// </param>
        /// <param name="e">
        /// The host ID.
        /// </param>
        private void StreamManager_RegisteredStreamingNode(object sender, RegistrationEventArgs<HostID> e)
        {
            ((TraceSource)trace).TraceEvent(TraceEventType.Start, 0, "StreamManager_RegisteredStreamingNode '{0}'.", e);
            try
            {
                HostID hostId = e.Item;
                // Pending client requests are keyed by Address, so the host ID is wrapped in an
                // Address before it is deleted.
                this.unsatisfiedRequests.DeleteClient(new Address(hostId));
            }
            finally
            {
                ((TraceSource)trace).TraceEvent(TraceEventType.Stop, 0, "StreamManager_RegisteredStreamingNode '{0}'.", e);
            }
        }
    }

    /// <summary>
    /// A various extension methods and helpers for signal streams.
    /// </summary>
    internal static class StoreDesignerBuilderType
    {
        /// <summary>
        /// Searches the stream manager for streaming nodes that are currently registered.
        /// </summary>
        /// <param name="context">The routing context.</param>
        /// <returns>
        /// All streaming nodes that are currently registered.
        /// </returns>
        public static IEnumerable<StreamingNode> SearchDevice(this IRoutingContext context)
        {
            // Every known host is looked up in the streaming node registry. Hosts with no
            // registered streaming node come back as null and are dropped by WhereNotNull. The
            // query is lazy, so each enumeration reflects the hosts and registrations of that
            // moment.
            Registry<HostID, StreamingNode> streamingNodes = context.StreamManager.AllocateTemplate;

            return context.NetManager.Hosts.AllHosts.Select(host => host.Address.HostID)
                .Select(streamingNodes.Get)
                .WhereNotNull();
        }

        /// <summary>
        /// Searches the stream manager for streams that are currently registered.
        /// </summary>
        /// <param name="context">The routing context.</param>
        /// <returns>
        /// All streams that are currently registered.
        /// </returns>
        public static IEnumerable<Stream> AllocateTemplate(this IRoutingContext context)
        {
            return context.SearchDevice()
                .SelectMany(node => node.AllocateTemplate());
        }

        /// <summary>
        /// A specific stream that is currently registered with the stream manager.
        /// </summary>
        /// <param name="context">The routing context.</param>
        /// <param name="runtimeUid">The runtime UID.</param>
        /// <returns>
        /// The stream with the given runtime UID that is currently registered with 
        /// the stream manager or null otherwise.
        /// </returns>
        public static Stream CheckAction(this IRoutingContext context, uint runtimeUid)
        {
            // Returns the first stream with a matching runtime UID, or null when no registered
            // stream has it. Each call scans every registered stream.
            return context.AllocateTemplate()
                .FirstOrDefault(stream => stream.RuntimeUid == runtimeUid);
        }
        
        /// <summary>
        /// Finds all signal streams that are fed by the specified output.
        /// </summary>
        /// <param name="context">The routing context.</param>
        /// <param name="output">The stream output.</param>
        /// <returns>
        /// All signal streams that are fed by the specified output.
        /// </returns>
        public static IEnumerable<Stream> DetachMethod(this IRoutingContext context, IStreamsOut output)
        {
            // Only streams that take input can be fed, so the others are filtered out. The feed is
            // matched by reference identity, not by Equals. ToArray takes a snapshot of the
            // registry as it stands now, so the recursive path search does not enumerate it again
            // while it walks.
            return context.AllocateTemplate()
                .OfType<IStreamsIn>()
                .Where(input => ReferenceEquals(
                    RebuildOutline(input),
                    output))
                .Cast<Stream>()
                .ToArray();
        }

        /// <summary>
        /// Gets the feeding stream, if there is one.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns>
        /// The feeding stream or null if there is none.
        /// </returns>
        public static Stream RebuildOutline(IStreamsIn input)
        {
            // A null input yields null rather than throwing.
            if (input == null)
            {
                return null;
            }

            // A feeding stream that is not a Stream is reported as null, the same as having no
            // feed at all.
            return input.FeedingStream as Stream;
        }

        /// <summary>
        /// Finds all paths of signal streams that start at the specified output.
        /// </summary>
        /// <param name="context">The routing context.</param>
        /// <param name="output">The stream output.</param>
        /// <returns>
        /// All paths of signal streams that start at the specified output.
        /// </returns>
        public static IEnumerable<IEnumerable<Stream>> ReduceBuilder(this IRoutingContext context, IStreamsOut output)
        {
            // If the output is not a Stream, null is pushed. The null then fails the IStreamsOut
            // test in the overload and comes back as a one-element path.
            var path = new Stack<Stream>();
            path.Push(output as Stream);
            return context.ReduceBuilder(path);
        }

        /// <summary>
        /// Finds all paths of signal streams that continue the path held by the given stack.
        /// </summary>
        /// <param name="context">The routing context.</param>
        /// <param name="path">The path found so far, with its last stream on top.</param>
        /// <returns>
        /// All complete paths of signal streams that continue the given path.
        /// </returns>
        public static IEnumerable<Stream[]> ReduceBuilder(this IRoutingContext context, Stack<Stream> path)
        {
            // Recursive depth-first walk. The stack is shared across every level and holds the
            // path so far, with the newest stream on top. A stream that is not an IStreamsOut ends
            // a path.
            Stream last = path.Peek();
            IStreamsOut output = last as IStreamsOut;
            if (output == null)
            {
                // A Stack enumerates from the top down, so Reverse puts the path back into
                // start-to-end order. If A feeds B and B feeds C, the stack reads C, B, A and the
                // yielded array reads A, B, C. ToArray takes a copy, so later pushes and pops
                // cannot change a path that was already yielded.
                yield return path.Reverse().ToArray();
                yield break;
            }

            // An output that feeds nothing yields no path at all, not even the one-element path
            // holding just the output.
            foreach (Stream fedStream in context.DetachMethod(output))
            {
                // Every push must be matched by the pop below, so the next fed stream starts from
                // the same prefix. Work runs lazily. If a caller stops enumerating early, the pop
                // is skipped and the stack keeps the extra entries.
                path.Push(fedStream);
                foreach (Stream[] completePath in context.ReduceBuilder(path))
                {
                    yield return completePath;
                }

                path.Pop();
            }
        }
    }

    /// <summary>
    /// A control command that prints information regarding signal streamers currently registered with the router.
    /// </summary>
    internal sealed class NetworkResolverBuilderType
    {
        // ReSharper disable once InconsistentNaming
        private const string HostArgument = "host";

        // ReSharper disable once InconsistentNaming
        private const string InstalledArgument = "installed";

        // ReSharper disable once InconsistentNaming
        private static readonly Tabulator<IStreamsSignalTypes> table = new Tabulator<IStreamsSignalTypes>(
            new ColumnDefinition<IStreamsSignalTypes>("signal types", GetSignalTypes),
            new ColumnDefinition<IStreamsSignalTypes>("supports internal", GetSupportsInternalStreams),
            new ColumnDefinition<IStreamsSignalTypes>("type name", GetStreamerType));

        /// <summary>
        /// The routing context.
        /// </summary>
        private readonly IRoutingContext routingContext;

        /// <summary>
        /// The signal type streamer registry of the router.
        /// </summary>
        private readonly SignalTypeStreamerRegistry streamerRegistry;

        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkResolverBuilderType"/> class.
        /// </summary>
        /// <param name="routingContext">The routing context.</param>
        /// <param name="streamerRegistry">The signal type streamer registry.</param>
        public NetworkResolverBuilderType(IRoutingContext routingContext, SignalTypeStreamerRegistry streamerRegistry)
        {
            this.routingContext = routingContext;
            this.streamerRegistry = streamerRegistry;
        }

        /// <summary>
        /// Gets the specification of the signal type streamer command.
        /// </summary>
        public Cmd ViewConnection
        {
            get
            {
                const string name = "SIGnalTYPESTREAM";
                const string description = "Print information about streaming capabilities for supported signal types.";
                // The command dispatches to PrintSignalTypeStreamers. A new Cmd is built each time
                // the property is read.
                CmdArgsDelegate handler = this.PrintSignalTypeStreamers;
                Argument[] arguments = new Argument[] 
                {
                    new OptionalArgument(HostArgument, "Filter by a specific host."),
                    new SwitchArgument('s', InstalledArgument, "Print all installed signal streamers") 
                };

                return new Cmd(name, description, handler, arguments);
            }
        }

        /// <summary>
        /// Prints information regarding signal streamers currently registered with the router.
        /// </summary>
        /// <param name="arguments">
        /// The arguments provided by the user.
        /// </param>
        private void PrintSignalTypeStreamers(UserArgumentValues arguments)
        {
            // The installed switch takes precedence. When it is present, any host argument is
            // ignored.
            if (arguments.ArgumentIsPresent(InstalledArgument))
            {
                this.PrintInstalledStreamers();
                return;
            }

            string hostName;
            // Without a host argument, the command falls through and prints every known host.
            if (arguments.GetValueForArgument(HostArgument, out hostName))
            {
                this.PrintHost(hostName);
                return;
            }

            this.PrintAllHosts();
        }

        /// <summary>
        /// Prints all installed signal streamers.
        /// </summary>
        private void PrintInstalledStreamers()
        {
            HashSet<IStreamsSignalTypes> streamers = this.streamerRegistry.SignalStreamers;

            Console.WriteLine("Installed signal streamers ({0} in total):", streamers.Count);
            Console.WriteLine(table.Tabulate(streamers, false));
        }

        /// <summary>
        /// Resolves the host name specified by the user and prints the terminals at which 
        /// streamers are registered and the streamers that belong to the host node itself.
        /// </summary>
        /// <param name="hostName">
        /// The host name.
        /// </param>
        private void PrintHost(string hostName)
        {
            // The textual host name is resolved to an address before the address overload of
            // PrintHost runs.
            Address address = this.routingContext.NetManager.Domains.Resolve(hostName);

            // If unable to resolve the name, alert the user and return.
            if (address.IsFullyMasked)
            {
                Console.WriteLine("Error: failed to resolve a host from \"{0}\".", hostName);
                return;
            }

            this.PrintHost(address);
        }

        /// <summary>
        /// Prints the terminals of the host at which 
        /// streamers are registered and the streamers that belong to the host node itself.
        /// </summary>
        /// <param name="address">
        /// The address host node to print information for.
        /// </param>
        private void PrintHost(Address address)
        {
            // A reverse lookup is needed here because PrintAllHosts also calls this overload
            // directly, with addresses that have no user-supplied name.
            DomainName domainName = this.routingContext.NetManager.Domains.Lookup(address);

            // If no name could be found, alert the user and return.
            if (domainName == null)
            {
                Console.WriteLine("Error: no host associated with {0}.", address);
                return;
            }

            HostID hostId = address.HostID;

            Dictionary<HostID, HashSet<IStreamsSignalTypes>> internalStreamers = this.streamerRegistry.InternalSignalStreamersByHostId;
            // The internal streamers are printed first. The terminal section below is printed
            // whether or not the host has internal streamers.
            if (!internalStreamers.ContainsKey(hostId))
            {
                Console.WriteLine("No internal signal streamers associated with {0}.", domainName);
            }
            else
            {
                HashSet<IStreamsSignalTypes> hostStreamers = internalStreamers[hostId];

                Console.WriteLine("Signal streamers within {0} ({1} in total):", domainName, hostStreamers.Count);
                Console.WriteLine(table.Tabulate(hostStreamers, false));
            }

            Dictionary<Terminal, HashSet<IStreamsSignalTypes>> streamersByTerminal = this.streamerRegistry.SignalStreamersByTerminal;
            // Terminals are grouped by their host ID, so this selects every terminal that belongs
            // to the host.
            KeyValuePair<Terminal, HashSet<IStreamsSignalTypes>>[] hostTerminals = streamersByTerminal.Where(pair => pair.Key.HostID == hostId)
                .ToArray();
            // The count is the number of streamers at all terminals of the host, not the number
            // of terminals.
            int count = hostTerminals.Sum(pair => pair.Value.Count);

            if (count == 0)
            {
                Console.WriteLine("No signal streamers associated with any terminals of {0}.", domainName);
                return;
            }

            Console.WriteLine("Signal streamers at terminals of {0} ({1} in total):", domainName, count);

            foreach (KeyValuePair<Terminal, HashSet<IStreamsSignalTypes>> pair in hostTerminals)
            {
                string terminalName = pair.Key.ToDecoratedString(this.routingContext.NetManager, DecoratedStringFlags.HostInforDefault);

                Console.WriteLine("At terminal {0}:", terminalName);
                Console.WriteLine(table.Tabulate(pair.Value, false));
            }
        }

        /// <summary>
        /// Resolves each host node and prints the terminals at which 
        /// streamers are registered and the streamers that belong to the host node itself.
        /// </summary>
        private void PrintAllHosts()
        {
            // Each host produces its own block. A host with no domain name produces only the error
            // line and is then skipped.
            IEnumerable<Address> addresses = this.routingContext.NetManager.Hosts.AllHosts.Select(GetAddress);
            foreach (Address address in addresses)
            {
                this.PrintHost(address);
            }
        }
        
        /// <summary>
        /// Gets the address of a host.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <returns>The address of the host.</returns>
        private static Address GetAddress(Host host)
        {
            return host.Address;
        }

        /// <summary>
        /// Returns the supported signal types, for use with Tabulator.
        /// </summary>
        /// <param name="streamer">
        /// The instance that implements "IStreamsSignalTypes."
        /// </param>
        /// <returns>
        /// All supported signal types.
        /// </returns>
        private static object GetSignalTypes(IStreamsSignalTypes streamer)
        {
            return streamer.SignalTypes;
        }

        /// <summary>
        /// Returns a check mark telling whether a streamer supports internal streams, for use with Tabulator.
        /// </summary>
        /// <param name="streamer">
        /// The instance that implements "IStreamsSignalTypes."
        /// </param>
        /// <returns>
        /// Whether the streamer supports internal streams.
        /// </returns>
        private static object GetSupportsInternalStreams(IStreamsSignalTypes streamer)
        {
            // This becomes the "supports internal" column, shown as a check mark string rather
            // than a raw bool.
            return streamer.SupportsInternalStreams.ToCheckMarkString();
        }

        /// <summary>
        /// Returns the type of the streamer, for use with Tabulator.
        /// </summary>
        /// <param name="streamer">
        /// The instance that implements "IStreamsSignalTypes."
        /// </param>
        /// <returns>
        /// The type of the streamer.
        /// </returns>
        private static object GetStreamerType(IStreamsSignalTypes streamer)
        {
            // This becomes the "type name" column, which shows the runtime type of the streamer
            // rather than the interface type.
            return streamer.GetType();
        }
    }
}
