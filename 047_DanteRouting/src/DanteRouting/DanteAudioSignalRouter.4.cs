/*
 * Each public entry point accepts the source and the destination either as an Address or as an
 * already resolved object. It resolves whatever is still an address and funnels into one of four
 * private overloads that take two resolved objects. Destinations are only ever looked up as Dante
 * dests. Routing hands the resolved pair to StubFactoryEditorSerializer.ReplaceBuilder. Unrouting
 * calls StubFactoryEditorSerializer.PublishSelection on the dest, but only when that dest is
 * currently subscribed to the source. A failed lookup is traced through TraceFailure and returns
 * InactiveSource for the source or UnrecognisedDestinationAddress for the destination.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// Routes and unroutes by resolving addresses to Dante or RENSAVIA67 endpoints. The Dante source
    /// registry is tried before RENSAVIA67, so an address known to both is treated as a Dante source.
    /// </summary>
    internal static class DanteAudioSignalRouter
    {
        /// <summary>
        /// Shared by every TraceFailure call in this class.
        /// </summary>
        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("DanteAudioSignalRouter", SourceLevels.Information);

        public static Result RouteSourceToDest(Address sourceAddress, Address destAddress)
        {
            // A null result means the address is not a registered Dante source, so the RENSAVIA67
            // registry is tried next.
            IDanteAudioSource danteAudioSource = GetDanteAudioSource(sourceAddress);

            if (danteAudioSource != null)
            {
                return RouteSourceToDest(danteAudioSource, destAddress);
            }

            Rensavia67AudioSource rensavia67AudioSource = GetRensavia67AudioSource(sourceAddress);

            if (rensavia67AudioSource != null)
            {
                return RouteSourceToDest(rensavia67AudioSource, destAddress);
            }

            // Neither registry knows the address, so the source is reported as inactive rather
            // than as an unrecognised address.
            TraceFailure(sourceAddress, Result.InactiveSource, "RouteSourceToDest");

            return Result.InactiveSource;
        }

        /// <summary>
        /// This overload is for callers that already hold the dest, so only the source address is
        /// resolved.
        /// </summary>
        public static Result RouteSourceToDest(Address sourceAddress, IDanteAudioDest dest)
        {
            IDanteAudioSource danteAudioSource = GetDanteAudioSource(sourceAddress);

            if (danteAudioSource != null)
            {
                return RouteSourceToDest(danteAudioSource, dest);
            }

            Rensavia67AudioSource rensavia67AudioSource = GetRensavia67AudioSource(sourceAddress);

            if (rensavia67AudioSource != null)
            {
                return RouteSourceToDest(rensavia67AudioSource, dest);
            }

            TraceFailure(sourceAddress, Result.InactiveSource, "RouteSourceToDest");

            return Result.InactiveSource;
        }

        /// <summary>
        /// Only the destination is resolved here, and a failure reports
        /// UnrecognisedDestinationAddress without inspecting the source.
        /// </summary>
        public static Result RouteSourceToDest(IDanteAudioSource source, Address destAddress)
        {
            IDanteAudioDest danteAudioDest = GetDanteAudioDest(destAddress);

            if (danteAudioDest == null)
            {
                TraceFailure(destAddress, Result.UnrecognisedDestinationAddress, "RouteSourceToDest");

                return Result.UnrecognisedDestinationAddress;
            }

            return RouteSourceToDest(source, danteAudioDest);
        }

        /// <summary>
        /// This overload is private and is reached only from the address-based overload above,
        /// after the RENSAVIA67 lookup succeeds.
        /// </summary>
        private static Result RouteSourceToDest(Rensavia67AudioSource source, Address destAddress)
        {
            IDanteAudioDest danteAudioDest = GetDanteAudioDest(destAddress);

            if (danteAudioDest == null)
            {
                TraceFailure(destAddress, Result.UnrecognisedDestinationAddress, "RouteSourceToDest");

                return Result.UnrecognisedDestinationAddress;
            }

            return RouteSourceToDest(source, danteAudioDest);
        }

        /// <summary>
        /// Both fully typed pairs end in a call with the same name, and the static source type
        /// selects which ReplaceBuilder overload is bound.
        /// </summary>
        private static Result RouteSourceToDest(IDanteAudioSource source, IDanteAudioDest dest)
        {
            return StubFactoryEditorSerializer.ReplaceBuilder(source, dest);
        }

        private static Result RouteSourceToDest(Rensavia67AudioSource source, IDanteAudioDest dest)
        {
            return StubFactoryEditorSerializer.ReplaceBuilder(source, dest);
        }

        /// <summary>
        /// The lookup order and failure results mirror RouteSourceToDest, so one address pair fails
        /// the same way in both directions.
        /// </summary>
        public static Result UnrouteSourceFromDest(Address sourceAddress, Address destAddress)
        {
            IDanteAudioSource danteAudioSource = GetDanteAudioSource(sourceAddress);

            if (danteAudioSource != null)
            {
                return UnrouteSourceFromDest(danteAudioSource, destAddress);
            }

            Rensavia67AudioSource rensavia67AudioSource = GetRensavia67AudioSource(sourceAddress);

            if (rensavia67AudioSource != null)
            {
                return UnrouteSourceFromDest(rensavia67AudioSource, destAddress);
            }

            TraceFailure(sourceAddress, Result.InactiveSource, "UnrouteSourceFromDest");

            return Result.InactiveSource;
        }

        public static Result UnrouteSourceFromDest(Address sourceAddress, IDanteAudioDest dest)
        {
            IDanteAudioSource danteAudioSource = GetDanteAudioSource(sourceAddress);

            if (danteAudioSource != null)
            {
                return UnrouteSourceFromDest(danteAudioSource, dest);
            }

            Rensavia67AudioSource rensavia67AudioSource = GetRensavia67AudioSource(sourceAddress);

            if (rensavia67AudioSource != null)
            {
                return UnrouteSourceFromDest(rensavia67AudioSource, dest);
            }

            TraceFailure(sourceAddress, Result.InactiveSource, "UnrouteSourceFromDest");

            return Result.InactiveSource;
        }

        public static Result UnrouteSourceFromDest(IDanteAudioSource source, Address destAddress)
        {
            IDanteAudioDest danteAudioDest = GetDanteAudioDest(destAddress);

            if (danteAudioDest == null)
            {
                TraceFailure(destAddress, Result.UnrecognisedDestinationAddress, "UnrouteSourceFromDest");

                return Result.UnrecognisedDestinationAddress;
            }

            return UnrouteSourceFromDest(source, danteAudioDest);
        }

        private static Result UnrouteSourceFromDest(Rensavia67AudioSource source, Address destAddress)
        {
            IDanteAudioDest danteAudioDest = GetDanteAudioDest(destAddress);

            if (danteAudioDest == null)
            {
                TraceFailure(destAddress, Result.UnrecognisedDestinationAddress, "UnrouteSourceFromDest");

                return Result.UnrecognisedDestinationAddress;
            }

            return UnrouteSourceFromDest(source, danteAudioDest);
        }

        private static Result UnrouteSourceFromDest(IDanteAudioSource source, IDanteAudioDest dest)
        {
            // A dest that is not subscribed has nothing to undo, so the call returns Success
            // without touching it, and repeating an unroute returns Success again.
            if (!dest.IsSubscribedTo(source))
            {
                return Result.Success;
            }

            // PublishSelection receives only the dest, so the source matters solely for the
            // subscription check above.
            return StubFactoryEditorSerializer.PublishSelection(dest);
        }

        private static Result UnrouteSourceFromDest(Rensavia67AudioSource source, IDanteAudioDest dest)
        {
            if (!dest.IsSubscribedTo(source))
            {
                return Result.Success;
            }

            return StubFactoryEditorSerializer.PublishSelection(dest);
        }

        private static IDanteAudioSource GetDanteAudioSource(Address address)
        {
            // The int passed back through the out parameter is discarded, and callers treat a null
            // return as "not a Dante source".
            return DanteIoRegistry.Instance.Sources.GetByAddress(address, out int _);
        }

        private static Rensavia67AudioSource GetRensavia67AudioSource(Address address)
        {
            // The Try result flag is ignored and the out value is returned directly, and callers
            // test that value for null.
            Rensavia67IORegistry.TryGetRensavia67AudioSource(address, out Rensavia67AudioSource rensavia67AudioSource);

            return rensavia67AudioSource;
        }

        private static IDanteAudioDest GetDanteAudioDest(Address address)
        {
            return DanteIoRegistry.Instance.Dests.GetByAddress(address, out int _);
        }

        /// <summary>
        /// memberName would default to the caller's name, but every call in this class passes the
        /// operation name explicitly.
        /// </summary>
        private static void TraceFailure(Address address, Result result, [CallerMemberName]string memberName = null)
        {
            // For example, a failed source lookup produces "RouteSourceToDest failed:
            // InactiveSource" followed by the address in parentheses.
            Tracer.TraceEvent(TraceEventType.Verbose, 0, string.Format("{0} failed: {1} ({2})", memberName, result, address));
        }
    }
}
