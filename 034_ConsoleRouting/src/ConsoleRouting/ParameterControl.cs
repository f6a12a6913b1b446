namespace ConsoleRouting
{
	/// <summary>
	///   Attaches, refreshes and detaches the hardware controllers that control the
	///   parameters at either end of a route.
	/// </summary>
	internal static class ParameterControl
	{
		#region Attributes

		/// <summary>
		/// Static, so one trace source and one control manager are shared across all routes handled
		/// by this class.
		/// </summary>
		private static readonly PRIRORA.Severity.SeverityTraceSource traceSource =
			new PRIRORA.Severity.SeverityTraceSource ("ConsoleRouting.ParameterControl");
		// Manage API calls to parameter control devices.
		private static readonly PRIRORA.ConsoleIO.Control.ParameterControlManager controlManager =
			new PRIRORA.ConsoleIO.Control.ParameterControlManager ();

		#endregion Attributes

		#region Operations

		/// <summary>
		///	Handles the attachment of hardware controllers that provide control over the parameters
		///   in a route.
		/// </summary>
		public static void AttachControllers (
			PRIRORA.RoutingEngine.Route route
			)
		{
			PRIRORA.UtilsLib.PriroraAssert.Assert ((route != null), "route != null");
			// Controllers at the destination are attached to the source's parameters; a
			// non-success result is only traced, and the second attachment still goes ahead.
			PRIRORA.ConsoleIO.Control.ParameterControlResult controlResult =
				ParameterControl.controlManager.Attach (route.Destination.Address, route.Source);
			if (controlResult != PRIRORA.ConsoleIO.Control.ParameterControlResult.Success)
			{
				((System.Diagnostics.TraceSource) ParameterControl.traceSource).TraceEvent (
					System.Diagnostics.TraceEventType.Information,
					0,
					"Attempt to attach controllers at \"{0}\" to parameters at \"{1}\" returned {2}.",
					route.Destination.Address,
					route.Source.Address,
					controlResult
				);
			}
			// The reverse direction: controllers at the source are attached to the destination's
			// parameters, so both ends of the route are covered.
			controlResult =
				ParameterControl.controlManager.Attach (route.Source.Address, route.Destination);
			if (controlResult != PRIRORA.ConsoleIO.Control.ParameterControlResult.Success)
			{
				((System.Diagnostics.TraceSource) ParameterControl.traceSource).TraceEvent (
					System.Diagnostics.TraceEventType.Information,
					0,
					"Attempt to attach controllers at \"{0}\" to parameters at \"{1}\" returned {2}.",
					route.Source.Address,
					route.Destination.Address,
					controlResult
				);
			}
		}

		/// <summary>
		///	Handles the refreshing of hardware controllers that provide control over the parameters
		///   in a route.
		/// </summary>
		public static void RefreshControllers (
			PRIRORA.RoutingEngine.Route route
			)
		{
			PRIRORA.UtilsLib.PriroraAssert.Assert ((route != null), "route != null");
			// Refresh and Detach use the same two directions as AttachControllers, but their
			// results are not checked or traced.
			ParameterControl.controlManager.Refresh (route.Destination.Address, route.Source);
			ParameterControl.controlManager.Refresh (route.Source.Address, route.Destination);
		}

		/// <summary>
		///	Handles the detachment of hardware controllers that provide control over the parameters
		///   in a route.
		/// </summary>
		public static void DetachControllers (
			PRIRORA.RoutingEngine.Route route
			)
		{
			PRIRORA.UtilsLib.PriroraAssert.Assert ((route != null), "route != null");
			ParameterControl.controlManager.Detach (route.Destination.Address, route.Source);
			ParameterControl.controlManager.Detach (route.Source.Address, route.Destination);
		}

		/// <summary>
		///	Detaches and then re-attaches the hardware controllers that provide control over the
		///   parameters in a route.
		/// </summary>
		public static void ReattachControllers (
			PRIRORA.RoutingEngine.Route route
			)
		{
			PRIRORA.UtilsLib.PriroraAssert.Assert ((route != null), "route != null");
			// Detaching first means a re-attach starts from no attachment for this route in either
			// direction.
			DetachControllers (route);
			AttachControllers (route);
		}

		#endregion Operations
	}
}
