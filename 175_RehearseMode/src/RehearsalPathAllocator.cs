/*
 * Assigns rehearsal resources to the paths a client displays, walking each regularity's regulars
 * in turn. One shared enumerator hands a resource to each record input/output pair found under a
 * path's slot. All allocation happens in the constructor, and the enumerator is cleared afterward,
 * so the assignment methods work only while it runs. Allocated path ids are kept for ContainsPath
 * until disposal.
 */
namespace RehearseMode
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using PRIRORA.SolraLor;
	using PRIRORA.SolraLor.Domains;
	using PRIRORA.NetworkTypes;
	using PRIRORA.RehearseMode;

	sealed class RehearsalPathAllocator : IDisposable
	{
		readonly Client client;
		/// <summary>
		/// Shared cursor over the resources; each allocated IO pair advances it by one, so the
		/// order of regularities and regulars decides which resource each pair gets.
		/// </summary>
		readonly IEnumerator<GroupScopeMethodTree> resources;
		readonly HashSet<PathId> allocatedPaths = new HashSet<PathId>();
		
		public RehearsalPathAllocator (Client client)
		{
			this.client = client;
			resources = GroupScopeMethodTree.JoinView.GetEnumerator();
			var exhausted = false;
			foreach (var regularity in client.RehearsalPathsSpecifier.Regularities)
			{
				if (!ConfigurePathsOfRegularity (regularity))
				{
					exhausted = true;
					break;
				}
			}
			// When every path fitted, each leftover resource gets AllocateStore with a null path
			// and a null IO; after exhaustion this step is skipped.
			if (!exhausted)
			{
				while (resources.MoveNext())
				{
					resources.Current.AllocateStore(null, null);
				}
			}
			resources = null;
		}
		
		bool ConfigurePathsOfRegularity (AssignerRegularity regularity)
		{
			RehearsalEnvironment.Trace.TraceEvent (TraceEventType.Start, 0, "ConfigurePathsOfRegularity {0}.", new object[]
			{
				regularity,
			});
			
			try
			{
				// A regularity with no sub-host throws, and the finally block still traces the
				// stop event.
				var subHost = this.client.RehearsalPathsSpecifier.GetSubHostMappedToRegularity (regularity);
				
				if (subHost == null)
				{
					throw new ArgumentException ("No sub-host", "regularity");
				}

				var address = subHost.Address;
				// Attempt to find routes for all paths of this regularity.
				// NB Relies on regularity -> sub-host being predictable and therefore valid for all PathIds
				return this.client.RehearsalPathsSpecifier
					.GetDisplayedRegulars (regularity)
					.Select (regular => new PathId { Regularity = regularity,
						Regular = regular, Location = client.AssignerFunctionLocation })
					.All (pathId => AssignPathComponentsToRehearsalSlots (address, pathId));
			}
			finally
			{
				 RehearsalEnvironment.Trace.TraceEvent (TraceEventType.Stop, 0, "ConfigurePathsOfRegularity {0}.", new object[]
				{
					regularity
				});
			}
		}
		
		bool AssignPathComponentsToRehearsalSlots (Address subHostAddress, PathId pathId)
		{
			// The regular number becomes the nested index under the sub-host, so regular 3
			// addresses child 3.
			var current = subHostAddress.CreateNested ((ushort)pathId.Regular, RoutingAssignerArgs.IoStyle.Default);
			var slot = RehearsalEnvironment.OrderToolbar.GetDomain (current) as Slot;
			
			if (slot == null)
			{
				RehearsalEnvironment.Trace.TraceEvent (TraceEventType.Verbose, 0, 
					                             "AssignPathComponentsToRehearsalSlots: {0} maps to no domain.", new object[]
				                             {
					                             pathId,
				                             });
				// A regular with no slot uses no resource and does not stop allocation.
				return true;
			}

			RehearsalEnvironment.Trace.TraceEvent (TraceEventType.Verbose, 0, 
				                             "AssignPathComponentsToRehearsalSlots: {0} mapped to \"{1}\".", new object[]
				{
					pathId,
					slot
				});
			// Added before any resources are taken, so a path that runs out midway still counts as
			// added; adding the same id again throws.
			AddPath (pathId);
			
			var pathIOs = slot.GetRecordPathIOs();
			if (pathIOs == null)
			{
				// Missing line harmless
				return true;
			}

			foreach (var pathIO in pathIOs)
			{
				// With three IO pairs and two resources left, the first two are stored, the third
				// fails, and false stops all later allocation.
				if (!resources.MoveNext())
				{
					RehearsalEnvironment.Trace.TraceEvent (TraceEventType.Information, 0, "AssignPathComponentsToRehearsalSlots: exhausted resources at {0}.",
						new object[]
						{
							pathId,
						});

					return false;
				}
				resources.Current.AllocateStore(pathId, pathIO);
			}
			return true;
		}
	
		void AddPath (PathId pathId)
		{
			if (allocatedPaths.Contains (pathId))
			{
				throw new InvalidOperationException (string.Format ("{0} has already been added", pathId));
			}
			allocatedPaths.Add (pathId);
		}
	
		public bool ContainsPath (PathId pathId)
		{
			// Matches on regularity and regular only; the location is not compared.
			return this.allocatedPaths.Any (allocated => allocated.Regularity == pathId.Regularity &&
			                                             allocated.Regular == pathId.Regular);
		}
	
		public void Dispose ()
		{
			Dispose (true);
		}
		
		void Dispose (bool disposing)
		{
			if (disposing)
			{
				allocatedPaths.Clear ();
			}
		}
	}
}
