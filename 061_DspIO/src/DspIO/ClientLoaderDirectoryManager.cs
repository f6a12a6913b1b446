/*
 * Connects DSP sources to dests when either end is given as an I/O Net address, as extension
 * methods on DspSignalRouter. Each address is looked up in the router's source or dest registry
 * and wrapped as a RoutableLeg before the router's DeployMenu or PublishPartition is called. The
 * private ResolveSource and ResolveDest helpers trace an error and return null when nothing is
 * registered. The public overloads turn that null into Result.InvalidSource or Result.InvalidDest
 * without calling the router.
 */
#region Using Directives

using DspIO;
using PRIRORA.DspIO;
using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.IO;
    using System.Diagnostics;

    #endregion

    namespace DspIO
{
    /// <summary>
    /// Convenience extensions for routing DSP sources to dests identified by
    /// I/O Net addresses.
    /// </summary>
    internal static class ClientLoaderDirectoryManager
    {
        /// <summary>
        /// The three overloads differ only in which ends arrive as addresses; an end passed as an
        /// already built leg is forwarded unchanged.
        /// </summary>
        internal static Result AttachComponent(
            this DspSignalRouter router,
            Address sourceAddress,
            RoutableLeg<PRIRORA.DspIO.IDspDest> dest)
        {
            RoutableLeg<PRIRORA.DspIO.IDspSource> audioSource =
                router.ResolveSource(sourceAddress);
            if (audioSource == null)
            {
                // Returning here keeps a null leg away from the router; the failure has already
                // been traced by ResolveSource.
                return Result.InvalidSource;
            }
            return router.DeployMenu(audioSource, dest);
        }

        internal static Result AttachComponent(
            this DspSignalRouter router,
            RoutableLeg<PRIRORA.DspIO.IDspSource> audioSource,
            Address destAddress)
        {
            RoutableLeg<PRIRORA.DspIO.IDspDest> dest = router.ResolveDest(destAddress);
            if (dest == null)
            {
                return Result.InvalidDest;
            }
            return router.DeployMenu(audioSource, dest);
        }

        /// <summary>
        /// The source is resolved first, so when both addresses are unknown only InvalidSource is
        /// returned and only the source failure is traced.
        /// </summary>
        internal static Result AttachComponent(
            this DspSignalRouter router,
            Address sourceAddress,
            Address destAddress)
        {
            RoutableLeg<PRIRORA.DspIO.IDspSource> audioSource =
                router.ResolveSource(sourceAddress);
            if (audioSource == null)
            {
                return Result.InvalidSource;
            }
            RoutableLeg<PRIRORA.DspIO.IDspDest> dest = router.ResolveDest(destAddress);
            if (dest == null)
            {
                return Result.InvalidDest;
            }
            return router.DeployMenu(audioSource, dest);
        }

        /// <summary>
        /// Only a dest is resolved here, and the router's PublishPartition receives it alone.
        /// </summary>
        internal static Result ReplaceDomain(
            this DspSignalRouter router,
            Address destAddress)
        {
            RoutableLeg<PRIRORA.DspIO.IDspDest> dest = router.ResolveDest(destAddress);
            if (dest == null)
            {
                return Result.InvalidDest;
            }
            return router.PublishPartition(dest);
        }

        /// <summary>
        /// Resolves the DSP source registered at the given address; traces an error
        /// and returns null when there is none.
        /// </summary>
        private static RoutableLeg<PRIRORA.DspIO.IDspSource> ResolveSource(
            this DspSignalRouter router,
            Address address)
        {
            int leg;
            // The registry reports the leg through the out parameter, and that leg is kept in the
            // returned RoutableLeg.
            PRIRORA.DspIO.IDspSource source = router.Registries.Sources.GetByAddress(address, out leg);
            if (source != null)
            {
                return new RoutableLeg<PRIRORA.DspIO.IDspSource>(source, leg);
            }
            // Errors go to the shared Tracing.TraceSource with event id 0, and the address is
            // formatted into the message.
            Tracing.TraceSource.TraceEvent(
                TraceEventType.Error,
                0,
                "Failed to resolve DSP source from '{0}'.",
                address);
            return null;
        }

        /// <summary>
        /// Resolves the DSP dest registered at the given address; traces an error
        /// and returns null when there is none.
        /// </summary>
        private static RoutableLeg<PRIRORA.DspIO.IDspDest> ResolveDest(
            this DspSignalRouter router,
            Address address)
        {
            int leg;
            // Same lookup as ResolveSource, but against the dest registry.
            PRIRORA.DspIO.IDspDest dest = router.Registries.Dests.GetByAddress(address, out leg);
            if (dest != null)
            {
                return new RoutableLeg<PRIRORA.DspIO.IDspDest>(dest, leg);
            }
            Tracing.TraceSource.TraceEvent(
                TraceEventType.Error,
                0,
                "Failed to resolve DSP dest from '{0}'.",
                address);
            return null;
        }
    }
}
