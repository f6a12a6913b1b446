/*
 * Links parameter controllers between the two ends of a route through the parameter control
 * manager. Each operation is applied in both directions: controllers at the destination address
 * with the source, and controllers at the source address with the destination. The routing client
 * calls this when routes are made, adjusted or unmade, and when domain parameters change.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;

using PRIRORA.ConsoleIO.Control;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;

namespace ConsoleRouting
{
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class ParameterControlLinker
	{
		[ImportingConstructor]
		private ParameterControlLinker(ParameterControlManager controlManager)
		{
			this.controlManager = controlManager;
		}

		/// <summary>
		/// A result other than Success is only traced at Information level and is not raised. The
		/// second direction is attempted even if the first one fails.
		/// </summary>
		public void Attach(Route route)
		{
			ParameterControlResult result = this.controlManager.Attach(route.Destination.Address, route.Source);
			if (result != ParameterControlResult.Success)
			{
				ParameterControlLinker.Trace.TraceEvent(TraceEventType.Information, 0, "Attempt to attach controllers at \"{0}\" to parameters at \"{1}\" returned {2}.", new object[]
				{
					route.Destination.Address,
					route.Source.Address,
					result
				});
			}
			result = this.controlManager.Attach(route.Source.Address, route.Destination);
			if (result != ParameterControlResult.Success)
			{
				ParameterControlLinker.Trace.TraceEvent(TraceEventType.Information, 0, "Attempt to attach controllers at \"{0}\" to parameters at \"{1}\" returned {2}.", new object[]
				{
					route.Source.Address,
					route.Destination.Address,
					result
				});
			}
		}

		public void Refresh(Route route)
		{
			this.controlManager.Refresh(route.Destination.Address, route.Source);
			this.controlManager.Refresh(route.Source.Address, route.Destination);
		}

		public void Detach(Route route)
		{
			this.controlManager.Detach(route.Destination.Address, route.Source);
			this.controlManager.Detach(route.Source.Address, route.Destination);
		}

		/// <summary>
		/// Detaching first clears the existing links so that Attach can rebuild them from the
		/// current parameters.
		/// </summary>
		public void Reattach(Route route)
		{
			this.Detach(route);
			this.Attach(route);
		}
		private static readonly SeverityTraceSource Trace = new SeverityTraceSource("ConsoleRouting.ParameterControl");

		private readonly ParameterControlManager controlManager;
	}
}
