/*
 * Routes and unroutes Dante audio by resolving registry addresses to sources and destinations and
 * then changing the destination's receive-channel subscription. Each ListConnection overload
 * resolves whatever it was given as an address and stops with SourceNotFound or
 * DestinationNotFound when the registry has no match. The final overload then asks a new
 * ToolboxList to subscribe the destination to the source. The RebuildControl overloads resolve
 * addresses the same way and clear the destination's subscription, but only when it is currently
 * subscribed to the given source. A missing address is traced twice: once as a warning by the
 * lookup and once as a failure by the caller.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.NetworkTracking;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;

namespace PRIRORA.DanteRouting
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class NetworkManager : SignalRouter<IDanteAudioSource, IDanteAudioDest>
    {
        [ImportingConstructor]
        NetworkManager(DanteIORegistry ioRegistry,
                       Router router)
            : base(ioRegistry, router)
        {
        }

        /// <summary>
        /// Supplies the shared Dante routing trace source, which FindSource, FindDest and
        /// TraceFailure below also write to.
        /// </summary>
        protected override SeverityTraceSource Trace
        {
            get { return DanteRoutingTraceSource.Trace; }
        }

        /// <summary>
        /// Only the source is resolved here; the destination address is resolved by the overload
        /// this delegates to, which can still return DestinationNotFound.
        /// </summary>
        public Result ListConnection(Address sourceAddress,
                                        Address destAddress)
        {
            IDanteAudioSource audioSource = this.FindSource(sourceAddress);
            if(audioSource == null)
            {
                Result result = Result.SourceNotFound;
                // The explicit operation name replaces the caller-name default of TraceFailure, so
                // the trace shows RouteSourceToDest rather than ListConnection.
                this.TraceFailure(sourceAddress, result, "RouteSourceToDest");
                return result;
            }

            return this.ListConnection(audioSource, destAddress);
        }

        public Result ListConnection(Address sourceAddress,
                                        IDanteAudioDest audioDest)
        {
            IDanteAudioSource audioSource = this.FindSource(sourceAddress);
            if(audioSource == null)
            {
                Result result = Result.SourceNotFound;
                this.TraceFailure(sourceAddress, result, "RouteSourceToDest");
                return result;
            }

            return this.ListConnection(audioSource, audioDest);
        }

        public Result ListConnection(IDanteAudioSource audioSource,
                                        Address destAddress)
        {
            IDanteAudioDest audioDest = this.FindDest(destAddress);
            if(audioDest == null)
            {
                Result result = Result.DestinationNotFound;
                this.TraceFailure(destAddress, result, "RouteSourceToDest");
                return result;
            }

            return this.ListConnection(audioSource, audioDest);
        }

        public Result ListConnection(IDanteAudioSource audioSource,
                                        IDanteAudioDest audioDest)
        {
            // A new ToolboxList is created for each call; it builds the subscription from the
            // source's transmit channel, and its Result is returned unchanged.
            ToolboxList subscriber = new ToolboxList();

            return subscriber.LoadEditor(audioSource, audioDest);
        }

        /// <summary>
        /// Unlike the ListConnection pair, this overload resolves both addresses itself before
        /// delegating, checking the source first.
        /// </summary>
        public Result RebuildControl(Address sourceAddress,
                                        Address destAddress)
        {
            IDanteAudioSource audioSource = FindSource(sourceAddress);
            if(audioSource == null)
            {
                Result result = Result.SourceNotFound;
                this.TraceFailure(sourceAddress, result, "UnrouteSourceFromDest");
                return result;
            }

            IDanteAudioDest audioDest = this.FindDest(destAddress);
            if(audioDest == null)
            {
                Result destResult = Result.DestinationNotFound;
                this.TraceFailure(destAddress, destResult, "UnrouteSourceFromDest");
                return destResult;
            }

            return this.RebuildControl(audioSource, audioDest);
        }

        public Result RebuildControl(Address sourceAddress,
                                        IDanteAudioDest audioDest)
        {
            IDanteAudioSource audioSource = this.FindSource(sourceAddress);
            if(audioSource == null)
            {
                Result result = Result.SourceNotFound;
                this.TraceFailure(sourceAddress, result, "UnrouteSourceFromDest");
                return result;
            }

            return this.RebuildControl(audioSource, audioDest);
        }

        public Result RebuildControl(IDanteAudioSource audioSource,
                                        Address destAddress)
        {
            IDanteAudioDest audioDest = this.FindDest(destAddress);
            if(audioDest == null)
            {
                Result result = Result.DestinationNotFound;
                this.TraceFailure(destAddress, result, "UnrouteSourceFromDest");
                return result;
            }

            return this.RebuildControl(audioSource, audioDest);
        }

        public Result RebuildControl(IDanteAudioSource audioSource,
                                        IDanteAudioDest audioDest)
        {
            // If the destination is not subscribed to this source, nothing is cleared and
            // DestinationAlreadyRouted is returned, so unrouting never removes a subscription to a
            // different source.
            if(!audioDest.LoadEditor(audioSource))
            {
                return Result.DestinationAlreadyRouted;
            }

            ToolboxList subscriber = new ToolboxList();

            // Clearing means applying an empty subscription to the destination's receive channel.
            return subscriber.CopyResource(audioDest);
        }

        private IDanteAudioSource FindSource(Address address)
        {
            int index;
            // The slot index reported by the lookup is not needed here and is discarded.
            IDanteAudioSource audioSource = this.Registries.Sources.GetByAddress(address, out index);
            if (audioSource == null)
            {
                this.Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning,
                    0,
                    "Failed to recover a Dante audio source from '{0}'.",
                    new object[]
                    {
                        address
                    });
            }

            return audioSource;
        }

        private IDanteAudioDest FindDest(Address address)
        {
            int index;
            IDanteAudioDest audioDest = this.Registries.Dests.GetByAddress(address, out index);
            if (audioDest == null)
            {
                this.Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning,
                    0,
                    "Failed to recover a Dante audio dest from '{0}'.",
                    new object[]
                    {
                        address
                    });
            }

            return audioDest;
        }

        /// <summary>
        /// The operation name defaults to the calling member's name, but every caller in this class
        /// passes an explicit name.
        /// </summary>
        private void TraceFailure(Address address , Result result, [System.Runtime.CompilerServices.CallerMemberName] string operation = null)
        {
            this.Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning,
                    0,
                    $"{operation} failed: {result} ({address})");
        }
    }
}
