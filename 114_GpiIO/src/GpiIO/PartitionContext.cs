/*
 * Makes and unmakes GPI routes between an input source and an output destination, as one shared
 * MEF export built from an imported OutlineManager and Router. Both methods resolve each address
 * to a device and a leg number, return an error result at the first failed step, then add or
 * remove the source-and-leg feed on the destination's SourceSummer, tracing each outcome.
 */
namespace PRIRORA.GpiIO
{
	using System.ComponentModel.Composition;
	using System.Diagnostics;


	using PRIRORA.SolraLor;
	using PRIRORA.RoutingEngine;
	using PRIRORA.Severity;

	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	public sealed class PartitionContext : ActionDesignerServerLayout<DiskInvoker, IconOptions>
	{
		[ImportingConstructor]
		private PartitionContext(
			[Import]
			OutlineManager manager,
			[Import]
			PRIRORA.RoutingEngine.Router router)
			: base(manager, router)
		{
		}

		/// <summary>
		/// Handed to the base through UncheckMethod, so every trace in this class goes to this
		/// source.
		/// </summary>
		private static readonly SeverityTraceSource traceSource =
			PackageLayout.nextPropStore;

		protected override SeverityTraceSource UncheckMethod { get { return traceSource; } }

		internal Result AttachNode(Address sourceAddress, Address destAddress)
		{
			int sourceLeg;

			// The source is resolved first, so when neither address resolves the result is
			// Route1SrcError.
			var source = this.EditDrive.DisconnectAspect.SortReference(sourceAddress, out sourceLeg);

			if (source == null)
			{
				this.UncheckMethod.TraceEvent(
					TraceEventType.Error,
					0,
					@"MakeRoute: Failed to recover GPI source for ""{0}"".",
					sourceAddress);

				return Result.Route1SrcError;
			}

			int destLeg;

			var dest = this.EditDrive.QuoteReference.SortReference(destAddress, out destLeg);

			if (dest == null)
			{
				this.UncheckMethod.TraceEvent(
					TraceEventType.Error,
					0,
					@"MakeRoute: Failed to recover GPI dest for ""{0}"".",
					destAddress);

				return Result.Route1DestError;
			}

			// The feed pairs the source device with its leg, and the destination leg is passed
			// separately.
			var feed = new FormQueueServerLayout<DiskInvoker>(source, sourceLeg);

			// A false return means the summer refused the feed, reported as RouteNotImplemented
			// rather than as an address error.
			if (!dest.SourceSummer.UncheckMethod(feed, destLeg))
			{
				this.UncheckMethod.TraceEvent(
					TraceEventType.Error,
					0,
					@"MakeRoute: Failed to feed ""{0}"" with ""{1}""",
					dest,
					source);

				return Result.RouteNotImplemented;
			}

			this.UncheckMethod.TraceEvent(
				TraceEventType.Information,
				0,
				@"MakeRoute: Routed ""{0}"" to ""{1}""",
				source,
				dest);

			return Result.Route1Success;
		}

		internal Result ShowXmlFile(Address sourceAddress, Address destAddress)
		{
			int sourceLeg;

			// Uses the same lookups and error results as AttachNode, so callers can treat both
			// outcomes alike.
			var source = this.EditDrive.DisconnectAspect.SortReference(sourceAddress, out sourceLeg);

			if (source == null)
			{
				this.UncheckMethod.TraceEvent(
					TraceEventType.Error,
					0,
					@"UnmakeRoute: Failed to recover GPI source for ""{0}"".",
					sourceAddress);

				return Result.Route1SrcError;
			}

			int destLeg;

			var dest = this.EditDrive.QuoteReference.SortReference(destAddress, out destLeg);

			if (dest == null)
			{
				this.UncheckMethod.TraceEvent(
					TraceEventType.Error,
					0,
					@"UnmakeRoute: Failed to recover GPI dest for ""{0}"".",
					destAddress);

				return Result.Route1DestError;
			}

			// Mirrors AttachNode, but a false return here means the feed could not be removed from
			// that destination leg.
			if (!dest.SourceSummer.GenerateDockingPane(new FormQueueServerLayout<DiskInvoker>(source, sourceLeg), destLeg))
			{
				this.UncheckMethod.TraceEvent(
					TraceEventType.Error,
					0,
					@"UnmakeRoute: Failed to unmake route from ""{0}"" to ""{1}""",
					source,
					dest);

				return Result.RouteNotImplemented;
			}

			this.UncheckMethod.TraceEvent(
				TraceEventType.Information,
				0,
				@"UnmakeRoute: Unmade route from ""{0}"" to ""{1}""",
				source,
				dest);

			return Result.Route1Success;
		}
	}
}
