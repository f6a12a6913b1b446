namespace PRIRORA.DanteRouting
{
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using PRIRORA.DanteRouting;
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine;
    using PRIRORA.Severity;

    /// <summary>
    /// The signal router provides the interface to route, unroute and check the subscription to a destination.
    /// </summary>
    internal static class DanteAudioSignalRouter
    {
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource(nameof(DanteAudioSignalRouter), SourceLevels.Information);

        /// <summary>
        /// Establish the Dante routing from <paramref name="source"/> to destination <paramref name="destination"/>.
        /// </summary>
        /// <param name="source">The source</param>
        /// <param name="destination">The destination</param>
        /// <returns>A value of the <see cref="Result"/> enumeration.</returns>
        public static Result RouteSourceToDest(Address source, Address destination)
        {
            // Dante sources are looked up first, so an address registered in both registries is
            // always routed as a Dante source and its RENSAVIA67 entry is ignored.
            IDanteAudioSource? danteSource = GetDanteSource(source);
            if (danteSource != null)
            {
                return RouteSourceToDest(danteSource, destination);
            }

            Rensavia67AudioSource? rensavia67Source = GetRensavia67Source(source);
            if (rensavia67Source != null)
            {
                return RouteSourceToDest(rensavia67Source, destination);
            }

            // Only reached when neither registry knows the address.
            TraceFail(source, Result.UnknownSource);
            return Result.UnknownSource;
        }

        /// <summary>
        /// Establish the Dante routing from <paramref name="source"/> to destination <paramref name="destination"/>.
        /// </summary>
        /// <param name="source">The source</param>
        /// <param name="destination">The destination</param>
        /// <returns>A value of the <see cref="Result"/> enumeration.</returns>
        public static Result RouteSourceToDest(Address source, IDanteAudioDest destination)
        {
            // Same lookup order as the address-to-address overload: Dante first, then RENSAVIA67.
            IDanteAudioSource? danteSource = GetDanteSource(source);
            if (danteSource != null)
            {
                return RouteSourceToDest(danteSource, destination);
            }

            Rensavia67AudioSource? rensavia67Source = GetRensavia67Source(source);
            if (rensavia67Source != null)
            {
                return RouteSourceToDest(rensavia67Source, destination);
            }

            TraceFail(source, Result.UnknownSource);
            return Result.UnknownSource;
        }

        /// <summary>
        /// Establish the Dante routing from <paramref name="source"/> to destination <paramref name="destination"/>.
        /// </summary>
        /// <param name="source">The source</param>
        /// <param name="destination">The destination</param>
        /// <returns>A value of the <see cref="Result"/> enumeration.</returns>
        public static Result RouteSourceToDest(IDanteAudioSource source, Address destination)
        {
            // The destination must be a registered Dante destination; RENSAVIA67 has no destination
            // side here.
            IDanteAudioDest? danteDest = GetDanteDest(destination);
            if (danteDest == null)
            {
                TraceFail(destination, Result.UnknownDestination);
                return Result.UnknownDestination;
            }

            return RouteSourceToDest(source, danteDest);
        }

        /// <summary>
        /// Establish the Dante routing from <paramref name="source"/> to destination <paramref name="destination"/>.
        /// </summary>
        /// <param name="source">The source</param>
        /// <param name="destination">The destination</param>
        /// <returns>A value of the <see cref="Result"/> enumeration.</returns>
        private static Result RouteSourceToDest(Rensavia67AudioSource source, Address destination)
        {
            IDanteAudioDest? danteDest = GetDanteDest(destination);
            if (danteDest == null)
            {
                TraceFail(destination, Result.UnknownDestination);
                return Result.UnknownDestination;
            }

            return RouteSourceToDest(source, danteDest);
        }

        /// <summary>
        /// Establish the Dante routing from <paramref name="source"/> to destination <paramref name="destination"/>.
        /// </summary>
        /// <param name="source">The source</param>
        /// <param name="destination">The destination</param>
        /// <returns>A value of the <see cref="Result"/> enumeration.</returns>
        private static Result RouteSourceToDest(IDanteAudioSource source, IDanteAudioDest destination)
        {
            // The routing request is handed on and its result is returned unchanged; no
            // subscription check is made before adding.
            Result result = SubscriptionSetter.MakeSubscription(source, destination);
            return result;
        }

        /// <summary>
        /// Establish the Dante routing from <paramref name="source"/> to destination <paramref name="destination"/>.
        /// </summary>
        /// <param name="source">The source</param>
        /// <param name="destination">The destination</param>
        /// <returns>A value of the <see cref="Result"/> enumeration.</returns>
        private static Result RouteSourceToDest(Rensavia67AudioSource source, IDanteAudioDest destination)
        {
            Result result = SubscriptionSetter.MakeSubscription(source, destination);
            return result;
        }

        /// <summary>
        /// Remove the Dante routing from <paramref name="source" /> to destination <paramref name="destination" />.
        /// </summary>
        /// <param name="source">The source</param>
        /// <param name="destination">The destination</param>
        /// <returns>A value of the <see cref="Result" /> enumeration.</returns>
        public static Result UnrouteSourceFromDest(Address source, Address destination)
        {
            IDanteAudioSource? danteSource = GetDanteSource(source);
            if (danteSource != null)
            {
                return UnrouteSourceFromDest(danteSource, destination);
            }

            Rensavia67AudioSource? rensavia67Source = GetRensavia67Source(source);
            if (rensavia67Source != null)
            {
                return UnrouteSourceFromDest(rensavia67Source, destination);
            }

            TraceFail(source, Result.UnknownSource);
            return Result.UnknownSource;
        }

        /// <summary>
        /// Remove the Dante routing from <paramref name="source" /> to destination <paramref name="destination" />.
        /// </summary>
        /// <param name="source">The source</param>
        /// <param name="destination">The destination</param>
        /// <returns>A value of the <see cref="Result" /> enumeration.</returns>
        public static Result UnrouteSourceFromDest(Address source, IDanteAudioDest destination)
        {
            IDanteAudioSource? danteSource = GetDanteSource(source);
            if (danteSource != null)
            {
                return UnrouteSourceFromDest(danteSource, destination);
            }

            Rensavia67AudioSource? rensavia67Source = GetRensavia67Source(source);
            if (rensavia67Source != null)
            {
                return UnrouteSourceFromDest(rensavia67Source, destination);
            }

            TraceFail(source, Result.UnknownSource);
            return Result.UnknownSource;
        }

        /// <summary>
        /// Remove the Dante routing from <paramref name="source"/> to destination <paramref name="destination"/>.
        /// </summary>
        /// <param name="source">The source</param>
        /// <param name="destination">The destination</param>
        /// <returns>A value of the <see cref="Result"/> enumeration.</returns>
        public static Result UnrouteSourceFromDest(IDanteAudioSource source, Address destination)
        {
            IDanteAudioDest? danteDest = GetDanteDest(destination);
            if (danteDest == null)
            {
                TraceFail(destination, Result.UnknownDestination);
                return Result.UnknownDestination;
            }

            return UnrouteSourceFromDest(source, danteDest);
        }

        /// <summary>
        /// Remove the Dante routing from <paramref name="source"/> to destination <paramref name="destination"/>.
        /// </summary>
        /// <param name="source">The source</param>
        /// <param name="destination">The destination</param>
        /// <returns>A value of the <see cref="Result"/> enumeration.</returns>
        private static Result UnrouteSourceFromDest(Rensavia67AudioSource source, Address destination)
        {
            IDanteAudioDest? danteDest = GetDanteDest(destination);
            if (danteDest == null)
            {
                TraceFail(destination, Result.UnknownDestination);
                return Result.UnknownDestination;
            }

            return UnrouteSourceFromDest(source, danteDest);
        }

        /// <summary>
        /// Remove the Dante routing from <paramref name="source" /> to destination <paramref name="destination" />.
        /// </summary>
        /// <param name="source">The source</param>
        /// <param name="destination">The destination</param>
        /// <returns>A value of the <see cref="Result" /> enumeration.</returns>
        private static Result UnrouteSourceFromDest(IDanteAudioSource source, IDanteAudioDest destination)
        {
            // Unrouting only goes ahead when the destination is currently subscribed to this very
            // source. A destination fed by a different source is reported as Disconnected, so
            // another route is never torn down by mistake.
            if (!destination.IsSubscribedToSource(source))
            {
                return Result.DisconnectedRoute;
            }

            // The removal itself is delegated; its result is what the caller sees.
            return SubscriptionSetter.ClearSubscription(destination);
        }

        /// <summary>
        /// Remove the Dante routing from <paramref name="source"/> to destination <paramref name="destination"/>.
        /// </summary>
        /// <param name="source">The source</param>
        /// <param name="destination">The destination</param>
        /// <returns>A value of the <see cref="Result"/> enumeration.</returns>
        private static Result UnrouteSourceFromDest(Rensavia67AudioSource source, IDanteAudioDest destination)
        {
            // Same guard as the Dante overload, applied to an RENSAVIA67 source.
            if (!destination.IsSubscribedToSource(source))
            {
                return Result.DisconnectedRoute;
            }

            return SubscriptionSetter.ClearSubscription(destination);
        }

        /// <summary>
        /// For the specified address, get the assigned Dante source.
        /// </summary>
        /// <param name="address">The very IO address</param>
        /// <returns>The Dante audio source (if one is assigned)</returns>
        private static IDanteAudioSource? GetDanteSource(Address address)
        {
            // The index returned by the lookup is not needed and is discarded.
            return DanteIoRegistry.Instance.Sources.GetByAddress(address, out int _);
        }

        /// <summary>
        /// For the specified address, get the assigned RENSAVIA67 source.
        /// </summary>
        /// <param name="address">The very IO address</param>
        /// <returns>The RENSAVIA67 audio source (if one is assigned)</returns>
        private static Rensavia67AudioSource? GetRensavia67Source(Address address)
        {
            // The bool is discarded because the out value is already null when the lookup fails.
            _ = Rensavia67IORegistry.TryGetRensavia67AudioSource(address, out Rensavia67AudioSource? rensavia67AudioSource);
            return rensavia67AudioSource;
        }

        /// <summary>
        /// For the specified address, get the assigned Dante destination.
        /// </summary>
        /// <param name="address">The very IO address</param>
        /// <returns>The Dante audio destination (if one is assigned)</returns>
        private static IDanteAudioDest? GetDanteDest(Address address)
        {
            return DanteIoRegistry.Instance.Dests.GetByAddress(address, out int _);
        }

        /// <summary>
        /// Writes a trace entry for the specified result.
        /// </summary>
        /// <param name="address">The very IO address</param>
        /// <param name="result">The result</param>
        /// <param name="member">The name of the caller</param>
        private static void TraceFail(Address address, Result result, [CallerMemberName] string? member = null)
        {
            // Failures are traced at Information level with the calling method's name, which
            // CallerMemberName fills in, plus the result and the address that failed.
            TraceSource.TraceEvent(TraceEventType.Information, 0, $"{member} failed: {result} ({address})");
        }
    }
}
