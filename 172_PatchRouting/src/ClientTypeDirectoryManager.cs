/*
 * Applies a batch of requested routes in one pass, building a list of routes to remove and a list
 * to create. For each request only the first existing route touching its destination is
 * considered: a fully masked source means just remove it, a route already using the requested
 * source is left alone, and any other route is replaced. Among new routes on the same destination
 * the later request wins and the earlier one is dropped with a warning. All removals are issued
 * before a single batched create call.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.Severity;

namespace PatchRouting
{
	internal class ClientTypeDirectoryManager
	{
		public ClientTypeDirectoryManager()
		{
		}

		private static readonly SeverityTraceSource Log = new SeverityTraceSource("PatchRoutingRouter", SourceLevels.Warning);

		/// <summary>
		/// Applied to every batched create request sent by MakeRoutes.
		/// </summary>
		private static readonly RoutingBehaviour Behaviour = new RoutingBehaviour((FailurePolicy)1, (ReplaceMode)0, false);

		public void ConnectToolbox(List<TextFileConverterDirectoryManager> specifications)
		{
			var list1 = new List<TextFileConverterDirectoryManager>();
			var list2 = new List<TextFileConverterDirectoryManager>();

			foreach (TextFileConverterDirectoryManager jj in specifications)
			{
				var matcher = new DestinationMatcher();

				matcher.Specification = jj;

				Route route = RouteDatabase.Instance.GetRoutesToOrFrom(matcher.Specification.DestAddress)
															.FirstOrDefault();
				if (route != null)
				{
					// Determine whether the route should be torn down
					if (matcher.Specification.SourceAddress.IsFullyMasked)
					{
						list1.Add(new TextFileConverterDirectoryManager(route.Source.Address, route.Destination.Address));
						continue;
					}

					// Skipping here also skips the clash check, so an earlier new route to the
					// same destination stays queued.
					if (route.UsesAddress(matcher.Specification.SourceAddress))
					{
						// The requested route already exists
						continue;
					}

					// Tear down the existing route to the destination
					list1.Add(new TextFileConverterDirectoryManager(route.Source.Address, route.Destination.Address));
				}

				// Make the new route, and verify that there's no clashes.
				TextFileConverterDirectoryManager clashingSpecification = list2.FirstOrDefault(matcher.MatchesDestination);
				// Example: requests A→D then B→D with no existing route leave only B→D queued, and
				// the warning names A→D.
				if (clashingSpecification != null)
				{
					list2.Remove(clashingSpecification);
					Log.TraceEvent(TraceEventType.Warning, 0,
						"Not making route from {0} to {1} because it clashes with another new route.",
						clashingSpecification.SourceAddress, clashingSpecification.DestAddress);
				}
				list2.Add(matcher.Specification);
			}

			// Removals run first, so a route being replaced is removed before its replacement is
			// requested.
			UnmakeRoutes(list1);
			MakeRoutes(list2);
		}

		private static void UnmakeRoutes(List<TextFileConverterDirectoryManager> specifications)
		{
			foreach (TextFileConverterDirectoryManager routeSpec in specifications)
				Router.Instance.RoutingServer.UnmakeRoutes(routeSpec.SourceAddress, routeSpec.DestAddress);
		}

		private static void MakeRoutes(List<TextFileConverterDirectoryManager> specifications)
		{
			// Sources and destinations are projected from the same list in the same order, so the
			// i-th source pairs with the i-th destination.
			var change = new AddressedRoutesSpecifier(specifications.Select(v => v.SourceAddress),
				specifications.Select(v => v.DestAddress))
			 {
			Behaviour = Behaviour, ClientId = NetManager.Instance.LocalId,
			};

			Router.Instance.RoutingServer.MakeRoutes(change);
		}

		#region Nested Type: DestinationMatcher

		private sealed class DestinationMatcher
		{
			public TextFileConverterDirectoryManager Specification;

			internal bool MatchesDestination(TextFileConverterDirectoryManager other)
			{
				return other.DestAddress.Equals(Specification.DestAddress);
			}
		}
		#endregion // Nested Type
	}
}
