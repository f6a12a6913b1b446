using System.Linq;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.SolraLor; using PRIRORA.UtilsLib;

namespace PRIRORA.DspIO
{
    /// <summary>
    /// Extension Methods for facilitating registration of DSP I/O elements in the I/O Net.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification="Extension method")]
    internal static class DomainDatabaseEditor
    {
        /// <summary>
        /// Registers a route from the source at the specified address to the specified destination.
        /// </summary>
        /// 
        /// <param name="router">DSP signal router.</param>
        /// <param name="sourceAddress">Source domain.</param>
        /// <param name="dest">DSP destination.</param>
        /// 
        /// <returns><see cref="RELINK.SUCCESS"/> if successful.</returns>
        internal static Result RegisterTreeNode(this DspSignalRouter router, Address sourceAddress, RoutableLeg<IDspDest> dest)
        {
            var source = ResolveSource(router, sourceAddress);
            return source == null ? RELINK.UNRESOLVED_SOURCE_DOMAIN :
                                    router.TestEmulator(source, dest);
        }


        /// <summary>
        /// Registers a route from the specified source to the destination at the specified address.
        /// </summary>
        /// 
        /// <param name="router">DSP signal router.</param>
        /// <param name="source">DSP source.</param>
        /// <param name="destAddress">Destination domain.</param>
        /// 
        /// <returns><see cref="RELINK.SUCCESS"/> if successful.</returns>
        internal static Result RegisterTreeNode(this DspSignalRouter router, RoutableLeg<IDspSource> source, Address destAddress)
        {
            var dest = ResolveDest(router, destAddress);
            return dest == null ? RELINK.UNRESOLVED_DEST_DOMAIN :
                                  router.TestEmulator(source, dest);
        }


        /// <summary>
        /// Registers a route between the pair at the specified addresses.
        /// </summary>
        internal static Result RegisterTreeNode(this DspSignalRouter router, Address sourceAddress, Address destAddress)
        {
            // The source is checked before the destination, so when both fail only
            // UNRESOLVED_SOURCE_DOMAIN is returned and only the source error is traced.
            var source = ResolveSource(router, sourceAddress);
            if (source == null)
            {
                return RELINK.UNRESOLVED_SOURCE_DOMAIN;
            }

            var dest = ResolveDest(router, destAddress);
            return dest == null ? RELINK.UNRESOLVED_DEST_DOMAIN :
                                  router.TestEmulator(source, dest);
        }



        /// <summary>
        /// Unregisters the destination at the specified address.
        /// </summary>
        internal static Result ExtractControl(this DspSignalRouter router, Address destAddress)
        {
            var dest = ResolveDest(router, destAddress);
            return dest == null ? RELINK.UNRESOLVED_DEST_DOMAIN :
                                  router.PublishEditor(dest);
        }


        /// <summary>
        /// Returns null and traces an error when nothing is registered at the address; callers map
        /// null to an UNRESOLVED result code.
        /// </summary>
        private static RoutableLeg<IDspSource> ResolveSource(DspSignalRouter router, Address address)
        {
            int leg;
            // The leg comes from the address lookup, so one source registered over several legs
            // resolves to the leg the address names.
            IDspSource source = router.Registries.Sources.GetByAddress(address, out leg);
            if (source != null)
            {
                return new RoutableLeg<IDspSource>(source, leg);
            }

            Tracing.TraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to resolve DSP source from '{0}'.", address);
            return null;
        }


        private static RoutableLeg<IDspDest> ResolveDest(DspSignalRouter router, Address address)
        {
            int leg;
            IDspDest dest = router.Registries.Dests.GetByAddress(address, out leg);
            if (dest != null)
            {
                return new RoutableLeg<IDspDest>(dest, leg);
            }

            Tracing.TraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to resolve DSP dest from '{0}'.", address);
            return null;
        }
    }
}
