using PRIRORA.DspIO;
using PRIRORA.DspIO.Routing;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using System.Linq;
using PRIRORA.DspIO.Diagnostics;

namespace PRIRORA.DspIO.Diagnostics
{
    /// <summary>
    /// This provides the extension methods which manage the signal routes (path) between the source and 
    /// destination devices
    /// </summary>
    internal static class ReferenceTable
    {
        /// <summary>
        /// Sets up a route path between the given source and destination type that were specified by bank and
        /// instance numbers.
        /// </summary>
        /// <param name="signalRouter"></param>
        /// <param name="address"></param>
        /// <param name="address2"></param>
        /// <returns></returns>
        internal static Result SplitReference(this DspSignalRouter signalRouter, SolraLor.Address address, SolraLor.Address address2)
        {
            // The source is resolved before the destination, so when both addresses fail only the
            // source failure is returned and only the source is logged.
            var source = IncreaseProcess(signalRouter, address);
            if (source == null)
                return Result.FailedToResolveSource;

            var dest = SearchDevice(signalRouter, address2);
            if (dest == null)
                return Result.FailedToResolveDestination;

            // Both legs carry the offset reported by the registry lookup, so the route targets
            // that position within each device rather than the device as a whole.
            return signalRouter.ViewConnection(source, dest);
        }

        /// <summary>
        /// Sets up a route path between the given source and destination type that were specified by bank and
        /// instance numbers.
        /// </summary>
        /// <param name="signalRouter"></param>
        /// <param name="address"></param>
        /// <param name="destLeg"></param>
        /// <returns></returns>
        internal static Result SplitReference(this DspSignalRouter signalRouter, SolraLor.Address address, RoutableLeg<IDspDest> destLeg)
        {
            var source = IncreaseProcess(signalRouter, address);
            if (source == null)
                return Result.FailedToResolveSource;

            // The destination leg is passed through unchecked; only the address side is resolved
            // here.
            return signalRouter.ViewConnection(source, destLeg);
        }

        /// <summary>
        /// Sets up a route path between the given source and destination type that were specified by bank and
        /// instance numbers.
        /// </summary>
        /// <param name="signalRouter"></param>
        /// <param name="sourceLeg"></param>
        /// <param name="address2"></param>
        /// <returns></returns>
        internal static Result SplitReference(this DspSignalRouter signalRouter, RoutableLeg<IDspSource> sourceLeg, SolraLor.Address address2)
        {
            var dest = SearchDevice(signalRouter, address2);
            if (dest == null)
                return Result.FailedToResolveDestination;

            // The source leg is passed through unchecked; only the address side is resolved here.
            return signalRouter.ViewConnection(sourceLeg, dest);
        }

        /// <summary>
        /// Clears all connected device along with the given destination type that were specified by bank and
        /// instance numbers.
        /// </summary>
        /// <param name="signalRouter"></param>
        /// <param name="address"></param>
        /// <returns></returns>
        internal static Result ClearCommand(this DspSignalRouter signalRouter, SolraLor.Address address)
        {
            // A destination that cannot be resolved leaves every route untouched and returns a
            // failure rather than clearing anything.
            var dest = SearchDevice(signalRouter, address);

            if (dest == null)
                return Result.FailedToResolveDestination;

            return signalRouter.BuildImage(dest);
        }

        /// <summary>
        /// Returns null when no source matches the address, after logging the address as an error;
        /// callers map null to FailedToResolveSource.
        /// </summary>
        private static RoutableLeg<IDspSource> IncreaseProcess(DspSignalRouter signalRouter, SolraLor.Address address)
        {
            int footerset;
            // The out value is the offset within the matched source and is kept with it in the
            // returned leg.
            var source = signalRouter.Registries.Sources.GetByAddress(address, out footerset);
            if (source != null)
                return new RoutableLeg<IDspSource>(source, footerset);

            Tracing.TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to resolve DSP source from '{0}'.", address);
            return null;
        }

        /// <summary>
        /// Returns null when no destination matches the address, after logging the address as an
        /// error; callers map null to FailedToResolveDestination.
        /// </summary>
        private static RoutableLeg<IDspDest> SearchDevice(DspSignalRouter signalRouter, SolraLor.Address address)
        {
            int footerset;
            var dest = signalRouter.Registries.Dests.GetByAddress(address, out footerset);
            if (dest != null)
                return new RoutableLeg<IDspDest>(dest, footerset);

            Tracing.TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to resolve DSP dest from '{0}'.", address);
            return null;
        }
    }
}
