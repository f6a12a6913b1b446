/*
 * Hands out a pool of stream converter sites to a client's rehearsal paths while the object is
 * being built. Each regularity's displayed regulars are mapped to slot domains. Each send/return
 * pair in a slot takes the next site from one shared enumerator, and the path is recorded. If
 * every path fits, the leftover sites are driven with nulls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib.Platform.Composition;

namespace RehearseMode
{
	internal sealed class RehearsalSlotAssignment : IDisposable
	{
		public RehearsalSlotAssignment(Client client)
		{
			this.client = client;

			// This shared cursor is advanced by AssignPathComponentsToRehearsalSlots, so sites are
			// handed out in order across all regularities.
			ready = StreamConverterSymbolSite.IncreaseSolution.GetEnumerator();
			var configurationFailure = false;
			foreach (var regularity in client.RehearsalPathsSpecifier.Regularities)
			{
				if (ConfigurePathsOfRegularity(regularity) == false)
				{
					configurationFailure = true;
					break;
				}
			}

			// Leftover sites get a null path and a null assignment only after a full pass; after a
			// failure the enumerator is already exhausted.
			if (configurationFailure == false)
				while (ready.MoveNext())
					ready.Current.ProcessDrive(null, null);
			ready = null;
		}

		private bool ConfigurePathsOfRegularity(AssignerRegularity regularity)
		{
			RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Start, 0, "ConfigurePathsOfRegularity {0}.", regularity);
			try
			{
				var subHost = client.RehearsalPathsSpecifier.GetSubHostMappedToRegularity(regularity);
				if (subHost == null)
					throw new ArgumentException("No sub-host", nameof(regularity));
				var ioAddress = subHost.Address;
				// All stops at the first regular that returns false, so later regulars get no
				// sites.
				return client.RehearsalPathsSpecifier.GetDisplayedRegulars(regularity).Select
					(regular => new PathId { Regularity = regularity, Regular = regular,
						Location = client.AssignerFunctionLocation }).All(pid => AssignPathComponentsToRehearsalSlots(ioAddress, pid));
			}
			finally
			{
				RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Stop, 0, "ConfigurePathsOfRegularity {0}.", regularity);
			}
		}

		private bool AssignPathComponentsToRehearsalSlots(Address ioAddress, PathId pathId)
		{
			// If I find a domain for this regular, I use it for assigning stuff to the rehearsal slots.
			var address = ioAddress.CreateNested((ushort)pathId.Regular, RoutingAssignerArgs.IoStyle.Normal);
			var queryResult = RehearsalEnvironment.ChangeCommand.GetDomain(address) as Slot;
			if (queryResult == null)
			{
				RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Verbose, 0, "AssignPathComponentsToRehearsalSlots: {0} maps to no domain.", pathId);
				return true; // Missing pane
			}
			RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Verbose, 0,
				"AssignPathComponentsToRehearsalSlots: {0} mapped to \"{1}\".", pathId, queryResult);

			// The path is recorded before its assignments, so a slot without record panes still
			// counts as known; adding the same PathId twice throws.
			AddPath(pathId);

			var componentAssignmentBatch = queryResult.GetRehearsalAssignments();
			if (componentAssignmentBatch == null)
				return true; // Missing record send or return for this pane, so ignore this pane.

			foreach (var streamHelper in componentAssignmentBatch)
			{
				// With three sites, a slot giving two pairs followed by another giving two finds
				// MoveNext false at the fourth pair, and the whole setup stops.
				if (ready.MoveNext() == false)
				{
					RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Information, 0, "AssignPathComponentsToRehearsalSlots: exhausted resources at {0}.", pathId);
					return false; // We've exceeded our maximum resource count.
				}
				ready.Current.ProcessDrive(pathId, streamHelper);
			}
			return true;
		}

		private void AddPath(PathId pathId)
		{
			if (completed.Contains(pathId))
				throw new InvalidOperationException($"{pathId} has already been added");
			completed.Add(pathId);
		}

		/// <summary>
		/// Do I know about an information path?
		/// </summary>
		/// <param name="pathId"></param>
		/// <returns>true if the path is known.</returns>
		public bool KnowsPath(PathId pathId)
		{
			// Location is ignored, so any recorded path with the same regularity and regular
			// matches.
			return completed.Any(id => id.Regularity == pathId.Regularity && id.Regular == pathId.Regular);
		}

		public void Dispose()
		{
			Dispose(true);
		}

		private void Dispose(bool disposing)
		{
			if (disposing)
				completed.Clear();
		}

		private readonly Client client;
		private readonly IEnumerator<StreamConverterSymbolSite> ready;
		private readonly HashSet<PathId> completed = new HashSet<PathId>();
	}

	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	internal class RehearseModeBootstrapComponent : ServerBootstrapComponent
	{
		[ImportingConstructor]
		private RehearseModeBootstrapComponent([Import] Client client, [Import] Router router)
		{
			// MEF builds one shared instance, and this hands it the imported client and router.
			RehearsalEnvironment.DisposeFunction(client, router);
		}
	}
}
