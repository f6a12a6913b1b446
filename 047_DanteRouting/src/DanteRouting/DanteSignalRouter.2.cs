/*
 * Turns route and unroute requests, given as addresses or as resolved endpoints, into Dante
 * subscription changes. Each address overload resolves its address through the registry and then
 * falls through to the overload taking two objects, which hands the work to a new DanteSubscriber.
 * A missing source yields Result.Fail and a missing destination yields Result.Critical. Each miss
 * is traced twice: once as a warning by the lookup and once by TraceFailure. When both endpoints
 * resolve, the caller gets whatever DanteSubscriber returns.
 */
namespace PRIRORA.DanteRouting
{
    using PRIRORA.DanteRouting;
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.IO;
    using PRIRORA.Severity;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DanteSignalRouter : SignalRouter<IDanteAudioSource, IDanteAudioDest>
    {
        [ImportingConstructor]
        private DanteSignalRouter(DanteIORegistry registry, Router router)
            : base(registry, router)
        {
        }

        protected override SeverityTraceSource Trace => DanteRoutingTraceSource.Trace;

        /// <summary>
        /// If the source is unknown, the method returns Fail at once and the destination address is
        /// never looked up.
        /// </summary>
        public Result RouteSourceToDest(Address sourceAddress, Address destAddress)
        {
            IDanteAudioSource source = GetSource(sourceAddress);
            if (source == null)
            {
                Result result = Result.Fail;
                TraceFailure(sourceAddress, result, "RouteSourceToDest");
                return result;
            }
            return RouteSourceToDest(source, destAddress);
        }

        public Result RouteSourceToDest(Address sourceAddress, IDanteAudioDest dest)
        {
            IDanteAudioSource source = GetSource(sourceAddress);
            if (source == null)
            {
                Result result = Result.Fail;
                TraceFailure(sourceAddress, result, "RouteSourceToDest");
                return result;
            }
            return RouteSourceToDest(source, dest);
        }

        /// <summary>
        /// An unresolved destination is reported as Critical, a harsher result than the Fail given
        /// for an unresolved source.
        /// </summary>
        public Result RouteSourceToDest(IDanteAudioSource source, Address destAddress)
        {
            IDanteAudioDest dest = GetDest(destAddress);
            if (dest == null)
            {
                Result result = Result.Critical;
                TraceFailure(destAddress, result, "RouteSourceToDest");
                return result;
            }
            return RouteSourceToDest(source, dest);
        }

        /// <summary>
        /// A new subscriber is made for every call; DanteSubscriber keeps no per-instance state.
        /// </summary>
        public Result RouteSourceToDest(IDanteAudioSource source, IDanteAudioDest dest)
        {
            return new DanteSubscriber().Subscribe(source, dest);
        }

        /// <summary>
        /// The source is resolved before the destination. For example, if both addresses are
        /// unknown, only the source is traced and the result is Fail, not Critical.
        /// </summary>
        public Result UnrouteSourceFromDest(Address sourceAddress, Address destAddress)
        {
            IDanteAudioSource source = GetSource(sourceAddress);
            IDanteAudioDest dest;
            if (source == null)
            {
                Result sourceResult = Result.Fail;
                TraceFailure(sourceAddress, sourceResult, "UnrouteSourceFromDest");
                return sourceResult;
            }
            dest = GetDest(destAddress);
            if (dest == null)
            {
                Result destResult = Result.Critical;
                TraceFailure(destAddress, destResult, "UnrouteSourceFromDest");
                return destResult;
            }
            return UnrouteSourceFromDest(source, dest);
        }

        public Result UnrouteSourceFromDest(Address sourceAddress, IDanteAudioDest dest)
        {
            IDanteAudioSource source = GetSource(sourceAddress);
            if (source == null)
            {
                Result result = Result.Fail;
                TraceFailure(sourceAddress, result, "UnrouteSourceFromDest");
                return result;
            }
            return UnrouteSourceFromDest(source, dest);
        }

        public Result UnrouteSourceFromDest(IDanteAudioSource source, Address destAddress)
        {
            IDanteAudioDest dest = GetDest(destAddress);
            if (dest == null)
            {
                Result result = Result.Critical;
                TraceFailure(destAddress, result, "UnrouteSourceFromDest");
                return result;
            }
            return UnrouteSourceFromDest(source, dest);
        }

        /// <summary>
        /// Unrouting acts on the destination alone. Its receive channel is given an empty
        /// subscription, whichever source it currently follows.
        /// </summary>
        public Result UnrouteSourceFromDest(IDanteAudioSource source, IDanteAudioDest dest)
        {
            return new DanteSubscriber().Unsubscribe(dest);
        }

        /// <summary>
        /// Logs a warning and returns null when the address is not registered as a Dante source.
        /// Callers turn that null into a failure result.
        /// </summary>
        private IDanteAudioSource GetSource(Address address)
        {
            int index;
            IDanteAudioSource source = Registries.Sources.GetByAddress(address, out index);
            if (source == null)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "Failed to recover a Dante audio source from '{0}'.", address);
            }
            return source;
        }

        private IDanteAudioDest GetDest(Address address)
        {
            int index;
            IDanteAudioDest dest = Registries.Dests.GetByAddress(address, out index);
            if (dest == null)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "Failed to recover a Dante audio dest from '{0}'.", address);
            }
            return dest;
        }

        /// <summary>
        /// Produces messages such as "UnrouteSourceFromDest failed: Critical (address)". The
        /// callers here always pass the operation name explicitly.
        /// </summary>
        private void TraceFailure(Address address, Result result, [CallerMemberName] string operation = null)
        {
            Trace.TraceEvent(TraceEventType.Warning, 0, operation + " failed: " + result + " (" + address + ")");
        }
    }

}
