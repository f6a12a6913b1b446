using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;
using JetBrains.Annotations;

namespace PRIRORA.RoutingEngine
{
    internal static class RouterStreamExtensions
    {
        /// <summary>
        ///     Returns the streaming nodes of all hosts known to the I/O's net manager
        /// </summary>
        /// <param name="aRouter">A router</param>
        public static IEnumerable<StreamingNode> GetStreamingNodes([NotNull] this Router aRouter)
        {
            #pragma warning disable 612
            // Every known host is cast to a domain; the cast throws if any host is not one.
            var hosts = NetManager.Instance.Hosts.AllHosts;
            // Hosts that have no streaming node in this router resolve to null and are dropped, so
            // the result can be shorter than the host list.
            return hosts.Select(x => ((Domain) x).Address.HostID).Select(aRouter.RouteStreamer.Nodes.Get).WhereNotNull();
        }

        /// <summary>
        ///     Returns all streams known to a particular router
        /// </summary>
        /// <param name="aRouter">A router</param>
        /// <returns>All streams known to a particular router</returns>
        public static IEnumerable<Stream> GetStreams([NotNull] this Router aRouter) =>
            GetStreamingNodes(aRouter)
                .SelectMany(x => x.GetAllStreams());

        /// <summary>
        ///     Attempts to retrieve a stream based on a runtime id
        /// </summary>
        /// <param name="aRouter">a router</param>
        /// <param name="uid">a runtime id to search a stream for, within the router's elements</param>
        /// <returns>the first stream to have a certain id</returns>
        public static Stream FindStream([NotNull] this Router aRouter, uint uid) => aRouter.GetStreams().FirstOrDefault(x => x.RuntimeUid == uid);

        /// <summary>
        ///     Retrieves all streams that consume a certain output
        /// </summary>
        /// <param name="aRouter">a router</param>
        /// <param name="output">the stream emitted by some output from a stream</param>
        /// <returns>the subset of all streams of the router that consume this output</returns>
        public static IEnumerable<Stream> GetConsumers([NotNull] this Router aRouter, [NotNull] IStreamsOut output) =>
            aRouter
                .GetStreams()
                .OfType<IStreamsIn>()
                .Where(x => GetFeedingStream(x) == output)
                .Cast<Stream>()
                .ToArray();

        /// <summary>
        ///     Finds the stream that an input actually consumes
        /// </summary>
        /// <param name="input">an input</param>
        /// <returns>the stream that feeds this input, or null if there is none</returns>
        public static Stream GetFeedingStream(IStreamsIn input) => input?.FeedingStream as Stream;

        /// <summary>
        ///     Retrieves all simple stream paths starting from a source resource
        /// </summary>
        /// <param name="aRouter">a router</param>
        /// <param name="source">a source resource</param>
        /// <returns>an enumeration of all simple stream paths</returns>
        public static IEnumerable<IEnumerable<Stream>> GetStreamPaths([NotNull] this Router aRouter, IStreamsOut source)
        {
            var stack = new Stack<Stream>();
            // A source that is not a stream is pushed as null; the recursion then sees no output
            // on top and yields that single-element path at once.
            stack.Push(source as Stream);
            return aRouter.GetStreamPaths(stack);
        }

        /// <summary>
        ///     Backing method for the route stack enumerator, where a stack is maintained explicitly
        /// </summary>
        /// <param name="aRouter">a router</param>
        /// <param name="stack">a stack</param>
        /// <returns>an enumeration of all simple stream paths</returns>
        [NotNull]
        [SuppressMessage("ReSharper", "MethodSupportsCancellation")]
        public static IEnumerable<Stream[]> GetStreamPaths([NotNull] this Router aRouter, Stack<Stream> stack)
        {
            // Whatever is on top decides the branch: a stream that emits nothing, or a null, ends
            // the path here.
            var lastResource = stack.Peek() as IStreamsOut;

            // depth-first pre-order tree traversal (well, graph, but loops are not allowed..., thus a tree — or forest)
            if (lastResource == null)
            {
                // The stack holds the newest stream on top, so it is reversed to give the path in
                // source-to-leaf order. It is copied to an array because the same stack keeps
                // changing after this yield.
                yield return stack.Reverse().ToArray();
            }
            else
            {
                // Every call rescans all streams of the router to find consumers, so each level of
                // depth costs a full pass. Termination relies on the stream graph having no loops.
                var childStreams = aRouter.GetConsumers(lastResource);
                foreach (var stream in childStreams)
                {
                    // The push before recursing and the pop after it must stay balanced. Otherwise
                    // later siblings would inherit a stale tail. The pop only runs if the caller
                    // enumerates this branch to the end.
                    stack.Push(stream);

                    var streamEnumerator = aRouter.GetStreamPaths(stack);
                    foreach (var stack2 in streamEnumerator)
                    {
                        yield return stack2;
                    }

                    stack.Pop();
                }
            }
        }

