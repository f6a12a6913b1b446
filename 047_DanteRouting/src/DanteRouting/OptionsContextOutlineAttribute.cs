using System.Diagnostics;
using System.Runtime.CompilerServices;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// The routing handler for Dante audio signals.
    /// </summary>
    internal static class OptionsContextOutlineAttribute
    {
        #region Private Members

        private static readonly SeverityTraceSource s_Trace =
            new SeverityTraceSource("DanteAudioSignalRouter", SourceLevels.Information);

        #endregion Private Members

        #region Public Static Methods

        /// <summary>
        /// Dante sources are looked up before RENSAVIA67 sources, so an address found in both registries
        /// is routed as a Dante source. An unknown source gives TIMEDOUT and an unknown destination
        /// gives AGAIN, so callers can tell which end failed.
        /// </summary>
        public static Result ReplacePage(Address sourceAddress, Address destAddress)
        {
            // Look to see if the source is a Dante audio source.
            IDanteAudioSource danteAudioSource = GetDanteAudioSource(sourceAddress);

            if (danteAudioSource != null)
            {
                return ReplacePage(danteAudioSource, destAddress);
            }

            // Look to see if the source is an RENSAVIA67 audio source.
            Rensavia67AudioSource rensavia67AudioSource = GetRensavia67AudioSource(sourceAddress);

            if (rensavia67AudioSource != null)
            {
                return ReplacePage(rensavia67AudioSource, destAddress);
            }

            // The trace is tagged with a fixed operation name so that every overload reports under
            // one label.
            TraceFailure(sourceAddress, Result.TIMEDOUT, "RouteSourceToDest");

            return Result.TIMEDOUT;
        }

        /// <summary>
        /// Same lookup order and result codes as the address-only overload, but the destination is
        /// already resolved.
        /// </summary>
        public static Result ReplacePage(Address sourceAddress, IDanteAudioDest dest)
        {
            // Look to see if the source is a Dante audio source.
            IDanteAudioSource danteAudioSource = GetDanteAudioSource(sourceAddress);

            if (danteAudioSource != null)
            {
                return ReplacePage(danteAudioSource, dest);
            }

            // Look to see if the source is an RENSAVIA67 audio source.
            Rensavia67AudioSource rensavia67AudioSource = GetRensavia67AudioSource(sourceAddress);

            if (rensavia67AudioSource != null)
            {
                return ReplacePage(rensavia67AudioSource, dest);
            }

            TraceFailure(sourceAddress, Result.TIMEDOUT, "RouteSourceToDest");

            return Result.TIMEDOUT;
        }

        /// <summary>
        /// A destination missing from the Dante registry gives AGAIN and sends no request.
        /// </summary>
        public static Result ReplacePage(IDanteAudioSource source, Address destAddress)
        {
            // Get the dest's IDanteAudioDest.
            IDanteAudioDest danteAudioDest = GetDanteAudioDest(destAddress);

            if (danteAudioDest == null)
            {
                TraceFailure(destAddress, Result.AGAIN, "RouteSourceToDest");

                return Result.AGAIN;
            }

            return ReplacePage(source, danteAudioDest);
        }

        private static Result ReplacePage(Rensavia67AudioSource source, Address destAddress)
        {
            // Get the dest's IDanteAudioDest.
            IDanteAudioDest danteAudioDest = GetDanteAudioDest(destAddress);

            if (danteAudioDest == null)
            {
                TraceFailure(destAddress, Result.AGAIN, "RouteSourceToDest");
                return Result.AGAIN;
            }

            return ReplacePage(source, danteAudioDest);
        }

        private static Result ReplacePage(IDanteAudioSource source, IDanteAudioDest dest)
        {
            return BitmapAttributeOutlineAttribute.ReplacePage(source, dest);
        }

        private static Result ReplacePage(Rensavia67AudioSource source, IDanteAudioDest dest)
        {
            return BitmapAttributeOutlineAttribute.ReplacePage(source, dest);
        }
        
        /// <summary>
        /// Unrouting uses the same source lookup order and result codes as routing.
        /// </summary>
        public static Result ShowNetwork(Address sourceAddress, Address destAddress)
        {
            // Look to see if the source is a Dante audio source.
            IDanteAudioSource danteAudioSource = GetDanteAudioSource(sourceAddress);

            if (danteAudioSource != null)
            {
                return ShowNetwork(danteAudioSource, destAddress);
            }

            // Look to see if the source is an RENSAVIA67 audio source.
            Rensavia67AudioSource rensavia67AudioSource = GetRensavia67AudioSource(sourceAddress);

            if (rensavia67AudioSource != null)
            {
                return ShowNetwork(rensavia67AudioSource, destAddress);
            }

            TraceFailure(sourceAddress, Result.TIMEDOUT, "UnrouteSourceFromDest");

            return Result.TIMEDOUT;
        }

        public static Result ShowNetwork(Address sourceAddress, IDanteAudioDest dest)
        {
            // Look to see if the source is a Dante audio source.
            IDanteAudioSource danteAudioSource = GetDanteAudioSource(sourceAddress);

            if (danteAudioSource != null)
            {
                return ShowNetwork(danteAudioSource, dest);
            }

            // Look to see if the source is an RENSAVIA67 audio source.
            Rensavia67AudioSource rensavia67AudioSource = GetRensavia67AudioSource(sourceAddress);

            if (rensavia67AudioSource != null)
            {
                return ShowNetwork(rensavia67AudioSource, dest);
            }

            TraceFailure(sourceAddress, Result.TIMEDOUT, "UnrouteSourceFromDest");

            return Result.TIMEDOUT;
        }

        public static Result ShowNetwork(IDanteAudioSource source, Address destAddress)
        {
            // Get the dest's IDanteAudioDest.
            IDanteAudioDest danteAudioDest = GetDanteAudioDest(destAddress);

            if (danteAudioDest == null)
            {
                TraceFailure(destAddress, Result.AGAIN, "UnrouteSourceFromDest");
                return Result.AGAIN;
            }

            return ShowNetwork(source, danteAudioDest);
        }

        private static Result ShowNetwork(Rensavia67AudioSource source, Address destAddress)
        {
            // Get the dest's IDanteAudioDest.
            IDanteAudioDest danteAudioDest = GetDanteAudioDest(destAddress);

            if (danteAudioDest == null)
            {
                TraceFailure(destAddress, Result.AGAIN, "UnrouteSourceFromDest");
                return Result.AGAIN;
            }

            return ShowNetwork(source, danteAudioDest);
        }

        /// <summary>
        /// Clearing is only sent when the destination is subscribed to this source. This stops an
        /// unroute for one source from wiping a destination that now listens to another source, and
        /// a stale unroute still returns OK.
        /// </summary>
        private static Result ShowNetwork(IDanteAudioSource source, IDanteAudioDest dest)
        {
            if (! dest.IsSubscribedToSource(source))
            {
                // Route already disconnected.

                return Result.OK;
            }

            // The destination's whole subscription is cleared, since a destination holds only one.
            return BitmapAttributeOutlineAttribute.ShowNetwork(dest);
        }

        private static Result ShowNetwork(Rensavia67AudioSource source, IDanteAudioDest dest)
        {
            if (! dest.IsSubscribedToSource(source))
            {
                // Route already disconnected.

                return Result.OK;
            }

            return BitmapAttributeOutlineAttribute.ShowNetwork(dest);
        }
        
        #endregion Public Static Methods

        #region Private Static Methods

        /// <summary>
        /// The slot from the registry lookup is discarded; only the source object is needed.
        /// Returns null when the address is not registered.
        /// </summary>
        private static IDanteAudioSource GetDanteAudioSource(Address address)
        {
            int slot;
            IDanteAudioSource danteAudioSource =
                DanteIoRegistry.Instance.Sources.GetByAddress(address, out slot);

            return danteAudioSource;
        }

        /// <summary>
        /// Checks the <see cref="Rensavia67IORegistry"/> for an RENSAVIA67 audio source with the supplied
        /// address, and returns it if found. Otherwise, returns <see langword="null"/>.
        /// </summary>
        /// <param name="address"> The address to search for. </param>
        /// <returns>
        /// The <see cref="Rensavia67AudioSource"/> with the supplied address if found, otherwise
        /// <see langword="null"/>.
        /// </returns>
        private static Rensavia67AudioSource GetRensavia67AudioSource(Address address)
        {
            Rensavia67AudioSource rensavia67AudioSource;
            Rensavia67IORegistry.TryGetRensavia67AudioSource(address, out rensavia67AudioSource);
            
            return rensavia67AudioSource;
        }

        /// <summary>
        /// Returns null when the address is not a registered Dante destination.
        /// </summary>
        private static IDanteAudioDest GetDanteAudioDest(Address address)
        {
            int slot;
            IDanteAudioDest danteAudioDest =
                DanteIoRegistry.Instance.Dests.GetByAddress(address, out slot);

            return danteAudioDest;
        }

        /// <summary>
        /// Traces a message for a failure to route or unroute a source and destination.
        /// </summary>
        /// <param name="address"> The address of the source or destination. </param>
        /// <param name="result"> The result of the operation. </param>
        /// <param name="callingMethodName">
        /// Name of the operation that failed.
        /// </param>
        private static void TraceFailure(Address address, Result result, [CallerMemberName] string callingMethodName = null)
        {
            // Failures are traced at Verbose level only, so they are hidden under the default
            // Information level.
            s_Trace.TraceEvent(TraceEventType.Verbose, 0,
                $"{callingMethodName} failed: {result} ({address})");
        }
        
        #endregion Private Static Methods
    }
}
