/*
 * Dante streaming-resource allocation and Dante audio signal routing.
 * DanteStreamingResourceAllocator accepts origin streams for audio, video and their placeholders,
 * giving them slot 0. It declines EIA-608 and metering, throws on any other signal, and declines
 * every through stream. DanteAudioSignalRouter resolves addresses into Dante sources and dests or
 * RENSAVIA67 sources through the registries, then hands routing to
 * SymbolLayoutDirectoryManager.ReplaceDomain and unrouting to ConnectToolbox. Its public overloads
 * all funnel into private overloads that take a resolved source and dest. Lookup failures are
 * traced and returned as SourceNotFound or DestNotFound.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    ///     Class encapsulating Dante "direct pair" streaming resource allocation logic.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    [Export(typeof (IAllocatesStreamingResources))]
    internal sealed class DanteStreamingResourceAllocator : IAllocatesStreamingResources
    {
        /// <summary>
        /// Every accepted origin stream gets this slot, so allocation here never varies by address.
        /// </summary>
        private const short DefaultSlot = 0;

        CommunicationsProtocol
            IAllocatesStreamingResources.Protocol => DanteCommunicationsProtocol.Instance;

        bool IAllocatesStreamingResources.AllocateForOriginStream(
            StreamingResourceSpecification streamingResourceSpec, Address address
        )
        {
            // The address argument plays no part; the outcome depends only on the signal type.
            switch (streamingResourceSpec.Signal)
            {
                case Signals.Audio:
                case Signals.AudioPlaceHolder:
                case Signals.Video:
                case Signals.VideoPlaceHolder:
                    streamingResourceSpec.Slot = DefaultSlot;
                    return true;

                // Returning false declines these signals rather than failing, unlike the default
                // branch below.
                case Signals.Eia608:
                case Signals.Metering:
                    return false;

                default:
                    // Any signal value not listed above, including one added to Signals later,
                    // throws here.
                    throw new ArgumentOutOfRangeException();
            }
        }

        bool IAllocatesStreamingResources.AllocateForThroughStream(
            StreamingResourceSpecification streamingResourceSpec, IStreamsOut streamOut
        )
        {
            // Through streams are always declined, whatever the spec or stream.
            return false;
        }
    }

    internal static class DanteAudioSignalRouter
    {
        /// <summary>
        /// The tracer is created at SourceLevels.Information, which does not include the Verbose
        /// level that TraceFailure writes at.
        /// </summary>
        private static readonly SeverityTraceSource Tracer =
            new SeverityTraceSource("DanteAudioSignalRouter", SourceLevels.Information);

        /// <summary>
        /// A source address is tried first as a Dante channel and only then as an RENSAVIA67 stream; if
        /// both match, the Dante source wins.
        /// </summary>
        public static Result RouteSourceToDest(Address sourceAddress, Address destAddress)
        {
            var source = sourceAddress.GetDanteAudioSource();
            if (source != null)
                return RouteSourceToDest(source, destAddress);

            var outArtifact = sourceAddress.GetRensavia67AudioSource();
            if (outArtifact != null)
                return RouteSourceToDest(outArtifact, destAddress);

            // Cannot find appropriate route; source not found
            TraceFailure(sourceAddress, Result.SourceNotFound);
            return Result.SourceNotFound;
        }

        /// <summary>
        /// This overload follows the same Dante-first, then RENSAVIA67 order as the address-pair
        /// overload, but takes an already resolved dest.
        /// </summary>
        public static Result RouteSourceToDest(Address sourceAddress, IDanteAudioDest dest)
        {
            var source = sourceAddress.GetDanteAudioSource();
            if (source != null)
                return RouteSourceToDest(source, dest);

            var rensavia67AudioSource = sourceAddress.GetRensavia67AudioSource();
            if (rensavia67AudioSource != null)
                return RouteSourceToDest(rensavia67AudioSource, dest);

            // Cannot find appropriate route; source not found
            TraceFailure(sourceAddress, Result.SourceNotFound);
            return Result.SourceNotFound;
        }

        /// <summary>
        /// The destination must be a Dante receive channel; RENSAVIA67 addresses are only valid as
        /// sources.
        /// </summary>
        public static Result RouteSourceToDest(IDanteAudioSource source, Address destAddress)
        {
            // Attempt to find and dest at the specified address
            var dest = destAddress.GetDanteAudioDest();

            // Check if appropriate dest was located
            if (dest == null)
            {
                // The dest must resolve to a Dante receive channel. The source has already been
                // resolved by the caller.
                TraceFailure(destAddress, Result.DestNotFound);
                return Result.DestNotFound;
            }

            // Perform the attach request
            return RouteSourceToDest(source, dest);
        }

        /// <summary>
        /// This overload mirrors the Dante-source one above. Only RENSAVIA67 sources reach it.
        /// </summary>
        private static Result RouteSourceToDest(Rensavia67AudioSource source, Address destAddress)
        {
            // Attempt to find and dest at the specified address
            var dest = destAddress.GetDanteAudioDest();

            // Check if appropriate dest was located
            if (dest == null)
            {
                TraceFailure(destAddress, Result.DestNotFound);
                return Result.DestNotFound;
            }

            // Perform the attach request
            return RouteSourceToDest(source, dest);
        }

        /// <summary>
        /// Routing is done by SymbolLayoutDirectoryManager.ReplaceDomain, and its Result is
        /// returned unchanged.
        /// </summary>
        private static Result RouteSourceToDest(IDanteAudioSource source, IDanteAudioDest dest)
        {
            return SymbolLayoutDirectoryManager.ReplaceDomain(source, dest);
        }

        private static Result RouteSourceToDest(Rensavia67AudioSource source, IDanteAudioDest dest)
        {
            // Perform the attach request
            return SymbolLayoutDirectoryManager.ReplaceDomain(source, dest);
        }

        /// <summary>
        /// Resolution order matches routing: a Dante source is tried before an RENSAVIA67 stream
        /// for the same address.
        /// </summary>
        public static Result UnrouteSourceFromDest(
            Address sourceAddress, Address destAddress)
        {
            var source = sourceAddress.GetDanteAudioSource();
            if (source != null)
                return UnrouteSourceFromDest(source, destAddress);

            var stream = sourceAddress.GetRensavia67AudioSource();
            if (stream != null)
                return UnrouteSourceFromDest(stream, destAddress);

            // Cannot find appropriate route; source not found
            TraceFailure(sourceAddress, Result.SourceNotFound);
            return Result.SourceNotFound;
        }

        public static Result UnrouteSourceFromDest(
            Address sourceAddress, IDanteAudioDest dest)
        {
            var source = sourceAddress.GetDanteAudioSource();
            if (source != null)
                return UnrouteSourceFromDest(source, dest);

            var reference = sourceAddress.GetRensavia67AudioSource();
            if (reference != null)
                return UnrouteSourceFromDest(reference, dest);
            
            // Cannot find appropriate route; source not found
            TraceFailure(sourceAddress, Result.SourceNotFound);
            return Result.SourceNotFound;
        }

        /// <summary>
        /// An unresolvable dest address yields DestNotFound before any subscription is checked.
        /// </summary>
        public static Result UnrouteSourceFromDest(
            IDanteAudioSource source, Address destAddress)
        {
            var stream = destAddress.GetDanteAudioDest();
            if (stream == null)
            {
                TraceFailure(destAddress, Result.DestNotFound);
                return Result.DestNotFound;
            }

            return UnrouteSourceFromDest(source, stream);
        }

        private static Result UnrouteSourceFromDest(
            Rensavia67AudioSource source, Address destAddress)
        {
            var stream = destAddress.GetDanteAudioDest();
            if (stream == null)
            {
                TraceFailure(destAddress, Result.DestNotFound);
                return Result.DestNotFound;
            }

            return UnrouteSourceFromDest(source, stream);
        }

        /// <summary>
        /// A dest that is not subscribed to this source is left untouched and reported as
        /// RequestAccepted. Unrouting a source from an unrelated dest therefore succeeds without
        /// disturbing that dest's other subscription.
        /// </summary>
        private static Result UnrouteSourceFromDest(
            IDanteAudioSource source, IDanteAudioDest dest)
        {
            // Check for existing subscription consistency
            if (!dest.IsSubscribedTo(source))
                return Result.RequestAccepted;

            // Only the dest is passed on, so the source matters only for the subscription check
            // above.
            return SymbolLayoutDirectoryManager.ConnectToolbox(dest);
        }

        private static Result UnrouteSourceFromDest(
            Rensavia67AudioSource source, IDanteAudioDest dest)
        {
            // Check for existing subscription consistency
            if (!dest.IsSubscribedTo(source))
                return Result.RequestAccepted;

            // The RENSAVIA67 overload of IsSubscribedTo has already matched the SDP identity and
            // slot, and only the dest is handed on.
            return SymbolLayoutDirectoryManager.ConnectToolbox(dest);
        }

        private static IDanteAudioSource GetDanteAudioSource(this Address address)
        {
            // The index output is not used. A null return means the address is not a registered
            // Dante source.
            return DanteIoRegistry.Instance.Sources.GetByAddress(address, out var index);
        }

        private static Rensavia67AudioSource GetRensavia67AudioSource(this Address address)
        {
            // The boolean result is ignored. Callers treat a null source as not found.
            Rensavia67IORegistry.TryGetRensavia67AudioSource(address, out var source);
            return source;
        }

        private static IDanteAudioDest GetDanteAudioDest(this Address address)
        {
            // The lookup is against Dests, so source-only addresses such as RENSAVIA67 streams
            // resolve to null here.
            return DanteIoRegistry.Instance.Dests.GetByAddress(address, out var index);
        }

        /// <summary>
        /// CallerMemberName fills memberName with the calling method, giving messages such as
        /// "RouteSourceToDest failed: SourceNotFound (address)".
        /// </summary>
        private static void TraceFailure(
            Address address, Result result,
            [System.Runtime.CompilerServices.CallerMemberName] string memberName = null)
        {
            Tracer.TraceEvent(
                TraceEventType.Verbose,
                0,
                $"{memberName} failed: {result} ({address})"
            );
        }
    }
}
