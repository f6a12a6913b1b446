/*
 * Extension methods on DspSignalRouter turn source and dest addresses into routable legs, then
 * hand them to the router's CopyConnection, or to CloneOutline for a dest only. Each address is
 * looked up in the router's source or dest registry. If a lookup fails, an error event is traced
 * and a result code is returned without calling the router. When both addresses are given, the
 * source is resolved first.
 */
using System.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.DspIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.RoutingEngine.Diagnostics;
using PRIRORA.UtilsLib;

namespace DspIO
{
    internal static class ActivatorAttributeMethodTree
    {
        /// <summary>
        /// Only the source is resolved here; the caller's dest leg is passed to CopyConnection
        /// unchanged.
        /// </summary>
        internal static Result PublishLine(this DspSignalRouter router, Address sourceAddress, RoutableLeg<IDspDest> destLeg)
        {
            RoutableLeg<IDspSource> sourceLeg = ResolveSource(router, sourceAddress);
            if (sourceLeg == null)
            {
                return Result.SOURCE_ADDRESS_UNRESOLVABLE;
            }
            return router.CopyConnection(sourceLeg, destLeg);
        }
        /// <summary>
        /// Mirror of the overload above: the caller's source leg is used as given, and only the
        /// dest address is resolved.
        /// </summary>
        internal static Result PublishLine(this DspSignalRouter router, RoutableLeg<IDspSource> sourceLeg, Address destAddress)
        {
            RoutableLeg<IDspDest> destLeg = ResolveDest(router, destAddress);
            if (destLeg == null)
            {
                return Result.DEST_ADDRESS_UNRESOLVABLE;
            }
            return router.CopyConnection(sourceLeg, destLeg);
        }
        /// <summary>
        /// If the source fails, the method returns at once, so a bad dest address in the same call
        /// is neither traced nor reported.
        /// </summary>
        internal static Result PublishLine(this DspSignalRouter router, Address sourceAddress, Address destAddress)
        {
            RoutableLeg<IDspSource> sourceLeg = ResolveSource(router, sourceAddress);
            if (sourceLeg == null)
            {
                return Result.SOURCE_ADDRESS_UNRESOLVABLE;
            }
            RoutableLeg<IDspDest> destLeg = ResolveDest(router, destAddress);
            if (destLeg == null)
            {
                return Result.DEST_ADDRESS_UNRESOLVABLE;
            }
            return router.CopyConnection(sourceLeg, destLeg);
        }
        /// <summary>
        /// A dest address that does not resolve yields DEST_ADDRESS_UNRESOLVABLE; otherwise its leg
        /// alone goes to CloneOutline.
        /// </summary>
        internal static Result RebuildServer(this DspSignalRouter router, Address destAddress)
        {
            RoutableLeg<IDspDest> destLeg = ResolveDest(router, destAddress);
            if (destLeg == null)
            {
                return Result.DEST_ADDRESS_UNRESOLVABLE;
            }
            return router.CloneOutline(destLeg);
        }
        /// <summary>
        /// On success the registry's out id becomes the leg's id. On failure it traces an Error
        /// event and returns null rather than throwing, so every caller must check for null.
        /// </summary>
        private static RoutableLeg<IDspSource> ResolveSource(DspSignalRouter router, Address address)
        {
            int id;
            IDspSource source = router.Registries.Sources.GetByAddress(address, out id);
            if (source != null)
                return new RoutableLeg<IDspSource>(source, id);
            Tracing.TraceSource.TraceEvent(TraceEventType.Error, 0,
                "Failed to resolve DSP source from '{0}'.", address);
            return null;
        }
        /// <summary>
        /// Same contract as ResolveSource, but it uses the Dests registry and its own trace
        /// message.
        /// </summary>
        private static RoutableLeg<IDspDest> ResolveDest(DspSignalRouter router, Address address)
        {
            int id;
            IDspDest dest = router.Registries.Dests.GetByAddress(address, out id);
            if (dest != null)
                return new RoutableLeg<IDspDest>(dest, id);
            Tracing.TraceSource.TraceEvent(TraceEventType.Error, 0,
                "Failed to resolve DSP dest from '{0}'.", address);
            return null;
        }
    }
}
