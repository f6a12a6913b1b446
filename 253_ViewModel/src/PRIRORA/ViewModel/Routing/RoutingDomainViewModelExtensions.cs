namespace PRIRORA.ViewModel.Routing
{
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using NetworkTypes.RoutingAssignerArgs;
	using Utils;

	/// <summary>
	/// Extension helpers that wrap routing domains in view models, recompute their routed flags and
	/// pick the domain that should take focus.
	/// </summary>
	public static class RoutingDomainViewModelExtensions
	{
		public static IEnumerable<RoutingDomainViewModel> BuildViewModels(this IEnumerable<RoutingDomain> routingDomains)
		{
			// Deferred: each enumeration of the result builds fresh view models, so callers that
			// need stable instances should materialize it once.
			return routingDomains.Select(d => new RoutingDomainViewModel(d));
		}

		public static IEnumerable<RoutingDomain> GetMostNestedRoutingDomains(this IEnumerable<RoutingDomainViewModel> viewModels)
		{
			return viewModels.Select(d => d.MostNestedWrappedDomain);
		}

		public static void RefreshProperties(this IEnumerable<RoutingDomainViewModel> rootDomains)
		{
			// Refreshes every node in the flattened trees; each node's flags come from its own
			// search, so the visiting order does not change the result.
			foreach (var viewModel in rootDomains.FlattenDepthFirst())
			{
				viewModel.SubjectIsRoutedToAnyChildren = viewModel.Search().Any(d => d.SubjectIsRouted || d.SubjectIsRoutedToAnyChildren);
				var childDomains = viewModel.ChildDomains;
				// An empty or null child list leaves AllChildrenAreRouted false, so a leaf never
				// counts as fully routed.
				viewModel.AllChildrenAreRouted = childDomains != null && childDomains.Count > 0 && childDomains.All(d => d.AnyIsRouted);
			}
		}

		/// <summary>
		/// Returns whether the current routing switch will cause routing to occur, or whether the subject is not routed and not relying on a child being routed.
		/// </summary>
		public static bool SubjectIsRoutableButNotRouted(this RoutingDomainViewModel domain)
		{
			return domain.SubjectIsRoutable && !domain.SubjectIsRouted && !domain.SubjectIsRoutedToAnyChildren;
		}

		/// <summary>
		/// When there was a previous input focus, this method reestablishes a similar input focus but in a new selection (generally because the new lineup
		/// was discovered).
		///
		/// Given a previous input focus and a list of new domains, select the most appropriate new domain.
		/// </summary>
		public static RoutingDomainViewModel FindNextFocused(this IList<RoutingDomainViewModel> domains, TraceSource trace)
		{
			// Null here means no focus; callers must accept that, as they must for the
			// no-single-match fallthrough below.
			if (domains.Count == 0)
			{
				trace.TraceEvent(TraceEventType.Verbose, 0, "FindNextFocused: No domains.");
				return null;
			}

			// Attempt to find a node that was previously selected
			RoutingDomainViewModel target = domains.FirstOrDefault(n => n.IsSelected);
			if (target != null)
			{
				trace.TraceEvent(TraceEventType.Verbose, 0, "FindNextFocused: Returning {0} (already selected).", target);
				return target;
			}

			// When there's only one, it gets the new focus!
			if (domains.Count == 1)
			{
				target = domains[0];
				trace.TraceEvent(TraceEventType.Verbose, 0, "FindNextFocused: Returning {0} (only choice).", target);
				return target;
			}

			// Attempt to find a domain that contains the subject
			RoutingDomainViewModel[] routedDomains = domains.Where(n => n.SubjectIsRouted).ToArray();
			// Only a unique routed domain wins; two or more routed domains are ambiguous and fall
			// through to the next test.
			if (routedDomains.Length == 1)
			{
				target = routedDomains[0];
				trace.TraceEvent(TraceEventType.Verbose, 0, "FindNextFocused: Returning {0} (only one routed).", target);
				return target;
			}

			// Attempt to find a domain that displays the subject
			RoutingDomainViewModel[] routableDomains = domains.Where(n => n.SubjectIsRoutedToAnyChildren).ToArray();
			// Same uniqueness rule for domains routed through a child; with zero or several
			// matches no focus is chosen.
			if (routableDomains.Length == 1)
			{
				target = routableDomains[0];
				trace.TraceEvent(TraceEventType.Verbose, 0, "FindNextFocused: Returning {0}.", target);
				return target;
			}

			// Give up - no single focus domain
			trace.TraceEvent(TraceEventType.Verbose, 0, "FindNextFocused: Returning null (no single focus).");
			return null;
		}

		public static RoutingDomain GetTargetRoutingDomain(this IList<RoutingDomainViewModel> selectedDomains)
		{
			if (selectedDomains.Count > 0)
			{
				// The last selected domain is the target; a routed or non-routable target gives
				// null.
				var targetDomainViewModel = selectedDomains[selectedDomains.Count - 1];
				if (targetDomainViewModel.SubjectIsRoutable && !targetDomainViewModel.SubjectIsRouted)
				{
					// Null when no wrapped domain is routable, even though the view model itself
					// reports routable.
					return targetDomainViewModel.WrappedDomains.FirstOrDefault(wd => wd.SubjectIsRoutable);
				}
			}

			return null;
		}
	}
}
