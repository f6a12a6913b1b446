/*
 * Static entry point that builds the rehearsal environment once and exposes shared services: a
 * trace source for logging, and routing-engine accessors via Router.ShowMenuItem for the local
 * address, route maker and domain manager. Initialise wraps the host in a client, creates the
 * supporting objects in order and builds one ConnectionFactoryPaneSite per recorder number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.EventArgs;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace RehearseMode
{
	/// <summary>
	/// Sets up this addin for action, that is deciding what recorder positions are
	/// available and what routes there are.
	/// </summary>
	public static class Rehearsal
	{
		internal const int RecorderCount = 8;
		public static readonly SeverityTraceSource Log = new SeverityTraceSource("RehearseMode", true);
		public static string RecordReturnInName = "RecordReturnIn";
		private static bool initialised;
		private static OutlineEventArgsPaneSite client;

		/// <summary>
		/// Initialises the rehearsal environment.
		/// </summary>
		public static void Initialise(ControlPaneSite host)
		{
			// A second call throws, but the flag is set only at the end, so it stays false if
			// construction throws partway.
			if (initialised)
			{
				throw new InvalidOperationException("Rehearsal environment has already been initialised");
			}

			client = new OutlineEventArgsPaneSite(host);
			var driveSite = new DriveSitePaneSite(client.AttachAssistant);
			new EmulatorDesignerPaneSite(driveSite);
			new DirectoryTablePaneSite();
			new GroupTablePaneSite();
			foreach (var recorder in RecorderNumbers)
			{
				new ConnectionFactoryPaneSite(recorder);
			}

			initialised = true;
		}

		/// <summary>
		/// Each access builds a new Address from the current value rather than caching one.
		/// </summary>
		internal static Address LocalAddress { get { return new Address(Router.ShowMenuItem.ChangeProject); } }

		internal static RoutingEngine.AddinTokenPaneSite RouteMaker { get { return Router.ShowMenuItem.SelectComponent; } }

		internal static IManagesDomains Domains
		{
			get
			{
				return Router.ShowMenuItem.SelectAction.Domains;
			}
		}

		internal static IEnumerable<int> RecorderNumbers
		{
			get
			{
				// Yields 1 to RecorderCount inclusive, that is 1 through 8.
				return Enumerable.Range(1, RecorderCount);
			}
		}
	}
}