        /// <summary>Resolves the client, source and destination names of a routing request to addresses</summary>
        /// <param name="aRouter">a router</param>
        /// <param name="routingSpecifier">a Routing request specifier with a common start and a common end domain</param>
        /// <param name="addressedRoutesSpecifier">where => AddressedRoutesSpecifier</param>
        /// <returns>Result.Ok on success; otherwise the reason why a name could not be resolved</returns>
        public static Result ResolveToAddressedRoutesSpecifier(this Router aRouter, NamedRoutesSpecifier routingSpecifier, [NotNull] out AddressedRoutesSpecifier addressedRoutesSpecifier)
        {
            PriroraAssert.Assert(routingSpecifier != null);

            // The out value stays null on every failure path and is set only once all names have
            // resolved.
            addressedRoutesSpecifier = null;

            // First resolve current names to addresses
            var sources = routingSpecifier.Sources.ToArray();
            var destinations = routingSpecifier.Destinations.ToArray();

            HostID clientId;
            var clientName = routingSpecifier.ClientName;

            // A missing client name falls back to the local host instead of failing.
            if (clientName == null)
            {
                // this default should not appear and be set by the RouteAContextSpecifier class      
                clientId = NetManager.Instance.LocalId;
                aRouter.Trace.TraceEvent(TraceEventType.Verbose, 0, "ResolveToAddressedRoutesSpecifier: implicitly using local host {0} as routing client", clientId);
            }
            else
            {
                var resolvedClient = NetManager.Instance.Domains.Resolve(clientName, NetworkTypes.RoutingAssignerArgs.IoStyle.Any);
                clientId = resolvedClient.HostID;

                // An unresolved client shows up as an unset host id rather than as an exception,
                // so it is checked explicitly.
                if (!clientId.IsSet)
                {
                    aRouter.Trace.TraceEvent(TraceEventType.Error, 0, "ResolveToAddressedRoutesSpecifier: unknown client {0}", clientName);
                    // The client is checked before any source or destination, so a bad client is
                    // reported even when the other names are also wrong.
                    return Result.UnknownClient;
                }
            }

            var sourceAddresses = new List<Address>();
            foreach (var source in sources)
            {
                try
                {
                    var sourceAddress = NetManager.Instance.Domains.Resolve(source, NetworkTypes.RoutingAssignerArgs.IoStyle.Source);
                    // Any address qualified below a host counts as unknown. The first such
                    // source stops resolution, and later names are not examined.
                    if (sourceAddress.QualifiedTo < AddressQualification.HostID)
                    {
                        aRouter.Trace.TraceEvent(TraceEventType.Error, 0, "ResolveToAddressedRoutesSpecifier: unknown source domain '{0}'", source);
                        return Result.UnknownSource;
                    }

                    aRouter.Trace.TraceEvent(TraceEventType.Verbose, 0, "ResolveToAddressedRoutesSpecifier: got '{0}' for '{1}", sourceAddress, source);
                    sourceAddresses.Add(sourceAddress);
                }
                catch (FormatException)
                {
                    aRouter.Trace.TraceEvent(TraceEventType.Error, 0, "ResolveToAddressedRoutesSpecifier: badly formatted source domain '{0}'", source);
                    return Result.UnknownSource;
                }
            }

            var destinationAddresses = new List<Address>();
            foreach (var destination in destinations)
            {
                try
                {
                    // Destinations are resolved on the destination side and sources on the source side, so the same name
                    // can resolve differently in each list.
                    var destinationAddress = NetManager.Instance.Domains.Resolve(destination, NetworkTypes.RoutingAssignerArgs.IoStyle.Destination);
                    if (destinationAddress.QualifiedTo < AddressQualification.HostID)
                    {
                        aRouter.Trace.TraceEvent(TraceEventType.Error, 0, "ResolveToAddressedRoutesSpecifier: unknown destination domain '{0}'", destination);
                        return Result.UnknownDestination;
                    }

                    aRouter.Trace.TraceEvent(TraceEventType.Verbose, 0, "ResolveToAddressedRoutesSpecifier: got '{0}' for '{1}", destinationAddress, destination);
                    destinationAddresses.Add(destinationAddress);
                }
                catch (FormatException)
                {
                    aRouter.Trace.TraceEvent(TraceEventType.Error, 0, "ResolveToAddressedRoutesSpecifier: badly formatted destination domain '{0}'", destination);
                    return Result.UnknownDestination;
                }
            }

            // The address lists keep the request order. Duplicates are neither removed nor merged.
            addressedRoutesSpecifier = new AddressedRoutesSpecifier(sourceAddresses, destinationAddresses)
            {
                ClientId = clientId,
                Layer = routingSpecifier.Layer,
                Behaviour = new RoutingBehaviour(FailurePolicy.Abort, routingSpecifier.ReplaceMode, false)
            };

            return Result.Ok;
        }
    }
}
