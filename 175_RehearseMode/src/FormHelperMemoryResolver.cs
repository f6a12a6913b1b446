/*
 * Assigns rehearsal resources to displayed routing paths, all during construction. Each displayed
 * regular of each regularity becomes a PathId, and its slot under the mapped sub-host is looked
 * up. Each component pair of that slot takes the next resource from one shared enumerator. When
 * resources run out, assignment stops at once. Otherwise every leftover resource gets
 * ViewPartition(null, null). Paths that found a slot are kept in a set that ListProcess queries
 * and Dispose clears.
 */
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RehearseMode;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace RehearseMode
{
	internal sealed class FormHelperMemoryResolver : IDisposable
	{
		public FormHelperMemoryResolver(Client client)
		{
			this.client = client;
			// One enumerator is shared by every ConfigurePathsOfRegularity call, so resources are
			// handed out in order, each at most once.
			resources = ResourceQueueMemoryResolver.RebuildControl.GetEnumerator();
			bool exhausted = false;
			foreach (PRIRORA.NetworkTypes.AssignerRegularity regularity in client.RehearsalPathsSpecifier.Regularities)
			{
				if (!ConfigurePathsOfRegularity(regularity))
				{
					exhausted = true;
					break;
				}
			}
			// Leftovers are only cleared when every path was served; after exhaustion MoveNext has
			// already returned false.
			if (!exhausted)
			{
				while (resources.MoveNext())
				{
					resources.Current.ViewPartition(null, null);
				}
			}
			// The enumerator is only needed while the constructor assigns paths.
			resources = null;
		}

		private bool ConfigurePathsOfRegularity(PRIRORA.NetworkTypes.AssignerRegularity regularity)
		{
			RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Start, 0, "ConfigurePathsOfRegularity {0}.", new object[]
			{
				regularity
			});
			try
			{
				SubHost subHost = client.RehearsalPathsSpecifier.GetSubHostMappedToRegularity(regularity);
				if (subHost == null)
					throw new ArgumentException("No sub-host", "regularity");
				PRIRORA.SolraLor.Address subHostAddress = subHost.Address;
				// All short-circuits on the first false, skipping this regularity's remaining
				// paths, and the constructor then skips later regularities too.
				return Enumerable.All(
					Enumerable.Select(client.RehearsalPathsSpecifier.GetDisplayedRegulars(regularity), regular => new PathId
					{
						Regularity = regularity,
						Regular = regular,
						Location = client.AssignerFunctionLocation
					}),
					path => AssignPathComponentsToRehearsalSlots(subHostAddress, path));
			}
			finally
			{
				RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Stop, 0, "ConfigurePathsOfRegularity {0}.", new object[]
				{
					regularity
				});
			}
		}

		private bool AssignPathComponentsToRehearsalSlots(PRIRORA.SolraLor.Address subHostAddress, PathId path)
		{
			// The slot is the nested record child numbered by the regular, e.g. regular 3 gives
			// child 3 of the sub-host address.
			PRIRORA.SolraLor.Address slotAddress = subHostAddress.CreateNested((ushort)path.Regular, IoStyle.Record);
			Slot slot = RehearsalEnvironment.JoinVector.GetDomain(slotAddress) as Slot;
			if (slot == null)
			{
				RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Verbose, 0, "AssignPathComponentsToRehearsalSlots: {0} maps to no domain.", new object[]
				{
					path
				});
				// A path with no slot is not a failure, so true lets the remaining paths continue.
				return true;
			}
			RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Verbose, 0, "AssignPathComponentsToRehearsalSlots: {0} mapped to \"{1}\".", new object[]
			{
				path,
				slot
			});
			// The path is recorded before its components are read, so a slot with nothing to pair
			// still counts as assigned.
			AddPath(path);
			AssistantAttributeMemoryResolver[] components = ResourceMemoryResolver.CopyResource(slot);
			if (components == null)
				return true;
			foreach (AssistantAttributeMemoryResolver component in components)
			{
				if (!resources.MoveNext())
				{
					RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Information, 0, "AssignPathComponentsToRehearsalSlots: exhausted resources at {0}.", new object[]
					{
						path
					});
					return false;
				}
				resources.Current.ViewPartition(path, component);
			}
			return true;
		}

		private void AddPath(PathId path)
		{
			if (assignedPaths.Contains(path))
			{
				throw new InvalidOperationException(string.Format("{0} has already been added", path));
			}
			assignedPaths.Add(path);
		}

		public bool ListProcess(PathId path)
		{
			// Matches on Regularity and Regular only and ignores Location, so a path at another
			// location still counts as assigned.
			return assignedPaths.Any(assigned => assigned.Regularity == path.Regularity && assigned.Regular == path.Regular);
		}

		public void Dispose()
		{
			Dispose(true);
		}

		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Only the assigned-path set is released.
				assignedPaths.Clear();
			}
		}

		private readonly Client client;

		private readonly System.Collections.Generic.IEnumerator<ResourceQueueMemoryResolver> resources;

		private readonly System.Collections.Generic.HashSet<PathId> assignedPaths = new System.Collections.Generic.HashSet<PathId>();
	}

}
