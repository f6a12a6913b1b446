/*
 * Adds extension methods to DspSignalRouter that accept I/O Net addresses in place of
 * already-resolved routable legs. Each address is looked up in the router's source or destination
 * registry. A hit becomes a leg carrying the index the registry reported; a miss is traced as an
 * error and turned into InvalidSource or InvalidDest. Only when every address resolves is the call
 * passed on to the router's CloseBookmark or OrderTreeNode, whose result is returned unchanged.
 */
using System.Diagnostics;
using PRIRORA.DspIO;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;

namespace DspIO
{
    internal static class ConnectionSetEditorSerializer
    {
        /// <summary>
        /// Resolves only the source address, because the destination is already a leg.
        /// </summary>
        internal static Result ChangeProcess(this DspSignalRouter router,
                                               Address sourceAddress,
                                               RoutableLeg<IDspDest> dest)
        {
            var src = PublishSelection(router,
                                       sourceAddress);

            if (src is null)
            {
                return Result.InvalidSource;
            }

            return router.CloseBookmark(src,
                                        dest);
        }

        /// <summary>
        /// Resolves only the destination address, because the source is already a leg.
        /// </summary>
        internal static Result ChangeProcess(this DspSignalRouter router,
                                             RoutableLeg<IDspSource> source,
                                             Address destAddress)
        {
            var dest = UncheckStream(router,
                                     destAddress);

            if (dest is null)
            {
                return Result.InvalidDest;
            }

            return router.CloseBookmark(source,
                                        dest);
        }

        internal static Result ChangeProcess(this DspSignalRouter router,
                                             Address sourceAddress,
                                             Address destAddress)
        {
            // The source resolves first, so when both addresses are bad the result is
            // InvalidSource and the destination is never looked up.
            var src = PublishSelection(router,
                                       sourceAddress);

            if (src is null)
            {
                return Result.InvalidSource;
            }

            var dest = UncheckStream(router,
                                     destAddress);

            if (dest is null)
            {
                return Result.InvalidDest;
            }

            return router.CloseBookmark(src,
                                        dest);
        }

        /// <summary>
        /// Resolves a destination address and hands the resulting leg to the router's
        /// OrderTreeNode.
        /// </summary>
        internal static Result ReplaceBuilder(this DspSignalRouter router,
                                            Address destAddress)
        {
            var dest = UncheckStream(router, destAddress);

            if (dest is null)
            {
                return Result.InvalidDest;
            }

            return router.OrderTreeNode(dest);
        }

        private static RoutableLeg<IDspSource> PublishSelection(DspSignalRouter router, Address address)
        {
            // The out index is stored in the leg, so the leg points at the exact position the
            // registry matched.
            var source = router.Registries.Sources.GetByAddress(address, out int index);

            if (source != null)
            {
                return new RoutableLeg<IDspSource>(source, index);
            }

            // Traced at error level with event id 0. The null return lets callers map the miss to
            // a Result value.
            Tracing.TraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to resolve DSP source from '{0}'.", address);

            return null;
        }

        private static RoutableLeg<IDspDest> UncheckStream(DspSignalRouter router, Address address)
        {
            var dest = router.Registries.Dests.GetByAddress(address, out int index);

            if (dest != null)
            {
                return new RoutableLeg<IDspDest>(dest, index);
            }

            Tracing.TraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to resolve DSP dest from '{0}'.",
                address);

            return null;
        }
    }
}
