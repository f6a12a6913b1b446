/*
 * Extension methods on DspSignalRouter that turn addresses into routable legs and then hand them
 * to the router. The resolvers look each address up in the router's source or dest registry and
 * pair the entry with the index found there. A failed lookup traces an error and returns null, and
 * the public methods turn that null into INVALID_SOURCE or INVALID_DEST without calling the
 * router. Resolved legs go to ListPane, or to ClosePage when only a dest is given.
 */
using PRIRORA.DspIO;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.RoutingEngine;
using System.Diagnostics;

namespace DspIO
{
    internal static class FormLayout
    {
        internal static Result ProcessPlugin(this DspSignalRouter router, Address sourceAddress, RoutableLeg<IDspDest> destLeg)
        {
            RoutableLeg<IDspSource> sourceLeg = ResolveSource(router, sourceAddress);
            // Casting to object forces a plain reference check, so any == operator defined on
            // RoutableLeg is skipped.
            if ((object)sourceLeg == null)
            {
                return Result.INVALID_SOURCE;
            }
            return router.ListPane(sourceLeg, destLeg);
        }

        internal static Result ProcessPlugin(this DspSignalRouter router, RoutableLeg<IDspSource> sourceLeg, Address destAddress)
        {
            RoutableLeg<IDspDest> destLeg = ResolveDest(router, destAddress);
            if ((object)destLeg == null)
            {
                return Result.INVALID_DEST;
            }
            return router.ListPane(sourceLeg, destLeg);
        }

        /// <summary>
        /// The source is resolved first. If both addresses are bad, only the source error is traced
        /// and INVALID_SOURCE is returned, and the dest is never looked up.
        /// </summary>
        internal static Result ProcessPlugin(this DspSignalRouter router, Address sourceAddress, Address destAddress)
        {
            RoutableLeg<IDspSource> sourceLeg = ResolveSource(router, sourceAddress);
            if ((object)sourceLeg == null)
            {
                return Result.INVALID_SOURCE;
            }
            RoutableLeg<IDspDest> destLeg = ResolveDest(router, destAddress);
            if ((object)destLeg == null)
            {
                return Result.INVALID_DEST;
            }
            return router.ListPane(sourceLeg, destLeg);
        }

        /// <summary>
        /// Needs only the dest. Once it resolves, the router's ClosePage decides what happens to
        /// that dest leg.
        /// </summary>
        internal static Result DisconnectNetwork(this DspSignalRouter router, Address destAddress)
            {
            RoutableLeg<IDspDest> destLeg = ResolveDest(router, destAddress);
            if ((object)destLeg == null)
            {
                return Result.INVALID_DEST;
            }
            return router.ClosePage(destLeg);
        }

        private static RoutableLeg<IDspSource> ResolveSource(DspSignalRouter router, Address address)
        {
            int index;
            // GetByAddress reports the entry's position in the registry through index. The leg
            // keeps this position alongside the source.
            IDspSource source = router.Registries.Sources.GetByAddress(address, out index);
            if (source != null)
            {
                return new RoutableLeg<IDspSource>(source, index);
            }

            // The failure is logged here, so callers only map the null to a Result code and do not
            // log it again.
            PRIRORA.DspIO.Tracing.TraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to resolve DSP source from '{0}'.", address);
            return null;
        }

        private static RoutableLeg<IDspDest> ResolveDest(DspSignalRouter router, Address address)
        {
            int index;
            IDspDest dest = router.Registries.Dests.GetByAddress(address, out index);
            if (dest != null)
            {
                return new RoutableLeg<IDspDest>(dest, index);
            }

            PRIRORA.DspIO.Tracing.TraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to resolve DSP dest from '{0}'.", address);
            return null;
        }
    }
}
