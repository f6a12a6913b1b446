/*
 * Adds Route and Unroute extension methods to DspSignalRouter that take I/O Net addresses in place
 * of resolved routables. ResolveSource and ResolveDest turn each address into a RoutableLeg
 * through the router's source or dest registry. When nothing is registered at the address, they
 * write an error trace and return null. The caller maps a null to DspSourceLookupError or
 * DspDestLookupError. Otherwise the resolved legs go to the router's ClearView, or to ClearStore
 * for Unroute, and that call's Result is returned.
 */
namespace DspIO
{
    using PRIRORA.DspIO;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.IO;
    using PRIRORA.UtilsLib;
    using System.Diagnostics;
    internal static class DspSignalRouterExtensions
    {
        internal static Result Route( this DspSignalRouter router , Address sourceAddress , RoutableLeg<IDspDest> dest )
        {
            RoutableLeg<IDspSource> leg = ResolveSource( router , sourceAddress );
            if ( leg == null )
            {
                return Result.DspSourceLookupError;
            }
            return router.ClearView( leg , dest );
        }
        internal static Result Route( this DspSignalRouter router , RoutableLeg<IDspSource> source , Address destAddress )
        {
            RoutableLeg<IDspDest> dest = ResolveDest( router , destAddress );
            if ( dest == null )
            {
                return Result.DspDestLookupError;
            }
            return router.ClearView( source , dest );
        }
        /// <summary>
        /// The source is resolved first, so when neither address resolves, only the source failure
        /// is traced and DspSourceLookupError is returned.
        /// </summary>
        internal static Result Route( this DspSignalRouter router , Address sourceAddress , Address destAddress )
        {
            RoutableLeg<IDspSource> leg = ResolveSource( router , sourceAddress );
            if ( leg == null )
            {
                return Result.DspSourceLookupError;
            }
            RoutableLeg<IDspDest> dest = ResolveDest( router , destAddress );
            if ( dest == null )
            {
                return Result.DspDestLookupError;
            }
            return router.ClearView( leg , dest );
        }
        /// <summary>
        /// Only the destination is needed here; no source address is resolved.
        /// </summary>
        internal static Result Unroute( this DspSignalRouter router , Address destAddress )
        {
            RoutableLeg<IDspDest> dest = ResolveDest( router , destAddress );
            if ( dest == null )
            {
                return Result.DspDestLookupError;
            }
            return router.ClearStore( dest );
        }
        private static RoutableLeg<IDspSource> ResolveSource( DspSignalRouter router , Address sourceAddress )
        {
            int leg;
            // GetByAddress reports the leg number at the address through leg, and that number is
            // kept with the source.
            IDspSource source = router.Registries.Sources.GetByAddress( sourceAddress , out leg );
            if ( source != null )
            {
                return new RoutableLeg<IDspSource>( source , leg );
            }
            ( (TraceSource) PRIRORA.DspIO.Tracing.TraceSource ).TraceEvent( TraceEventType.Error , 0 , "Failed to resolve DSP source from '{0}'." , new object[]
            {
                sourceAddress
            } );
            return null;
        }
        private static RoutableLeg<IDspDest> ResolveDest( DspSignalRouter router , Address destAddress )
        {
            int leg;
            IDspDest dest = router.Registries.Dests.GetByAddress( destAddress , out leg );
            if ( dest != null )
            {
                return new RoutableLeg<IDspDest>( dest , leg );
            }
            ( (TraceSource) PRIRORA.DspIO.Tracing.TraceSource ).TraceEvent( TraceEventType.Error , 0 , "Failed to resolve DSP dest from '{0}'." , new object[]
            {
                destAddress
            } );
            return null;
        }
    }
}
