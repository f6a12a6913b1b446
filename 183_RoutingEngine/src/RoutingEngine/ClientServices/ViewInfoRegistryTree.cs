/*
 * Runs a routing session that makes and unmakes routes between given addresses and the addresses
 * of the session's domains, through a short-lived AssistantLayoutRegistryTree emulator. Each
 * operation validates and snapshots the domain addresses and the runtime plugin under syncRoot,
 * then does the routing work after the lock is released. The exception is
 * OrderClientAndTestStream, which also runs its remote query inside the lock. Failures are traced
 * and sent to the runtime grouped by result value. Dispose clears the runtime, after which every
 * operation returns early.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.UtilsLib;
using RoutingResult = PRIRORA.RoutingEngine.Result;


namespace RoutingEngine.ClientServices
{
	public sealed class ViewInfoRegistryTree : FunctionScopeRegistryTree
	{
		private const string MakeRoutesFailure = "Failed to make route(s)";
		private const string UnmakeRoutesFailure = "Failed to unmake route(s)";

		/// <summary>
		/// Guards the runtime field and the snapshot of SubjectDomainMap, and Dispose takes it to
		/// clear runtime.
		/// </summary>
		private readonly object syncRoot = new object();

		/// <summary>
		/// Not readonly because Dispose sets it to null; a null runtime makes both validators
		/// return false.
		/// </summary>
		private DirectoryEventArgsRegistryTree runtime;


		internal ViewInfoRegistryTree( DirectoryEventArgsRegistryTree runtime, ConnectionSiteRegistryTree mapper )
			: base( runtime, mapper )
		{
			this.runtime = runtime;
		}


		/// <summary>
		/// Returns true only when every routing result is MadeRoute, and false on any validation
		/// failure. An empty result array also counts as success, because All is true on an empty
		/// sequence.
		/// </summary>
		public bool ToggleEmulatorAndTestStream(Address[] addresses, ToolbarRegistryTree behaviour = null)
		{
            // A null behaviour is logged as "none". The Stop event in finally pairs with this
            // Start event even on an early return or an exception.
            OpenConditionAndTestStream.TraceEvent(TraceEventType.Start, 0, "RoutingSession.MakeRoutes(behaviour: {0})", behaviour as object ?? "none");

            try
			{
				Address[] marshalAddresses;
				TeltanexFactoryRegistryTree plugin;

				lock (syncRoot)
				{
					if (!ValidateSession(MakeRoutesFailure)) return false;
					if (!ValidateAddresses(addresses, MakeRoutesFailure)) return false;

					Domain[] marshalDomains = SubjectDomainMap.DisconnectDialog;
					marshalAddresses = marshalDomains.Select(domain => domain.Address).ToArray();
					plugin = runtime.ExtractPlugin;
				}

				// The emulator is created and used outside the lock, with the addresses and plugin
				// captured inside it.
				using (var emulator = new AssistantLayoutRegistryTree(addresses, plugin, OpenConditionAndTestStream))
				{
					RoutingResult[] routingResults = emulator.ToggleEmulatorAndTestStream(marshalAddresses, behaviour);
					ReportFailures(MakeRoutesFailure, routingResults);
					// Example: results [MadeRoute, X, MadeRoute] give false, and ReportFailures
					// above has already reported the failure.
					return routingResults.All(result => result == RoutingResult.MadeRoute);
				}
			}
			finally
			{
				OpenConditionAndTestStream.TraceEvent(TraceEventType.Stop, 0, "RoutingSession.MakeRoutes(behaviour: {0})", behaviour as object ?? "none");
			}
		}
		/// <summary>
		/// Unmakes routes for the given addresses without a list of domain addresses. Failures are
		/// only reported, and nothing is returned.
		/// </summary>
		public void ClearEmulatorAndTestStream(Address[] addresses)
		{
			TeltanexFactoryRegistryTree plugin;

			lock (syncRoot)
			{
				if (!ValidateSession(UnmakeRoutesFailure)) return;
				if (!ValidateAddresses(addresses, UnmakeRoutesFailure)) return;

				plugin = runtime.ExtractPlugin;
			}

			using (var emulator = new AssistantLayoutRegistryTree(addresses, plugin, OpenConditionAndTestStream))
			{
				// ToArray materializes the outcomes before the using block disposes the emulator.
				RoutingResult[][] outcomes = emulator.ExtractEmulatorAndTestStream().ToArray();
				ReportFailures(UnmakeRoutesFailure, outcomes.SelectMany(results => results));
			}
		}
		/// <summary>
		/// Like ClearEmulatorAndTestStream, but restricted to the session's domain addresses, and
		/// it reuses the unmake failure text.
		/// </summary>
		public void GenerateContextAndTestStream(Address[] addresses)
		{
			Address[] marshalAddresses;
			TeltanexFactoryRegistryTree plugin;

			lock (syncRoot)
			{
				if (!ValidateSession(UnmakeRoutesFailure)) return;
				if (!ValidateAddresses(addresses, UnmakeRoutesFailure)) return;

				Domain[] marshalDomains = SubjectDomainMap.DisconnectDialog;
				marshalAddresses = marshalDomains.Select(domain => domain.Address).ToArray();
				plugin = runtime.ExtractPlugin;
			}

			using (var emulator = new AssistantLayoutRegistryTree(addresses, plugin, OpenConditionAndTestStream))
			{
				RoutingResult[][] outcomes = emulator.ClearEmulatorAndTestStream(marshalAddresses).ToArray();
				ReportFailures(UnmakeRoutesFailure, outcomes.SelectMany(results => results));
			}
		}


		/// <summary>
		/// Queries remote routing state for the local domains, keeps only the results whose subject
		/// is routed, and unmakes those routes toward the local domain addresses.
		/// </summary>
		public void OrderClientAndTestStream()
		{
			Address[] marshalAddresses;
			TeltanexFactoryRegistryTree plugin;
			RoutingQueryResult[] remoteResults;

			lock (syncRoot)
			{
				if (!ValidateSession(UnmakeRoutesFailure)) return;

				plugin = runtime.ExtractPlugin;
				Domain[] localDomains = SubjectDomainMap.DisconnectDialog;

				using (var bridge = DomainInvokerRegistryTree.CloneToolbarAndTestStream(localDomains, plugin))
				using (var transceiver = new StreamSettingsRegistryTree(bridge))
				{
					remoteResults = transceiver.DeleteToolboxAndTestStream().ToArray();
				}

				remoteResults = ProcessEventArgsStubLoader.InsertPane(remoteResults, result => result.SafeEnumerableOfNested).Where(result => result.SubjectIsRouted).ToArray();
				// With no routed subjects there is nothing to unmake, so no emulator is created.
				if (remoteResults.Length == 0) return;

				marshalAddresses = localDomains.Select(domain => domain.Address).ToArray();
			}

			using (var emulator = new AssistantLayoutRegistryTree(remoteResults.GetAddresses(), plugin, OpenConditionAndTestStream))
			{
				RoutingResult[][] outcomes = emulator.ClearEmulatorAndTestStream(marshalAddresses).ToArray();
				ReportFailures(UnmakeRoutesFailure, outcomes.SelectMany(results => results));
			}
		}


		/// <summary>
		/// A null runtime, as after Dispose, fails silently. A missing SubjectDomainMap is traced
		/// and also reported to the runtime with the code used by every error in this class.
		/// </summary>
		private bool ValidateSession(string operation)
		{
			if (runtime == null) return false;

			if (SubjectDomainMap == null)
			{
				string errorMessage = $"{operation}: session is not currently configured for routing";
				OpenConditionAndTestStream.TraceEvent(TraceEventType.Error, 0, errorMessage);
				runtime.UpdateAssembly(new ErrorMsgEventArgs(errorMessage, 15));
				return false;
			}

			return true;
		}
		/// <summary>
		/// Null and empty arrays are traced and reported. An array containing Address.FullyMasked,
		/// such as [a, FullyMasked], returns false with no message.
		/// </summary>
		private bool ValidateAddresses(Address[] addresses, string operation)
		{
			if (runtime == null) return false;

			if (addresses == null)
			{
				string errorMessage = $"{operation}: provided domains are invalid";
				OpenConditionAndTestStream.TraceEvent(TraceEventType.Error, 0, errorMessage);
				runtime.UpdateAssembly(new ErrorMsgEventArgs(errorMessage, 15));
				return false;
			}

			if (addresses.Length == 0)
			{
				string errorMessage = $"{operation}: no domains provided for routing";
				OpenConditionAndTestStream.TraceEvent(TraceEventType.Error, 0, errorMessage);
				runtime.UpdateAssembly(new ErrorMsgEventArgs(errorMessage, 15));
				return false;
			}

			return addresses.All(address => !address.Equals(Address.FullyMasked));
		}


		/// <summary>
		/// Wraps the base Begin call in Start and Stop trace events, with the Stop event in
		/// finally.
		/// </summary>
		public override bool DetachBuilderAndTestStream(SubjectCollection subjects)
		{
            OpenConditionAndTestStream.TraceEvent(TraceEventType.Start, 0, "{0}({1})", "RoutingSession.Begin", subjects);
            try
			{
				return base.DetachBuilderAndTestStream(subjects);
			}
			finally
			{
                OpenConditionAndTestStream.TraceEvent(TraceEventType.Stop, 0, "{0}({1})", "RoutingSession.Begin", subjects);
            }
		}


		private void ReportFailures(string operation, IEnumerable<RoutingResult> results)
		{
			// Copies the field to a local, so a Dispose that nulls runtime midway cannot cause a
			// null reference inside the loop.
			var currentRuntime = runtime;
			if (currentRuntime == null) return;

			// One message is emitted per distinct value among these results. For example, two
			// results with value X become "Failed to make route(s): X (count 2)".
			IEnumerable<IGrouping<RoutingResult, RoutingResult>> routingResults = ActionListRegistryTree.TestStream(results).GroupBy(result => result);
			foreach (string errorMessage in routingResults.Select(group => $"{operation}: {group.Key} (count {group.Count()})"))
			{
                OpenConditionAndTestStream.TraceEvent(TraceEventType.Error, 0, errorMessage);
				currentRuntime.UpdateAssembly(new ErrorMsgEventArgs(errorMessage, 15));
			}
		}


        /// <summary>
        /// Clearing runtime under the lock makes later operations fail validation. base.Dispose
        /// runs in finally, so it runs even if this part throws.
        /// </summary>
        protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					lock (syncRoot)
					{
						runtime = null;
					}
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}
}
