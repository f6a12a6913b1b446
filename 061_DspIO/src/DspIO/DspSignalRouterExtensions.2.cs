/*
 * Extension methods on DspSignalRouter that take source or destination addresses, or already built
 * legs, and call router.DetachDirectory or router.SaveAssembly. GetSourceLeg and GetDestLeg
 * resolve an address through the router's registries and keep the token index that GetByAddress
 * reports. A failed lookup traces an error and returns null, which each public method turns into
 * Result.NoSource or Result.NoDest without calling the router.
 */
namespace DspIO
{
    using System.Diagnostics;

    using PRIRORA.DspIO;
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.IO;

    internal static class DspSignalRouterExtensions
    {
        internal static Result Route( this DspSignalRouter router, Address sourceAddress, RoutableLeg<IDspDest> destLeg )
        {
            RoutableLeg<IDspSource> sourceLeg = GetSourceLeg( router, sourceAddress );
            return !(sourceLeg is null) ? router.DetachDirectory( sourceLeg, destLeg ) : Result.NoSource;
        }

        internal static Result Route( this DspSignalRouter router, RoutableLeg<IDspSource> sourceLeg, Address destAddress )
        {
            RoutableLeg<IDspDest> destLeg = GetDestLeg( router, destAddress );
            return !(destLeg is null) ? router.DetachDirectory( sourceLeg, destLeg ) : Result.NoDest;
        }

        /// <summary>
        /// The source is resolved first: if both addresses fail, only NoSource is returned and the
        /// destination is never looked up or traced.
        /// </summary>
        internal static Result Route( this DspSignalRouter router, Address sourceAddress, Address destAddress )
        {
            RoutableLeg<IDspSource> sourceLeg = GetSourceLeg( router, sourceAddress );

            if (sourceLeg is null)
            {
                return Result.NoSource;
            }

            RoutableLeg<IDspDest> destLeg = GetDestLeg( router, destAddress );

            return destLeg is null ? Result.NoDest : router.DetachDirectory( sourceLeg, destLeg );
        }

        /// <summary>
        /// Only a destination is resolved, so the address must name a dest; a source address gives
        /// NoDest.
        /// </summary>
        internal static Result Unroute( this DspSignalRouter router, Address address )
        {
            RoutableLeg<IDspDest> destLeg = GetDestLeg( router, address );
            return destLeg is null ? Result.NoDest : router.SaveAssembly( destLeg );
        }

        private static RoutableLeg<IDspSource> GetSourceLeg( DspSignalRouter router, Address address )
        {
            // The token index from GetByAddress is kept in the leg, so each leg targets the
            // specific token the address names and not always the first one.
            IDspSource source = router.Registries.Sources.GetByAddress( address, out int tokenIndex );

            if (!(source is null))
            {
                return new RoutableLeg<IDspSource>( source, tokenIndex );
            }

            Tracing.TraceSource.TraceEvent( TraceEventType.Error, 0, $"Failed to resolve DSP source from '{address}'." );
            return null;
        }

        private static RoutableLeg<IDspDest> GetDestLeg( DspSignalRouter router, Address address )
        {
            IDspDest dest = router.Registries.Dests.GetByAddress( address, out int tokenIndex );

            if (!(dest is null))
            {
                return new RoutableLeg<IDspDest>( dest, tokenIndex );
            }

            Tracing.TraceSource.TraceEvent( TraceEventType.Error, 0, $"Failed to resolve DSP dest from '{address}'." );
            return null;
        }
    }
}
