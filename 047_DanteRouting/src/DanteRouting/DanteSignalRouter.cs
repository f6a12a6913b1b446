using System.ComponentModel.Composition;
using PRIRORA.DanteRouting;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;
using SolraLor = PRIRORA.SolraLor;
using Severity = PRIRORA.Severity;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// Shared MEF part that routes and unroutes Dante audio by setting or clearing the dest's RX
    /// subscription, working against the Dante IO registry.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DanteSignalRouter : SignalRouter<IDanteAudioSource, IDanteAudioDest>
    {
        [ImportingConstructor]
        private DanteSignalRouter(Router router)
            : base(DanteIoRegistry.Instance, router)
        {
        }

        protected override PRIRORA.Severity.SeverityTraceSource Trace => DanteRoutingTraceSource.Trace;

        /// <summary>
        /// Routes a source to a dest.
        /// </summary>
        /// <param name="sourceAddress">Source routable address.</param>
        /// <param name="destAddress">Dest routable address.</param>
        public Result RouteSourceToDest(SolraLor.Address sourceAddress,
            SolraLor.Address destAddress)
        {
            // An unknown source address yields Failure, while an unknown dest address yields
            // Destination, so callers can tell which end was missing.
            var source = FindSource(sourceAddress);
            if (source == null)
            {
                var result = Result.Failure;
                TraceFailure(sourceAddress, result);
                return result;
            }

            return RouteSourceToDest(source, destAddress);
        }

        /// <summary>
        /// Routes a source to a dest.
        /// </summary>
        /// <param name="sourceAddress">Source routable address.</param>
        /// <param name="audioDest">The dest to receive the source.</param>
        public Result RouteSourceToDest(SolraLor.Address sourceAddress, IDanteAudioDest audioDest)
        {
            PriroraAssert.Assert(audioDest != null, "audioDest != null");
            var source = FindSource(sourceAddress);
            if (source == null)
            {
                var result = Result.Failure;
                TraceFailure(sourceAddress, result);
                return result;
            }

            return RouteSourceToDest(source, audioDest);
        }

        /// <summary>
        /// Routes a source to a dest.
        /// </summary>
        /// <param name="audioSource">The source to route.</param>
        /// <param name="destAddress">Dest routable address.</param>
        public Result RouteSourceToDest(IDanteAudioSource audioSource, SolraLor.Address destAddress)
        {
            PriroraAssert.Assert(audioSource != null);
            var dest = FindDest(destAddress);
            if (dest == null)
            {
                var result = Result.Destination;
                TraceFailure(destAddress, result);
                return result;
            }

            return RouteSourceToDest(audioSource, dest);
        }

        /// <summary>
        /// Routes a source to a dest.
        /// </summary>
        /// <param name="audioSource">The source to route.</param>
        /// <param name="audioDest">The dest to receive the source.</param>
        public Result RouteSourceToDest(IDanteAudioSource audioSource, IDanteAudioDest audioDest) =>
            new DanteSubscriber().MakeSubscription(audioSource, audioDest);

        /// <summary>
        /// Removes a source from a destination.
        /// </summary>
        /// <param name="sourceAddress">Source routable address.</param>
        /// <param name="destAddress">Dest routable address.</param>
        public Result UnrouteSourceFromDest(SolraLor.Address sourceAddress, SolraLor.Address destAddress)
        {
            // The source is looked up first, so when both addresses are unknown the result is
            // Failure rather than Destination.
            var source = FindSource(sourceAddress);
            if (source == null)
            {
                var sourceResult = Result.Failure;
                TraceFailure(sourceAddress, sourceResult);
                return sourceResult;
            }

            var dest = FindDest(destAddress);
            if (dest == null)
            {
                var destResult = Result.Destination;
                TraceFailure(destAddress, destResult);
                return destResult;
            }

            return UnrouteSourceFromDest(source, dest);
        }

        /// <summary>
        /// Removes a source from a destination.
        /// </summary>
        /// <param name="sourceAddress">Source routable address.</param>
        /// <param name="audioDest">Destination to remove the source from.</param>
        public Result UnrouteSourceFromDest(SolraLor.Address sourceAddress, IDanteAudioDest audioDest)
        {
            var source = FindSource(sourceAddress);
            if (source == null)
            {
                var result = Result.Failure;
                TraceFailure(sourceAddress, result);
                return result;
            }

            return UnrouteSourceFromDest(source, audioDest);
        }

        /// <summary>
        /// Removes a source from a destination.
        /// </summary>
        /// <param name="audioSource">Source to remove.</param>
        /// <param name="destAddress">Dest routable address.</param>
        public Result UnrouteSourceFromDest(IDanteAudioSource audioSource, SolraLor.Address destAddress)
        {
            var dest = FindDest(destAddress);
            if (dest == null)
            {
                var result = Result.Destination;
                TraceFailure(destAddress, result);
                return result;
            }
            return UnrouteSourceFromDest(audioSource, dest);
        }

        /// <summary>
        /// Removes a source from a destination.
        /// </summary>
        /// <param name="audioSource">Source to remove.</param>
        /// <param name="audioDest">Destination to remove the source from.</param>
        public Result UnrouteSourceFromDest(IDanteAudioSource audioSource, IDanteAudioDest audioDest)
        {
            PriroraAssert.Assert(audioDest != null, "audioDest != null");

            // A dest subscribed to some other source is left alone and Unchanged is returned, so
            // unrouting never clears another source's route.
            if (!audioDest.IsSubscribedTo(audioSource))
                return Result.Unchanged;

            // Clearing affects the whole dest subscription, not only the given source.
            return new DanteSubscriber().ClearSubscription(audioDest);
        }

        /// <summary>
        /// Locates a source from the associated Dante router IO registry.
        /// </summary>
        /// <param name="sourceAddress">The source routable address.</param>
        /// <returns>The Dante source.</returns>
        private IDanteAudioSource FindSource(SolraLor.Address sourceAddress)
        {
            // The second lookup output is discarded; only a null routable counts as not found.
            var source = Registries.Sources.GetByAddress(sourceAddress, out _);
            if (source == null)
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0,
                    "Failed to recover a Dante audio source from '{0}'.", sourceAddress);
            return source;
        }

        /// <summary>
        /// Locates the Dante dest using the associated Dante router IO registry.
        /// </summary>
        /// <param name="destAddress">Dest routable address.</param>
        /// <returns>The Dante dest.</returns>
        private IDanteAudioDest FindDest(SolraLor.Address destAddress)
        {
            var dest = Registries.Dests.GetByAddress(destAddress, out _);
            if (dest == null)
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0,
                    "Failed to recover a Dante audio dest from '{0}'.", destAddress);
            return dest;
        }

        /// <summary>
        /// Sends tracing warning.
        /// </summary>
        /// <param name="address">The source or dest routable address.</param>
        /// <param name="result">The result to trace.</param>
        private void TraceFailure(
            SolraLor.Address address,
            Result result,
            [System.Runtime.CompilerServices.CallerMemberName]
            string caller = null) =>
            Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0,
                $"{caller} failed: {result} ({address})");
    }
}
