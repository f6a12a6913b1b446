/*
 * Turns route and unroute requests between Dante sources and dests into subscription changes. Each
 * overload that takes an Address resolves it through the registries, and a missing address is
 * logged and returned as a failure Result. Resolved routables go on to the overload that takes
 * both routable objects. Those final overloads create a fresh DanteRouterRoutingChildContext,
 * which writes or clears the subscription on the receiving device. A successful call returns
 * QueuedForRoutingWorkAsync, which means the change has been requested, not confirmed.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    ///     This exported class does the actual routing (subscription in Dante parlance) of Dante channels.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DanteRouter
        : SignalRouter<IDanteAudioSource, IDanteAudioDest>
    {
        #region Constructors

        /// <summary>
        ///     Internal constructor that is called by MEF because of the importing constructor
        ///     attribute.  Initialises a <see cref = "DanteRouter" /> instance with the
        ///     Dante routable IO registry and the imported router.
        /// </summary>
        [ImportingConstructor]
        private DanteRouter([Import] Router routerPart)
            : base(DanteIoRegistry.Instance, routerPart)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Shared Dante routing trace source, used for the lookup and failure warnings below.
        /// </summary>
        protected override SeverityTraceSource Trace
        {
            get { return DanteRoutingTraceSource.Trace; }
        }

        /// <summary>
        /// The source is resolved before the dest, so when both addresses are unknown the result is
        /// SrcDoesNotExistFailure and the dest address is never checked.
        /// </summary>
        public Result RouteSourceToDest(Address sourceAddress, Address destAddress)
        {
            IDanteAudioSource source = GetSource(sourceAddress);

            if (source != null)
            {
                return RouteSourceToDest(source, destAddress);
            }
            else
            {
                var result = Result.SrcDoesNotExistFailure; 
                // A missing address is logged twice: once by GetSource with the address, and once
                // here with the calling method's name and the result.
                CleanupFailedConnectionRequest(sourceAddress, result);
                return result;
            }
        }

        public Result RouteSourceToDest(Address sourceAddress, IDanteAudioDest dest)
        {
            // Only the dest is asserted here; the source address is resolved below and may still
            // fail.
            PriroraAssert.Assert(dest != null, "audioDest != null");

            IDanteAudioSource source = GetSource(sourceAddress);

            if (source != null)
            {
                return RouteSourceToDest(source, dest);
            }
            else
            {
                var result = Result.SrcDoesNotExistFailure;
                CleanupFailedConnectionRequest(sourceAddress, result);
                return result;
            }
        }

        /// <summary>
        /// A missing dest yields DestDoesNotExistFailure; otherwise the two-object overload does
        /// the work.
        /// </summary>
        public Result RouteSourceToDest(IDanteAudioSource source, Address destAddress)
        {
            PriroraAssert.Assert(source != null);

            IDanteAudioDest dest = GetDest(destAddress);

            if (dest != null)
            {
                return RouteSourceToDest(source, dest);
            }
            else
            {
                var result = Result.DestDoesNotExistFailure;
                CleanupFailedConnectionRequest(destAddress, result);
                return result;
            }
        }

        public Result RouteSourceToDest(IDanteAudioSource source, IDanteAudioDest dest)
        {
            // A new context for each request; its only state is static, so nothing carries over
            // between calls.
            DanteRouterRoutingChildContext context = new DanteRouterRoutingChildContext();

            return context.ConnectSourceToDest(source, dest);
        }

        /// <summary>
        /// Same resolution order as routing: source first, then dest, then the subscription check
        /// in the two-object overload.
        /// </summary>
        public Result UnrouteSourceFromDest(Address sourceAddress, Address destAddress)
        {
            IDanteAudioSource source = GetSource(sourceAddress);

            if (source != null)
            {
                return UnrouteSourceFromDest(source, destAddress);
            }
            else
            {
                var result = Result.SrcDoesNotExistFailure;
                CleanupFailedConnectionRequest(sourceAddress, result);
                return result;
            }
        }

        public Result UnrouteSourceFromDest(IDanteAudioSource source, Address destAddress)
        {
            IDanteAudioDest dest = GetDest(destAddress);

            if (dest != null)
            {
                return UnrouteSourceFromDest(source, dest);
            }
            else
            {
                var result = Result.DestDoesNotExistFailure;
                CleanupFailedConnectionRequest(destAddress, result);
                return result;
            }
        }

        public Result UnrouteSourceFromDest(Address sourceAddress, IDanteAudioDest dest)
        {
            IDanteAudioSource source = GetSource(sourceAddress);

            if (source != null)
            {
                return UnrouteSourceFromDest(source, dest);
            }
            else
            {
                var result = Result.SrcDoesNotExistFailure;
                CleanupFailedConnectionRequest(sourceAddress, result);
                return result;
            }
        }

        public Result UnrouteSourceFromDest(IDanteAudioSource source, IDanteAudioDest dest)
        {
            PriroraAssert.Assert(dest != null, "audioDest != null");

            // If the dest is not subscribed to this source, the device is not touched and the call
            // still reports QueuedForRoutingWorkAsync.
            if (!dest.IsSubscribedTo(source))
            {
                return Result.QueuedForRoutingWorkAsync;
            }

            DanteRouterRoutingChildContext context = new DanteRouterRoutingChildContext();

            // Clearing acts on the dest alone: its receive channel subscription is replaced by an
            // empty one.
            return context.DisconnectDestFromSource(dest);
        }

        private IDanteAudioSource GetSource(Address address)
        {
            int index;
            // The index output is not used; only the routable matters, or null when the address is
            // unknown.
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
        /// Because of CallerMemberName, the method parameter is filled in automatically with the
        /// caller's name, so callers pass only the address and the result.
        /// </summary>
        private void CleanupFailedConnectionRequest(Address address, Result result, [CallerMemberName] string method = null)
        {
            Trace.TraceEvent(TraceEventType.Warning, 0, String.Format("{0} failed: {1} ({2})", method, result, address));
        }

        #endregion
    }
}
