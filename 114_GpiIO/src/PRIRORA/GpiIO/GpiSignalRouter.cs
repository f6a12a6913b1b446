using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;

namespace PRIRORA.GpiIO
{
	/// <summary>
	/// Signal router method implementations for GPI signals.
	/// </summary>
	public sealed class GpiSignalRouter
	{
		/// <summary>
		/// Tracing method and class name.
		/// </summary>
		private static readonly SeverityTraceSource TraceSource =
			new SeverityTraceSource(nameof(GpiSignalRouter));

		/// <summary>
		/// Makes a GPI route between two endpoints.
		/// </summary>
		/// <param name="source">Sourcing endpoint.</param>
		/// <param name="dest">Destination endpoint.</param>
		/// <returns>Result code indicating the operation error state.</returns>
		internal Result MakeRoute(Address source, Address dest)
		{
			int sourceLeg;
			var source1 =
				GpiIoRegistry.Instance.Sources.GetByAddress(source, out sourceLeg);

			// Lookups resolve the source first, so a request where both are missing reports only
			// the source.
			if (source1 == null)
			{
				TraceSource.TraceEvent(
					TraceEventType.Error, 0,
					"MakeRoute: Failed to recover GPI source for \"{0}\".", source
				);

				return Result.UnknownSource;
			}

			int destLeg;
			var dest1 =
				GpiIoRegistry.Instance.Dests.GetByAddress(dest, out destLeg);

			if (dest1 == null)
			{
				TraceSource.TraceEvent(
					TraceEventType.Error, 0,
					"MakeRoute: Failed to recover GPI dest for \"{0}\".", dest
				);

				return Result.UnknownDestination;
			}

			// The leg reference pairs the resolved source with its leg so the summer can match it
			// on removal.
			var sourceLegReference =
				new RoutableLeg<IGpiSource>(source1, sourceLeg);

			// A false result from the summer is reported as GeneralError rather than as a
			// lookup failure.
			if (!dest1.SourceSummer.AddSource(sourceLegReference, destLeg))
			{
				TraceSource.TraceEvent(
					TraceEventType.Error, 0,
					"MakeRoute: Failed to feed \"{0}\" with \"{1}\"", dest1, source1
				);

				return Result.GeneralError;
			}

			TraceSource.TraceEvent(
				TraceEventType.Information, 0,
				"MakeRoute: Routed \"{0}\" to \"{1}\"", source1, dest1
			);

			// This success code is returned only after the summer accepted the source.
			return Result.Ok;
		}

		/// <summary>
		/// Breaks a GPI route between two endpoints.
		/// </summary>
		/// <param name="source">Sourcing endpoint.</param>
		/// <param name="dest">Destination endpoint.</param>
		/// <returns>Result code indicating the operation error state.</returns>
		internal Result UnmakeRoute(Address source, Address dest)
		{
			int sourceLeg;
			var source1 =
				GpiIoRegistry.Instance.Sources.GetByAddress(source, out sourceLeg);

			if (source1 == null)
			{
				TraceSource.TraceEvent(
					TraceEventType.Error, 0,
					"UnmakeRoute: Failed to recover GPI source for \"{0}\".", source
				);

				return Result.UnknownSource;
			}

			int destLeg;
			var dest1 =
				GpiIoRegistry.Instance.Dests.GetByAddress(dest, out destLeg);

			if (dest1 == null)
			{
				TraceSource.TraceEvent(
					TraceEventType.Error, 0,
					"UnmakeRoute: Failed to recover GPI dest for \"{0}\".", dest
				);

				return Result.UnknownDestination;
			}

			// Removal builds a fresh leg reference, so the summer has to match routes by source
			// and leg, not by object identity.
			var sourceLegReference =
				new RoutableLeg<IGpiSource>(source1, sourceLeg);

			// Removing a route that was never made fails here and returns GeneralError.
			if (!dest1.SourceSummer.RemoveSource(sourceLegReference, destLeg))
			{
				TraceSource.TraceEvent(
					TraceEventType.Error, 0,
					"UnmakeRoute: Failed to unmake route from \"{0}\" to \"{1}\"", source1, dest1
				);

				return Result.GeneralError;
			}

			TraceSource.TraceEvent(
				TraceEventType.Information, 0,
				"UnmakeRoute: Unmade route from \"{0}\" to \"{1}\"", source1, dest1
			);

			return Result.Ok;
		}
	}
}
