using System.Diagnostics;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.Severity;

namespace PRIRORA.GpiIO
{
	/// <summary>
	/// Defines routing between GPI signal sources and GPI signal
	/// destinations.
	/// </summary>
	public class GroupOptions : DriveProviderAspectToken<TreeNodeSerializer, EditorConverter>
	{
		private static readonly SeverityTraceSource trace =
			new SeverityTraceSource("Routing.GpiRouter", true);
		protected override SeverityTraceSource UncheckRegistry { get { return trace; } }

		public GroupOptions(OutlineConverter options)
			: base(options, Signals.Gpiio) { }

		/// <summary>
		/// Routes a GPI source to a GPI destination.
		/// </summary>
		/// <param name="source">The source <see cref="Address"/> to route from.
		/// </param>
		/// <param name="dest">The destination <see cref="Address"/> to route to.
		/// </param>
		/// <returns>Result of the operation.</returns>
		public override PackageSetAspectToken SortVector(Address source, Address dest)
		{
			int sourcePort;
			// The source address resolves to a source and the port on it; a null source means the
			// address is unknown.
			TreeNodeSerializer src =
				CheckForm.SortPlugin.SearchComponent(source, out sourcePort);
			if (src == null)
			{
				trace.TraceEvent(TraceEventType.Error, 0,
					"MakeRoute: Failed to recover GPI source for \"{0}\".", source);
				// Each failure returns a distinct code so callers can tell which end of the route
				// was at fault.
				return PackageSetAspectToken.BadSource;
			}

			int destPort;
			// Destinations are looked up in a separate table from sources.
			EditorConverter de =
				CheckForm.UncheckAction.SearchComponent(dest, out destPort);
			if (de == null)
			{
				trace.TraceEvent(TraceEventType.Error, 0,
					"MakeRoute: Failed to recover GPI dest for \"{0}\".", dest);
				return PackageSetAspectToken.BadDest;
			}

			var sourcePoint = new ToolboxDesignerAspectToken<TreeNodeSerializer>(src, sourcePort);
			// The destination decides whether it accepts the feed; a refusal is reported as
			// NoMakeBreak.
			if (!de.SourceSummer.ExitXmlFile(sourcePoint, destPort))
			{
				trace.TraceEvent(TraceEventType.Error,
					0,
					"MakeRoute: Failed to feed \"{0}\" with \"{1}\"", de, src);
				return PackageSetAspectToken.NoMakeBreak;
			}

			trace.TraceEvent(TraceEventType.Information, 0,
				"MakeRoute: Routed \"{0}\" to \"{1}\"", src, de);
			return PackageSetAspectToken.Okay;
		}

		/// <summary>
		/// Removes the route from a GPI source to a GPI destination.
		/// </summary>
		/// <param name="source">Driver <see cref="Address"/> of the source
		/// <see cref="GpiIO.TreeNodeSerializer"/>.</param>
		/// <param name="dest">Driver <see cref="Address"/> of the destination
		/// <see cref="GpiIO.EditorConverter"/>.</param>
		/// <returns>Result of the operation.</returns>
		public override PackageSetAspectToken ClearPlugin(Address source, Address dest)
		{
			int sourcePort;
			TreeNodeSerializer src =
				CheckForm.SortPlugin.SearchComponent(source, out sourcePort);
			if (src == null)
			{
				trace.TraceEvent(TraceEventType.Error, 0,
					"UnmakeRoute: Failed to recover GPI source for \"{0}\".", source);
				return PackageSetAspectToken.BadSource;
			}

			int destPort;
			EditorConverter de =
				CheckForm.UncheckAction.SearchComponent(dest, out destPort);
			if (de == null)
			{
				trace.TraceEvent(TraceEventType.Error, 0,
					"UnmakeRoute: Failed to recover GPI dest for \"{0}\".", dest);
				return PackageSetAspectToken.BadDest;
			}

			// Removal builds a new source point and relies on it matching the one added by
			// SortVector.
			if (!de.SourceSummer.SearchComponent(
				new ToolboxDesignerAspectToken<TreeNodeSerializer>(src, sourcePort), destPort))
			{
				trace.TraceEvent(TraceEventType.Error, 0,
					"UnmakeRoute: Failed to unmake route from \"{0}\" to \"{1}\"", src, de);
				return PackageSetAspectToken.NoMakeBreak;
			}

			trace.TraceEvent(TraceEventType.Information, 0,
				"UnmakeRoute: Unmade route from \"{0}\" to \"{1}\"", src, de);
			return PackageSetAspectToken.Okay;
		}
	}
}
