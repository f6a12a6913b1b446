/*
 * Extension methods on DspSignalRouter turn addresses into routable legs through the router's
 * source and destination registries. They then pass the legs to ListConnection, or to JoinMemory
 * when only a destination is given. A source or destination that cannot be resolved yields
 * InvalidSource or InvalidDestination, and an error is written to the trace source.
 */
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;

namespace PRIRORA.DspIO
{
    internal static class DirectoryScope
    {
        #region Helpers

        /// <summary>
        /// Only the source needs resolving here; the destination leg is already known.
        /// </summary>
        internal static Result ProcessIcon(this DspSignalRouter source, Address sourceAddress, RoutableLeg<IDspDest> destination)
        {
            RoutableLeg<IDspSource> head = ResolveSource(source, sourceAddress);

            return head is null ? Result.InvalidSource : source.ListConnection(head, destination);
        }

        internal static Result ProcessIcon(this DspSignalRouter source, RoutableLeg<IDspSource> head, Address destinationAddress)
        {
            RoutableLeg<IDspDest> dest = ResolveDest(source, destinationAddress);

            return dest is null ? Result.InvalidDestination : source.ListConnection(head, dest);
        }

        /// <summary>
        /// The source is resolved first, so when both addresses are bad only InvalidSource is
        /// returned and the destination is never looked up.
        /// </summary>
        internal static Result ProcessIcon(this DspSignalRouter source, Address sourceAddress, Address destinationAddress)
        {
            RoutableLeg<IDspSource> head = ResolveSource(source, sourceAddress);

            if (head is null)
                return Result.InvalidSource;

            RoutableLeg<IDspDest> dest = ResolveDest(source, destinationAddress);

            return dest is null ? Result.InvalidDestination : source.ListConnection(head, dest);
        }

        /// <summary>
        /// Resolves the destination alone and passes it to JoinMemory, without any source.
        /// </summary>
        internal static Result JoinDirectory(this DspSignalRouter source, Address destinationAddress)
        {
            RoutableLeg<IDspDest> dest = ResolveDest(source, destinationAddress);

            return dest is null ? Result.InvalidDestination : source.JoinMemory(dest);
        }

        /// <summary>
        /// Turns the address into a source leg using the leg the registry reports; a failed lookup
        /// is traced and gives null, which the callers map to InvalidSource.
        /// </summary>
        private static RoutableLeg<IDspSource> ResolveSource(DspSignalRouter source, Address sourceAddress)
        {
            var registry = source.Registries.Sources;

            int leg;

            IDspSource src = registry.GetByAddress(sourceAddress, out leg);

            if (src != null)
                return new RoutableLeg<IDspSource>(src, leg);

            Tracing.TraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to resolve DSP source from '{0}'.", sourceAddress);

            return null;
        }

        /// <summary>
        /// Same as ResolveSource but against the destination registry; callers map its null to
        /// InvalidDestination.
        /// </summary>
        private static RoutableLeg<IDspDest> ResolveDest(DspSignalRouter source, Address destinationAddress)
        {
            var registry = source.Registries.Dests;

            int leg;

            IDspDest dest = registry.GetByAddress(destinationAddress, out leg);

            if (dest != null)
                return new RoutableLeg<IDspDest>(dest, leg);

            Tracing.TraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to resolve DSP dest from '{0}'.", destinationAddress);

            return null;
        }
        #endregion
    }
}
