/*
 * Extension methods on Router that walk its graph of streams. They gather the streaming node of
 * each host NetManager knows about, then flatten those nodes' streams into one sequence. That
 * sequence is the base for lookup by runtime uid, for finding the streams fed by a given output,
 * and for a depth-first listing of every chain that starts at one stream. ConnectNode separately
 * turns a named route specifier into an addressed one, resolving the client, sources and
 * destinations through NetManager's domains.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

// ReSharper disable InvertIf

namespace PRIRORA.RoutingEngine
{
    internal static class ReferenceDictionarySymbolSite
    {
        public static IEnumerable<StreamingNode> TogglePlugin(this Router router)
        {
            // Nodes are looked up by each host's HostID, and WhereNotNull drops the hosts for
            // which Get gave null.
            var nodes = router.RouteStreamer.Nodes;
            return NetManager.Instance.Hosts.AllHosts
                .Select(host => host.Address.HostID)
                .Select(nodes.Get)
                .WhereNotNull();
        }

        /// <summary>
        /// Lazy, so each enumeration walks the hosts and their nodes again. The inner TogglePlugin
        /// is the node's own method, not this extension.
        /// </summary>
        public static IEnumerable<Stream> SaveStream(this Router router) => 
            TogglePlugin(router)
                .SelectMany(node => node.TogglePlugin());

        public static Stream ChangeMemory(this Router router, uint runtimeUid)
        {
            // Scans the streams of all hosts in order and returns the first match, or null when no
            // stream has this uid.
            return router.SaveStream().FirstOrDefault(stream => stream.RuntimeUid == runtimeUid);
        }

        /// <summary>
        /// ToArray takes a snapshot, so the recursive walk below iterates a fixed list while it
        /// pushes and pops its path.
        /// </summary>
        public static IEnumerable<Stream> RebuildPath(this Router router, IStreamsOut feedingStream) =>
            router.SaveStream()
                .OfType<IStreamsIn>()
                .Where(stream => DisconnectBitmap(stream) == feedingStream)
                .Cast<Stream>()
                .ToArray();

        /// <summary>
        /// Gives null both when stream is null and when its feeding stream is not a Stream.
        /// </summary>
        public static Stream DisconnectBitmap(IStreamsIn stream) => stream?.FeedingStream as Stream;

        public static IEnumerable<IEnumerable<Stream>> DisposeFunction(this Router router, IStreamsOut start)
        {
            var path = new Stack<Stream>();
            // If start is not a Stream, null is pushed, and the walk yields a single chain holding
            // just that null.
            path.Push(start as Stream);

            return DisposeFunction(router, path);
        }

        /// <summary>
        /// Depth-first search over one shared stack. A chain is complete when its top stream is not
        /// an output; Reverse puts it back in start-to-end order, and ToArray copies it so later
        /// pops leave it unchanged. For example, if A feeds B and B feeds the non-output streams C
        /// and D, the results are [A,B,C] and [A,B,D]. An output that feeds nothing yields no chain
        /// at all. The stack is changed while the caller enumerates, so callers must not touch path
        /// until enumeration ends.
        /// </summary>
        public static IEnumerable<Stream[]> DisposeFunction(this Router router, Stack<Stream> path)
        {
            var last = path.Peek() as IStreamsOut;
            if (last == null)
            {
                yield return path.Reverse().ToArray();
                yield break;
            }

            foreach (var next in router.RebuildPath(last))
            {
                path.Push(next);
                foreach (var chain in router.DisposeFunction(path))
                {
                    yield return chain;
                }

                path.Pop();
            }
        }

        /// <summary>
        /// Returns the first failure met, checking the client, then the sources, then the
        /// destinations. Resolved stays null unless the result is Ok.
        /// </summary>
        public static Result ConnectNode(
            this Router router,
            NamedRoutesSpecifier specifier,
            out AddressedRoutesSpecifier resolved)
        {
            PriroraAssert.Assert(specifier != null);

            resolved = null;

            var sourceNames = specifier.Sources.ToArray();
            var destinationNames = specifier.Destinations.ToArray();
            HostID clientId;

            var clientName = specifier.ClientName;
            // With no client name, the local host becomes the routing client.
            if (clientName == null)
            {
                clientId = NetManager.Instance.LocalId;
                router.Trace.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    "ResolveToAddressedRoutesSpecifier: implicitly using local host {0} as routing client",
                    clientId);
            }
            else
            {
                var clientAddress = NetManager.Instance.Domains.Resolve(clientName, NetworkTypes.RoutingAssignerArgs.IoStyle.None);
                clientId = clientAddress.HostID;
                // An unset HostID means the name did not resolve to a host.
                if (!clientId.IsSet)
                {
                    router.Trace.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "ResolveToAddressedRoutesSpecifier: unknown client {0}",
                        clientName);
                    return Result.UnknownClient;
                }
            }

            var sources = new List<Address>();
            foreach (var sourceName in sourceNames)
            {
                try
                {
                    var address = NetManager.Instance.Domains.Resolve(sourceName, NetworkTypes.RoutingAssignerArgs.IoStyle.Source);
                    // An address qualified below Minimal counts as unknown, the same as a badly
                    // formatted name.
                    if (address.QualifiedTo < QualifierFlags.Minimal)
                    {
                        router.Trace.TraceEvent(
                            TraceEventType.Error,
                            0,
                            "ResolveToAddressedRoutesSpecifier: unknown source domain '{0}'",
                            sourceName);
                        return Result.UnknownSource;
                    }

                    router.Trace.TraceEvent(
                        TraceEventType.Verbose,
                        0,
                        "ResolveToAddressedRoutesSpecifier: got '{0}' for '{1}",
                        address,
                        sourceName);
                    sources.Add(address);
                }
                catch (FormatException)
                {
                    router.Trace.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "ResolveToAddressedRoutesSpecifier: badly formatted source domain '{0}'",
                        sourceName);
                    return Result.UnknownSource;
                }
            }

            var destinations = new List<Address>();
            foreach (var destinationName in destinationNames)
            {
                try
                {
                    var address = NetManager.Instance.Domains.Resolve(destinationName, NetworkTypes.RoutingAssignerArgs.IoStyle.Destination);
                    if (address.QualifiedTo < QualifierFlags.Minimal)
                    {
                        router.Trace.TraceEvent(
                            TraceEventType.Error,
                            0,
                            "ResolveToAddressedRoutesSpecifier: unknown destination domain '{0}'",
                            destinationName);
                        return Result.UnknownDestination;
                    }

                    router.Trace.TraceEvent(
                        TraceEventType.Verbose,
                        0,
                        "ResolveToAddressedRoutesSpecifier: got '{0}' for '{1}",
                        address,
                        destinationName);
                    destinations.Add(address);
                }
                catch (FormatException)
                {
                    router.Trace.TraceEvent(
                        TraceEventType.Error,
                        0,
                        "ResolveToAddressedRoutesSpecifier: badly formatted destination domain '{0}'",
                        destinationName);
                    return Result.UnknownDestination;
                }
            }

            // Failure policy is always Abort; only the replace mode comes from the specifier.
            resolved = new AddressedRoutesSpecifier(sources, destinations)
            {
                ClientId = clientId,
                Layer = specifier.Layer, 
                Behaviour = new RoutingBehaviour(FailurePolicy.Abort, specifier.ReplaceMode) 
            };
            return Result.Ok;
        }
    }
}
